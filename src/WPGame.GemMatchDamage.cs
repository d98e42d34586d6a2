/*
 * Applies damage and healing to the two fighters and turns destroyed gem matches into line clears,
 * rainbow gems, loot counts, ability charge and pin-meter movement, and it also loads the wrestler
 * models before a fight. Damage reaches ApplyDamage either from a fly-effect callback or from
 * direct calls. ApplyDamage runs the boost adjustments, keeps HP within 0..MaxHP, updates the HUD,
 * and may start a pin or ladder state when HP hits zero. The board calls OnDestroyMatch once per
 * destroyed match and OnDestroyBlock once per destroyed block, and both read and update the shared
 * currentPlayer, Teams and pin meter. LoadLevel runs Setup and then LoadWrestlers, which ends by
 * setting the WrestlerEntrance state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public partial class WPGame : Singleton<WPGame> {

	/// <summary>
	/// Runs when a damage fly effect lands, so it lowers damageFlyFXCount first. Damage is skipped
	/// while the player is pinned or in submission, or while any of the was* flags is set. The
	/// finish effect is still spawned in that case.
	/// </summary>
	private void FlyFXDoneCallback(PlayerState player, object param, Transform target) {
		--damageFlyFXCount;
		// param must be a boxed int, and any other boxed type makes this cast throw
		// InvalidCastException.
		int damage = (int)param;
		PlayerState otherPlayer;
		// Negative damage goes to player itself, so ApplyDamage's subtraction heals it: -5 raises
		// player's HP by 5, up to MaxHP. Positive damage goes to the other of the two Players.
		if (damage < 0) {
			otherPlayer = player;
		} else {
			otherPlayer = (player == Players[0]) ? Players[1] : Players[0];
		}
		if (!player.pinned && !wasPinned && !player.inSubmission && !wasInSubmission && !wasInLadderState) {
			ApplyDamage(otherPlayer, damage, false, false, false, false, GemType.None, AbilityType.None);
		}
		BattleHudController bhc = Singleton<BattleHudController>.Instance;
		if (bhc.AttackFinishFXPrefab != null && !disableFX) {
			GameObject go = target.InstantiateAsChild(bhc.AttackFinishFXPrefab);
			go.transform.position = bhc.CalcTargetPosition(target, go);
		}
	}

	/// <summary>
	/// Only positive damage is changed. The counters of the attacker's Strike gems are added and
	/// the counters of the defender's Block gems are subtracted, with a floor of 1. Example: damage
	/// 10, strike counters 3 and 2, block counter 4 gives 10+5-4=11, and a block counter of 20
	/// gives -5, which is raised to 1.
	/// </summary>
	private int AdjustDamageForStrikeAndBlockGems(PlayerState player, int damage) {
		if (damage > 0) {
			PlayerState attacker = (player == Players[0]) ? Players[1] : Players[0];
			int playerGemType = player.Type.IntValue;

			// Strike Gems
			{
				int attackerGemType = attacker.Type.IntValue;
				int iStrikeTotal = 0;
				float counterStrikeTotal = 0;
				List<PZGameBlock> strikeBlocks = PZGameBoard.Instance.GetModifiedGems(GemModifier.Strike, attackerGemType);
				foreach (PZGameBlock currPZGameBlock in strikeBlocks) {
					if (currPZGameBlock != null) {
						// iStrikeTotal holds only the current gem's value, and counterStrikeTotal
						// does the summing. With DevTrainer_Active the counter first passes
						// through the boost.
						iStrikeTotal = currPZGameBlock.Counter;
						if (Singleton<UIManager>.Instance.DevTrainer_Active) {
							iStrikeTotal = Singleton<BoostController>.Instance.ApplyGemModifierEffectBoost((PlayerType)attackerGemType, iStrikeTotal, false, GemModifier.Strike);
						}
						counterStrikeTotal += iStrikeTotal;
						currPZGameBlock.Bounce();
						// The popup shows the raw Counter, not the boosted value added to the
						// total.
						Singleton<BattleHudController>.Instance.ShowDamage(currPZGameBlock.gridCell, currPZGameBlock.Counter);
					}
				}

				// Block Gems
				float blockVal = 0;
				int iBlockTotal = 0;
				{
					List<PZGameBlock> blockBlocks = PZGameBoard.Instance.GetModifiedGems(GemModifier.Block, playerGemType);
					foreach (PZGameBlock currPZGameBlock in blockBlocks) {
						if (currPZGameBlock != null) {
							iBlockTotal = currPZGameBlock.Counter;
							if (Singleton<UIManager>.Instance.DevTrainer_Active) {
								iBlockTotal = Singleton<BoostController>.Instance.ApplyGemModifierEffectBoost((PlayerType)playerGemType, iBlockTotal, false, GemModifier.Block);
							}
							blockVal += iBlockTotal;
							currPZGameBlock.Bounce();
							Singleton<BattleHudController>.Instance.ShowHeal(currPZGameBlock.gridCell, currPZGameBlock.Counter);
						}
					}
				}
				// The float difference is cast with truncation toward zero before it is added.
				damage += (int)(counterStrikeTotal - blockVal);
			}

			// This floor applies only inside the damage > 0 branch, so zero or negative input is
			// returned unchanged.
			if (damage < 1) {
				damage = 1;
			}
		}
		return damage;
	}

	/// <summary>
	/// Forwards every argument to ApplyDamage, and the only difference is that _secondly has no
	/// default here.
	/// </summary>
	public int ApplyMoveDamage(PlayerState player, int damage, bool _secondly, bool silent = false, bool apply_link_damage = false, bool heal_self = false, GemType gem_type = GemType.None, AbilityType move_type = AbilityType.None) {
		return ApplyDamage(player, damage, _secondly, silent, apply_link_damage, heal_self, gem_type, move_type);
	}

	/// <summary>
	/// player is the one taking the damage. The return value is the HP actually lost after
	/// clamping, and it is negative for a heal. Example: HP 30, damage 50 in a normal match leaves
	/// HP 0 and returns 30, not 50.
	/// </summary>
	public int ApplyDamage(PlayerState player, int damage, bool _secondly = false, bool silent = false, bool apply_link_damage = false, bool heal_self = false, GemType gem_type = GemType.None, AbilityType move_type = AbilityType.None) {

		// Any player other than Players[0], including one outside the pair, is given Players[0] as
		// attacker.
		PlayerState attacker = (player == Players[0]) ? Players[1] : Players[0];

		// Apply link damage
		if (Singleton<UIManager>.Instance.DevTrainer_Active) {
			// ApplyMoveDamage
			if (apply_link_damage) {
				// With heal_self the boost is looked up for the receiver's own type, otherwise for
				// the attacker's type.
				if (heal_self) {
					if (damage > 0) { // gems heal rather than do damage
					}
					damage = Singleton<BoostController>.Instance.ApplyMoveDamage(player.Type, damage, gem_type, move_type, _secondly);
				}
				else {
					damage = Singleton<BoostController>.Instance.ApplyMoveDamage(attacker.Type, damage, gem_type, move_type, _secondly);
				}
			}
		}
		else if (apply_link_damage) {
			// ApplyBasicDamage
			if (heal_self) {
				if (damage > 0) { // gems heal rather than do damage
				}
				// The boost returns a float, and the int cast truncates toward zero, so 7.9
				// becomes 7.
				damage = (int)Singleton<BoostController>.Instance.ApplyDamage(player, (float)damage, GemType.None);
			}
			else {
				damage = (int)Singleton<BoostController>.Instance.ApplyDamage(attacker, (float)damage, GemType.None);
			}
		}

		// Give the attacker total damage credit
		accumulatedDamage[player.Type.IntValue] += damage;

		// accumulatedDamage is indexed by the receiver and takes signed boosted damage, heals
		// included. totalDamageDealt only grows for positive damage, and both use the amount
		// before HP clamping.
		if ( damage > 0 ) {
			attacker.totalDamageDealt = attacker.totalDamageDealt + damage;
		}

		int oldHP;
		bool startPin = false;

		oldHP = player.HP;
		// Subtracting a negative damage heals, and the heal is then capped at MaxHP.
		player.HP = player.HP - damage;
		if (player.HP > player.MaxHP) {
			player.HP = player.MaxHP;
		}
		if (player.HP <= 0) {
			// HP is set to 0 unless the player has cantLose, or the match is IQuit and the player
			// is not in submission. In those cases HP stays at 1, so HP -4 in an IQuit match
			// outside submission becomes 1.
			player.HP = ((GetSpecialMatchType() != SpecialMatchType.IQuit || player.inSubmission) && !player.cantLose) ? 0 : 1;

			//Trigger the tutorial special case for the Zero HP event, which might or might not do something.
			if (player.HP <= 0) {
				// Only reached when HP really reached 0, not when the IQuit or cantLose rule kept
				// it at 1.
				Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_OpponentZeroHP");
			}
			// Without the pin meter a pin (or the ladder's climb) starts when the health runs out,
			// unless one is already running.
			startPin = player.HP <= 0 && !player.pinned && !inLadderState && !IsUsingPinMeter();
		}
		// diff is measured after both clamps, so it is the real change shown in the HUD and
		// returned.
		int diff = oldHP - player.HP;

		// The health bar is refreshed even when silent is true, and silent only suppresses the
		// text popups.
		Singleton<BattleHudController>.Instance.UpdateHealthBar(player.Type.IntValue, -1, -1, true, true);
		if (!silent) {
			if (diff > 0) {
				if (IsUsingLadderUI()) {
					// The ladder UI flips the meaning and the side: an HP loss for Players[0]
					// shows heal text at index 1, while the normal UI shows damage text at index
					// 0.
					Singleton<BattleHudController>.Instance.ShowHealText(diff, (player != Players[0]) ? 0 : 1);
				}
				else {
					Singleton<BattleHudController>.Instance.ShowDamageText(diff, (player == Players[0]) ? 0 : 1);
				}

				// damageRemaining is a field that is not set here. The counter goes to the side
				// opposite the damaged player.
				Singleton<BattleHudController>.Instance.ShowGemCounter((player != Players[0]) ? 0 : 1, (int)damageRemaining);
			}
			else if (diff < 0) {
				if (IsUsingLadderUI()) {
					Singleton<BattleHudController>.Instance.ShowDamageText(-diff, (player != Players[0]) ? 0 : 1);
				}
				else {
					Singleton<BattleHudController>.Instance.ShowHealText(-diff, (player == Players[0]) ? 0 : 1);
				}
			}
		}

		// Start the pin if the player wasn't already pinned.
		if (startPin) {
			// In the ladder UI the attacker enters the ladder state, otherwise a pin event starts
			// on the player who ran out of HP.
			if (IsUsingLadderUI()) {
				StartLadderState(attacker);
			}
			else {
				StartPinEvent(player);
			}
		}

		// logging
		if (enableAIvsAILogging) {
			AIvsAIWrestlerStats wrestlerStats = GetAIvsAIWrestlerStats(attacker);
			if (wrestlerStats != null) {
				// diff is signed, so a heal lowers the attacker's logged damage total.
				wrestlerStats.totalDamageDealt += diff;
			}
		}

		return diff;
	}

	/// <summary>
	/// A null player yields 0 instead of a stat lookup.
	/// </summary>
	private float GetColorStat(GemType gt, PlayerState player) {
		if (player == null) {
			return 0.0f;
		}
		return player.GetStatForGemType(gt);
	}

	/// <summary>
	/// This is called by PZGameBoard for each destroyed GemMatch.
	/// It lets us clear certain gems in the board in special situations.
	/// </summary>
	/// <returns>If <c>false</c> was returned, PZGameBlocks should be created for
	/// the match and the gem matches should be animated, otherwise this
	/// function must handle animating the gem match.</returns>
	/// <param name="info">Match.  It will be updated with single destroyed gem match.
	/// It will also have the new cascade level inside of it.
	/// It will have the swapGridCells[0] and [1] valid inside it.</param>
	public bool OnDestroyMatch(GemMatch info, List<GemMatch> allMatches) {

		// logging
		if (enableAIvsAILogging) {
			// The match counts toward the ability in the selected HUD slot, and a negative slot
			// means none is selected.
			AbilityState ability = ( Singleton<BattleHudController>.Instance.SelectedSlot >= 0 ) ? GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot) : null;
			if (ability != null) {
				AIvsAIAbilityStats ablilityStats = GetAIvsAIAbilityStats(ability);
				if (ablilityStats != null) {
					ablilityStats.gemMatchCount += (int)info.origMatchCount;
				}
			}
		}

		// Record cascade Level
		info.cascadeLevel = PZGame.Instance.CascadeCount;
		// set other values in the match for convenience of the caller.
		if (info.SwappedGridCells[0] == null) {
			// Only empty entries are filled from the game's swap, so cells the match already
			// carries are kept.
			info.SetSwappedGridCell(0, PZGame.Instance.SwappedGridCells[0]);
		}
		if (info.SwappedGridCells[1] == null) {
			info.SetSwappedGridCell(1, PZGame.Instance.SwappedGridCells[1]);
		}
		// Every match passed in is appended to matchList, whichever branches below run.
		matchList.Add(info);

		//
		// 4 STANDARD GEM MATCH
		//
		if (info.origMatchCount == 4) {
			// Statistics for 4 match
			Teams[currentPlayer.Type.IntValue].fourMatchCount++;
			if (enableAIvsAILogging) {
				AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(currentPlayer);
				if (stats != null) stats.fourMatchCount++;
			}

			// Search to see if all the gem cells of the match are in the same row or column
			bool inLine = true;
			// The direction is fixed by the first pair of consecutive distinct cells that share a
			// column (vertical) or a row (horizontal), and every later pair must keep it. gemType
			// takes the first non-Rainbow block type found from the second cell onward.
			PZGameBoard.MatchDirection dir = PZGameBoard.MatchDirection.None;
			PZGameGridCell prevMatchCell = null;
			int gridRow = 0;
			int gridCol = 0;
			PZGameGridCell cellColBegin = null;
			PZGameGridCell cellColEnd = null;
			GemType gemType = GemType.None;
			foreach (var matchCell in info.matches) {
				// cellColBegin is the first cell and cellColEnd the last one visited, so for an
				// in-line match they are the two ends.
				if (cellColBegin == null) {
					cellColBegin = matchCell;
				}
				cellColEnd = matchCell;
				// A repeated consecutive cell is skipped and does not break the line test.
				if (prevMatchCell != null && matchCell != prevMatchCell) {
					if (gemType == GemType.None && matchCell.block != null && matchCell.block.gemType != GemType.Rainbow) {
						gemType = matchCell.block.gemType;
					}
					switch(dir) {
					case PZGameBoard.MatchDirection.None:
						if (matchCell.gridColumn == prevMatchCell.gridColumn) {
							dir = PZGameBoard.MatchDirection.Vertical;
							gridCol = matchCell.gridColumn;
						}
						else if (matchCell.gridRow == prevMatchCell.gridRow) {
							dir = PZGameBoard.MatchDirection.Horizontal;
							gridRow = matchCell.gridRow;
						}
						break;
					case PZGameBoard.MatchDirection.Horizontal:
						if (matchCell.gridRow != prevMatchCell.gridRow) {
							inLine = false;
						}
						break;
					case PZGameBoard.MatchDirection.Vertical:
						if (matchCell.gridColumn != prevMatchCell.gridColumn) {
							inLine = false;
						}
						break;
					}
				}
				if (!inLine) {
					break;
				}
				prevMatchCell = matchCell;
			}

			// If it's all in one line, cause the line to clear
			if (inLine) {
				// Both ends clear outward. The smaller-column (or smaller-row) end gets step -1
				// and 0.05, and the larger end gets step +1 and 0.05*(origMatchCount+1), which is
				// 0.25 for a four match.
				PZGameBlock.DestroyType dt = PZGameBlock.DestroyType.Match4;
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(RowClearSound);
				PZGameBoard gameBoard = PZGameBoard.Instance;
				switch (dir) {
				case PZGameBoard.MatchDirection.Horizontal:
					if (cellColBegin != null && cellColBegin.block != null &&
					    cellColEnd != null && cellColEnd.block != null) {
						if (cellColBegin.gridColumn < cellColEnd.gridColumn) {
							PZGame.Instance.ClearGems(dt, cellColBegin.block, -1, 0, false, info, 0.05f);
							PZGame.Instance.ClearGems(dt, cellColEnd.block, 1, 0, false, info, 0.05f * (info.origMatchCount + 1));
						}
						else {
							PZGame.Instance.ClearGems(dt, cellColBegin.block, 1, 0, false, info, 0.05f * (info.origMatchCount + 1));
							PZGame.Instance.ClearGems(dt, cellColEnd.block, -1, 0, false, info, 0.05f);
						}
						// IndexOf over Enum.GetValues gives gemType's position in the enum's
						// value-sorted order, not its numeric value. A result of -1 or a position
						// past the prefab array skips the effect.
						int typeInt = Array.IndexOf(Enum.GetValues(typeof(GemType)), gemType);
						if (typeInt >= 0 && typeInt < horizontalLineClearPrefabs.Length && !disableFX) {
							GameObject horizontalLineClearPrefab = horizontalLineClearPrefabs[typeInt];
							if (horizontalLineClearPrefab != null) {
								GameObject go = PZGameBoard.Instance.transform.InstantiateAsChild(horizontalLineClearPrefab);
								if (go != null) {
									// The effect takes the matched row's position but the board's
									// x, so it sits centred across the row.
									go.transform.position = cellColBegin.transform.position;
									Vector3 pos = go.transform.position;
									pos.x = PZGameBoard.Instance.transform.position.x;
									go.transform.position = pos;
								}
							}
						}
					}
					break;
				case PZGameBoard.MatchDirection.Vertical:
					if (cellColBegin != null && cellColBegin.block != null &&
					    cellColEnd != null && cellColEnd.block != null) {
						if (cellColBegin.gridRow < cellColEnd.gridRow) {
							PZGame.Instance.ClearGems(dt, cellColBegin.block, 0, -1, false, info, 0.05f);
							PZGame.Instance.ClearGems(dt, cellColEnd.block, 0, 1, false, info, 0.05f * (info.origMatchCount + 1));
						}
						else {
							PZGame.Instance.ClearGems(dt, cellColBegin.block, 0, 1, false, info, 0.05f * (info.origMatchCount + 1));
							PZGame.Instance.ClearGems(dt, cellColEnd.block, 0, -1, false, info, 0.05f);
						}
						int typeInt = Array.IndexOf(Enum.GetValues(typeof(GemType)), gemType);
						if (typeInt >= 0 && typeInt < verticalLineClearPrefabs.Length && !disableFX) {
							GameObject verticalLineClearPrefab = verticalLineClearPrefabs[typeInt];
							if (verticalLineClearPrefab != null) {
								// The effect goes under the particle canvas unless the prefab
								// shares the board's layer, in which case it goes under the board.
								Transform parent = Singleton<ParticleCanvasController>.Instance.transform;
								if (verticalLineClearPrefab.layer == gameBoard.gameObject.layer) {
									parent = gameBoard.transform;
								}

								GameObject go = parent.InstantiateAsChild(verticalLineClearPrefab);
								if (go != null) {
									go.transform.position = cellColBegin.transform.position;
									Vector3 pos = go.transform.position;
									pos.y = PZGameBoard.Instance.transform.position.y;
									go.transform.position = pos;
								}
							}
						}
					}
					break;
				}
			}
		}

		//
		// PASSIVE ABILITY MATCH
		//
		if (currentPlayer != null && currentPlayer.PassiveAbility != null && currentPlayer.PassiveAbility.Item != null &&
		    currentPlayer.PassiveAbility.Item.Form != null && currentPlayer.PassiveAbility.Item.Form.WTCall == WhenToCall.MatchMade) {
			// The passive script is called for every destroyed match while the current player's
			// passive is set to run on MatchMade, with the match passed under the key "GemMatch".
			Dictionary<string, object> fnParams = new Dictionary<string, object>();
			fnParams["GemMatch"] = info;
			currentPlayer.PassiveAbility.CallScriptFunction(ScriptTriggerType.PassiveAbility, fnParams);
		}

		//
		// 5+ STANDARD GEM MATCH
		//
		if (info.origMatchCount >= 5) {
			// Statistics for 5+ match
			Teams[currentPlayer.Type.IntValue].fiveMatchCount++;

			// Determine the grid cell to use for the rainbow gem
			PZGameGridCell rainbowGCell = null;

			// The first swapped cell is preferred only on a direct swap (cascade 0) when no
			// rainbow is pending. It is rejected if its block already has a respawn type, or if it
			// holds a rainbow that no match is destroying.
			if (PZGame.Instance.CascadeCount <= 0 && rainbowGemCount <= 0 && PZGame.Instance.SwappedGridCells[0] != null) {
				rainbowGCell = PZGame.Instance.SwappedGridCells[0];
				if (rainbowGCell.block != null && rainbowGCell.block.respawnGemType != GemType.None) {
					rainbowGCell = null;
				}
				else if (rainbowGCell.block != null && rainbowGCell.block.gemType == GemType.Rainbow &&
				         !PZGameBoard.MatchListContainsGridCell(allMatches, rainbowGCell) &&
				         !info.matches.Contains(rainbowGCell)) {
					rainbowGCell = null;
				}
			}

			// Pick a random grid cell
			if (rainbowGCell == null) {
				// The fallback is a random cell from this match, and it stays null if no cell
				// qualifies.
				rainbowGCell = ChooseRandomGridCellForRainbowGem(info.matches);
			}

			// create rainbow gem on the grid cell
			if (rainbowGCell != null) {
				Singleton<BattleHudController>.Instance.ShowWildCardBanner((currentPlayer == Players[0]) ? 0 : 1);
				bool existsAsDestroyedBlock = PZGameBoard.MatchListContainsGridCell(allMatches, rainbowGCell);
				bool existsInThisMatch = info.matches.Contains(rainbowGCell);
				// A Reinforced block, or a block already being destroyed or matched, is marked to
				// respawn as Rainbow and counted in rainbowGemCount. Only an untouched cell gets a
				// rainbow spawned directly.
				if (rainbowGCell.block != null && rainbowGCell.block.GetGemModifier() == GemModifier.Reinforced) {
					// Don't spawn here, let it be destroyed and respawn as Rainbow Gem
					rainbowGCell.block.respawnGemType = GemType.Rainbow;
					++rainbowGemCount;
				}
				else if (rainbowGCell.block != null &&
				         (rainbowGCell.block.isBeingDestroyed || existsAsDestroyedBlock || existsInThisMatch)) {
					rainbowGCell.block.respawnGemType = GemType.Rainbow;
					++rainbowGemCount;
				}
				else {
					// Spawn the rainbow gem at the appropriate position in PZGameBoard
					SpawnRainbowGem(rainbowGCell.gridColumn, rainbowGCell.gridRow);
				}
			}
		}

		//
		// SKULL GEM MATCH
		//
		if (GetSpecialMatchType() == SpecialMatchType.Hardcore && info.origMatchCount >= 3) {
			// In Hardcore matches a Black gem type among the match's unique types switches weapons
			// once per match. Rainbow is skipped.
			foreach (var gt in info.GetUniqueGemTypes()) {
				if (gt == GemType.Rainbow) {
					continue;
				}
				switch (gt) {
				case GemType.Black:
					SwitchHardcoreWeapons();
					break;
				}

			}
		}

		// process moves
		if (Singleton<UIManager>.Instance.DevTrainer_Active && !currentPlayer.pinned && !currentPlayer.inSubmission && !inLadderState) {
			// For each non-rainbow type, only the boost's extra charge is added here, to every
			// ability whose CType is that type: a base of 3 boosted to 5 fills 2.
			List<GemType> uniqueGemTypes = info.GetUniqueGemTypes();
			for (int j = 0; j < uniqueGemTypes.Count; j++) {
				GemType gt = uniqueGemTypes[j];
				if (gt != GemType.Rainbow) {
					// charge meter
					int chargeAmount = info.CalcAbilityFillAmount(gt);
					int boostedChargeAmount = Singleton<BoostController>.Instance.ApplyMoveChargeCount(CurrentPlayer.Type, chargeAmount, gt);
					int changeAmount = boostedChargeAmount - chargeAmount;
					if (changeAmount != 0) {
						for (int i = 0; i < currentPlayer.AbilitySet.Count; ++i) {
							AbilityState state = currentPlayer.AbilitySet[i];
							if (state != null) {
								if (state.Item.Form.CType == gt) {
									Singleton<BattleHudController>.Instance.FillAbilityMeter(state, changeAmount, false, gt, false);
								}
							}
						}
					}
				}
			}

			// Move Pin Bar
			int inMatchCount = info.gems.Count;
			// Each gem's multiplier is converted by CalcPinMeterMovementAmount, which signs it by
			// whose turn it is. The sum is then passed through the boost of Players[1] on the
			// opponent's turn and Players[0] otherwise.
			int pinBarMoveAmount = 0;
			for (int i = 0; i < inMatchCount; ++i) {
				pinBarMoveAmount += CalcPinMeterMovementAmount(info.GetMultiplier(i));
			}
			bool isOpponent = currentPlayer.Type == PlayerType.Opponent;
			WrestlerItem wrestlerForBoost = (isOpponent ? Players[1] : Players[0]).Wrestler;
			int pinBarMovementWithBoost = Singleton<BoostController>.Instance.GetPinMovementModifier(pinBarMoveAmount, wrestlerForBoost, isOpponent);
			// The pin meter does not move during HealthCountdown_LootCascade, nor when the boosted
			// amount is zero.
			if (pinBarMovementWithBoost != 0 && mGameState != GameState.HealthCountdown_LootCascade) {
				PinMeter.Instance.IncrementNotchIndex(pinBarMovementWithBoost, true, false);
			}
		}

		// Every path through this method reaches this return true.
		return true;
	}

	/// <summary>
	/// This is called by PZGameBoard for each destroyed block of a GemMatch.
	/// </summary>
	/// <param name="block">The destroyed PZGameBlock.</param>
	/// <param name="match">Match is the information about the match that caused this block to be destroyed.</param>
	/// <param name="matchIndex">Match index is which gem number in the match this block is.</param>
	public void OnDestroyBlock(PZGameBlock block, GemMatch match, int matchIndex) {
		if (enableAIvsAILogging) {
			AIvsAIWrestlerStats stats = GetAIvsAIWrestlerStats(currentPlayer);
			if (stats != null) {
				stats.destroyedGemCount++;
				if (stats.destroyedGemCountPerGemType.ContainsKey(block.gemType)) {
					stats.destroyedGemCountPerGemType[block.gemType]++;
				} else {
					stats.destroyedGemCountPerGemType[block.gemType] = 1;
				}
			}
		}
		// The team's gem count grows by the block's multiplier, not by one.
		Teams[currentPlayer.Type.IntValue].gemCount += block.GetMultiplier();
		// Loot is counted for a Loot block, or for a block that can match several colours when the
		// match holds Loot and the block is among its original gems (matchIndex < origMatchCount).
		if (block.gemType == GemType.Loot || (PZGameBlock.CanMatchMultipleColors(block.gemType) && match != null && match.ContainsGemType(GemType.Loot) && matchIndex < match.origMatchCount)) {
			// only update this score if the current player is not pinned and 
			// is not in submission
			if ((!currentPlayer.pinned && !currentPlayer.inSubmission) ||
			    mGameState == GameState.HealthCountdown_LootCascade) {
				Teams[currentPlayer.Type.IntValue].lootGemCount += block.GetMultiplier();
			}
		}
		// This per-block movement is separate from the per-match movement in OnDestroyMatch, and
		// both run when both sets of conditions hold.
		if (IsUsingPinMeter() && !currentPlayer.pinned && mGameState != GameState.HealthCountdown_LootCascade) {
			MovePinMeter(block.GetMultiplier());
		}
	}

	/// <summary>
	/// Always credits the User team, whoever's turn it is, and only for Loot blocks.
	/// </summary>
	public void AddUserLootGemCount(PZGameBlock _block) {
		if (_block != null && _block.gemType == GemType.Loot) {
			Teams[PlayerType.User.IntValue].lootGemCount += _block.GetMultiplier();
		}
	}

	/// <summary>
	/// Starts from the multiplier, multiplies it by PinBarMovementMultiplierNoHealth while the
	/// opponent has 0 HP, and negates it on the opponent's turn. Example: multiplier 2 and factor 3
	/// give 6 on the user's turn and -6 on the opponent's.
	/// </summary>
	int CalcPinMeterMovementAmount(int _multiplier) {
		int retVal = 1;
		bool bTrainBoostEnabled = false;
		if (!bTrainBoostEnabled) {
			retVal *= _multiplier;
		}

		if (OpponentPlayer.HP == 0) {
			retVal *= MiscParams.PinBarMovementMultiplierNoHealth;
		}

		return (currentPlayer.Type == PlayerType.Opponent) ? -retVal : retVal;
	}

	void MovePinMeter(int _multiplier) {
		// The raw multiplier passed in is turned into a signed movement, including any no-HP
		// multiplier, by CalcPinMeterMovementAmount.
		int pinBarMoveAmount = CalcPinMeterMovementAmount(_multiplier);
		PinMeter.Instance.IncrementNotchIndex(pinBarMoveAmount, true, false);
	}

	/// <summary>
	/// Works on a copy so the match's own list is untouched. Each random pick is either returned or
	/// removed, so every cell is tried at most once before null is returned. A cell qualifies when
	/// it is empty or holds a non-rainbow block with no pending respawn, and it is neither swapped
	/// cell.
	/// </summary>
	private PZGameGridCell ChooseRandomGridCellForRainbowGem(List<PZGameGridCell> matches) {
		List<PZGameGridCell> clonedMatches = new List<PZGameGridCell>();
		clonedMatches.AddRange(matches);
		while (clonedMatches.Count > 0) {
			int iRandomIndex = LORNETIARandom.GetRandomIndex (clonedMatches.Count);
			PZGameGridCell gridCell = clonedMatches[iRandomIndex];
			if (gridCell != null &&
			    (gridCell.block == null ||
			 	 (gridCell.block.gemType != GemType.Rainbow &&
			  	  gridCell.block.respawnGemType == GemType.None))) {
				if (gridCell != PZGame.Instance.SwappedGridCells[0] &&
				    gridCell != PZGame.Instance.SwappedGridCells[1]) {
					return gridCell;
				}
			}
			clonedMatches.RemoveAt(iRandomIndex);
		}
		return null;
	}

	/// <summary>
	/// Yields a frame between steps to spread the work across frames, and ends only when
	/// LoadWrestlers has finished.
	/// </summary>
	private IEnumerator LoadLevel() {
		yield return null;
		Setup();
		yield return null;
		QuestData qData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		yield return null;
		yield return StartCoroutine(LoadWrestlers());
	}

	private IEnumerator LoadWrestlers() {
		// Load Wrestlers (this is very hefty. 3D assets)
		yield return null;

		UnloadWrestlers();
		// Old wrestler bundles are unloaded and unused assets freed before the new ones load.
		yield return StartCoroutine (LORNETIAMemoryManager.Instance.UnloadUnusedAssetsCoroutine ( string.Empty ));

		
		// Tracks whether each team still awaits its first wrestler, indexed by the player type
		// cast to int, so only indices 0 and 1 fit.
		bool[] first = { true,true};
		
		Singleton<WrestlerFightController>.Instance.AllWrestlers.Clear();
		foreach (List<WrestlerModel> teamList in Singleton<WrestlerFightController>.Instance.WrestlersByType) {
			teamList.Clear();
		}
		
		for (int i = 0; i < AllPlayers.Length; ++i) {

			if (AllPlayers[i] == null || AllPlayers[i].Wrestler == null) {
				continue;
			}
			
			int teamIndex = (int)AllPlayers[i].Type;
			
			// Skin visuals are used only while DevSkin_Active, and visualData stays null
			// otherwise.
			SkinVisualData visualData = Singleton<UIManager>.Instance.DevSkin_Active ? AllPlayers[i].Wrestler.EquipedSkinVisual : null;

			// Asset bundles are loaded here only when LoadSSFromODB returns true.
			if ( LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB() ) {
				if ( Singleton<UIManager>.Instance.DevSkin_Active ) {
					yield return StartCoroutine(visualData.LoadCharacterAssetBundleCoroutine());
				}
				else {
					yield return StartCoroutine(AllPlayers[i].Wrestler.Form.LoadCharacterAssetBundleCoroutine());
				}
			}
			if ( Singleton<UIManager>.Instance.DevSkin_Active && LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB() && !AllPlayers[i].Wrestler.IsEquipedSkinVisualDefault() ) {
				yield return StartCoroutine(visualData.LoadSSTextureAssetBundleCoroutine());
			}

			WrestlerModel NewCharacter = LoadWrestler(AllPlayers[i].Wrestler, teamIndex, i);
			Singleton<WrestlerFightController>.Instance.PopulateAbilityAnimationList(AllPlayers[i]);

			if (NewCharacter != null) {
				// The first wrestler loaded for a team becomes its active Wrestlers entry, and
				// later ones are reset to the "Empty_Reset" animation.
				if (first[teamIndex]) {
					first[teamIndex] = false;
					
					Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex] = NewCharacter;
				} else if (NewCharacter != null && NewCharacter.animator != null) {
					NewCharacter.animator.Play("Empty_Reset");
				}
			}
		}

		Singleton<WrestlerFightController>.Instance.LoadRuntimeAbilityAnimations();
		Singleton<WrestlerFightController>.Instance.LoadRuntimeIdleAnimations();
		// Victory animations load as a separate coroutine that this method does not wait for.
		StartCoroutine(Singleton<WrestlerFightController>.Instance.LoadRuntimeVictoryAnimations());
		Singleton<WrestlerFightController>.Instance.InitAbilityProp();

		if (enableAIvsAILogging) {
			InitAIvsAILogging();
		}

		// Hides every wrestler after the first in each team list. This expects WrestlersByType to
		// hold at least as many entries as the player arrays.
		for (int i = 1; i < UserPlayers.Length; i++) {
			EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[0][i], false);
		}

		for (int i = 1; i < OpponentPlayers.Length; i++) {
			EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[1][i], false);
		}

		// On other devices, a tutorial quest ID such as "Q_FTUE_3" preloads the actors for block
		// "Fight4". A non-numeric suffix makes int.Parse throw. Low-end devices skip the preload
		// and start the low-end manager instead.
		if ( !KFFLODManager.IsLowEndDevice()) {
			QuestData qData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			string TUTORIAL_QUEST_PREFIX = "Q_FTUE_";
			if ( qData != null && qData.ID.StartsWith(TUTORIAL_QUEST_PREFIX) ) {
				int questIndex = int.Parse ( qData.ID.Substring( TUTORIAL_QUEST_PREFIX.Length ) );
				string blockID = "Fight" + (questIndex + 1).ToString ();
				
				Singleton<TutorialController>.Instance.ClearPreloadWrestlerModelList();
				
				yield return StartCoroutine(Singleton<TutorialController>.Instance.PreloadTutorialActorsForBlockCoroutine(blockID));
			}
		}
		else {
			LowEndManager.Instance.InitDelayed(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);
		}
		
		// After a fixed wait, the state changes only once any slide show and loading screen report
		// they are ready.
		yield return new WaitForSeconds(HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION);
		
		if (Singleton<SlideShowController>.HasInstance) {
			while (!Singleton<SlideShowController>.Instance.IsNextSceneReady) {
				yield return null;
			}
		}

		while (Singleton<LoadingScreenController>.HasInstance && !Singleton<LoadingScreenController>.Instance.ReadyToMoveForward) {
			yield return null;
		}
		
		SetGameState(GameState.WrestlerEntrance);
	}

	/// <summary>
	/// Bundles of wrestlers marked as required stay loaded, and others lose their character bundle
	/// and, under DevSkin, their skin bundle.
	/// </summary>
	public void UnloadWrestlers() {
		RequiredWrestlerDataManager requiredWrestlerMgr = RequiredWrestlerDataManager.Instance;
		
		for (int i= 0; i < AllPlayers.Length; ++i) {
			if (AllPlayers[i] != null && AllPlayers[i].Wrestler != null && AllPlayers[i].Wrestler.Form != null) {			
				if ( !requiredWrestlerMgr.IsRequiredWrestler( AllPlayers[i].Wrestler.Form ) ) {
					AllPlayers[i].Wrestler.Form.UnloadCharacterAssetBundle();
					if ( Singleton<UIManager>.Instance.DevSkin_Active ) {
						AllPlayers[i].Wrestler.EquipedSkinVisual.UnloadCharacterAssetBundle();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// param must be a LoadResourceCallbackParam. Any other type makes the as cast return null, and
	/// the assignment then throws.
	/// </summary>
	private void LoadResourceCallback(object obj, object param) {
		LoadResourceCallbackParam lrcp = param as LoadResourceCallbackParam;
		lrcp.loadedResource = obj;
	}
	
	/// <summary>
	/// Steps the coroutine to its end by calling MoveNext until it returns false. Values it yields
	/// are ignored, so yielded waits or nested coroutines are not waited on, and the result is null
	/// if no wrestler was set.
	/// </summary>
	private WrestlerModel LoadWrestler(WrestlerItem currentWrestler, int teamIndex, int playerIndex) {
		LoadWrestlerResult lwr = new LoadWrestlerResult();
		IEnumerator coroutine = LoadWrestlerCoroutine(currentWrestler, teamIndex, playerIndex, lwr, null, null, false);
		// Note: this calls the coroutine as much as possible in a single frame synchronously
		// So, we're loading everything at once, which could cause low framerate on some systems.
		// Some optimization might be required.
		while (coroutine.MoveNext()) {}
		
		return lwr.wrestler;
	}
}
