/*
 * Runs the computer player's turn, decides when a match or pin phase ends, and turns a turn's gem
 * matches into damage, healing and pin progress. OnStartTurn records whether the active player
 * started pinned, in submission or in the ladder state, and clears the per-turn counters.
 * CalculateDamage then totals the turn into shared fields, and OnAttackAnimationEvent hands that
 * total out in percentage slices with fly effects. ApplyCalculatedDamage commits what is left,
 * updates the pin counters and resets the calculation, and CheckForEndGame reads the resulting HP
 * and counters. PlayerAI is a coroutine that picks one action per turn, or shuffles the board when
 * no move exists.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

#region Modifications
#pragma warning disable 162
#pragma warning disable 109
#endregion

public partial class WPGame : Singleton<WPGame>
{
	#region Match Setup

	/// <summary>
	/// Runs once the next gauntlet opponent has loaded. param must be a boxed float holding the
	/// transition length, because the unboxing cast throws for any other type.
	/// </summary>
	private void LoadNextOpponentCallback(WPGame.LoadWrestlerResult result, object param)
	{
		float transitionDuration = (float)param;

		int opponentIndex = currentOpponentIndex;
		// The model and HUD are set up before HP is restored, so the refreshed health bars show
		// the new opponent at full health.
		SetupWrestlerModel((int)PlayerType.Opponent, opponentIndex, transitionDuration);

		Singleton<BattleHudController>.Instance.SetupPortraits();
		Singleton<BattleHudController>.Instance.PopulateMoveTiles(PlayerType.Opponent);
		Singleton<BattleHudController>.Instance.UpdateGauntletHUD();
		Singleton<BattleHudController>.Instance.ShowActiveGauntletPortrait(opponentIndex);

		// Restore the players' health after the match is set up...
		this.Players[(int)(PlayerType.User)].HP = this.Players[(int)(PlayerType.User)].MaxHP;
		this.Players[(int)(PlayerType.Opponent)].HP = this.Players[(int)(PlayerType.Opponent)].MaxHP;

		Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
		Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.Opponent, -1, -1, true, true);

		// Play always resumes with the user's turn banner, whoever acted last in the previous
		// match.
		SetGameState(GameState.P1TurnBanner);
	}

	#endregion

    /// <summary>
    /// Picks a random board cell whose block is neither already a Loot gem nor being destroyed.
    /// Returns null when no such cell exists, so callers must handle an empty board.
    /// </summary>
    public PZGameGridCell ChooseHealthCountdownLootGem()
    {
        PZGameGridCell retCell = null;
        List< PZGameGridCell > chooseList = new List< PZGameGridCell >();
        PZGameBoard board = PZGameBoard.Instance;
        List< PZGameGridCell > matchCells = new List< PZGameGridCell >();

        for (int y = 0; y < board.gridHeight; y++)
        {
            for (int x = 0; x < board.gridWidth; x++)
            {
                PZGameGridCell cell = board.GetGridCell(x, y);
                if (cell != null && cell.block != null && cell.block.gemType != GemType.Loot && !cell.block.isBeingDestroyed)
                {
                    chooseList.Add(cell);
                }
            }
        }

        if (chooseList.Count > 0)
        {
            retCell = chooseList[LORNETIARandom.GetRandomIndex(chooseList.Count)];
        }

        return retCell;
    }

    /// <summary>
    /// Fly-effect completion handler that reduces the pending count by one and, when param is a
    /// grid cell, turns that cell's gem into a Loot gem with a match effect.
    /// </summary>
    private void HealthCountdownFlyFXDoneCallback(PlayerState player, object param, Transform target)
    {
        healthCountdownFlyFXCount--;

        PZGameGridCell cell = param as PZGameGridCell;
        if (cell != null)
        {
            cell.block.ChangeGemType(GemType.Loot);
            Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(cell, PZGameBlock.DestroyType.None);
        }
    }

	/// <summary>
	/// Coroutine that plays one computer turn. Between waits, it tries these in order and stops at
	/// the first that starts an action: queued test moves, a forced pin finisher, a ready ability,
	/// a tag switch, a partner save, then a gem swap. runningAI stays true until a move has been
	/// chosen.
	/// </summary>
	private IEnumerator PlayerAI(int playerIndex)
	{
		runningAI = true;
		
		PlayerState player = this.Players[playerIndex];
		int aiLevel = player.GetAILevel();
		PlayerState otherPlayer = this.Players[(playerIndex == 0) ? 1 : 0];

		// The AI must not act while an ability or submission sequence is still playing out.
		while (Singleton<BattleHudController>.Instance.IsInAbilitySequence() || Singleton<BattleHudController>.Instance.IsInSubmissionSequence())
		{
			yield return null;
		}

        bool abilitiesOnly = false;
        // Fills the board's potential-match result and list, using this player's lookahead level
        // and pin and submission state. The check below reads that result.
        yield return StartCoroutine(PZGameBoard.Instance.AreThereAnyPotentialMatchesCoroutine(true, true, true, null, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, 3, null, null));

		// The match list is only read after any gem flip animation has settled.
		while (PZGameBoard.Instance.IsFlippingGems())
		{
			yield return null;
		}
		
		bool done = false;
		// Each pass either chooses a move and sets done, or shuffles the board and waits until it
		// is ready before trying again.
		while (!done)
		{
			while (tutorialPause == true)
			{
				yield return null;
			}
			
			if (PZGameBoard.areThereAnyPotentialMatchesResult)
			{
                abilitiesOnly = (TestSpecialMatch == SpecialMatchType.CPUAbilitiesOnly);
				List<List<GemMatch>> matches = PZGameBoard.Instance.GetPossibleMatchList();
				if (matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0)
				{
					bool moveStarted = false;

					// Test only
					if (abilitiesOnly == false && moveStarted == false)
					{
						// Queued test moves are consumed four at a time: column and row of the
						// first swapped cell, then column and row of the second. All four are
						// removed even when no listed match uses that swap.
						if (forcedAIMoves.Count > 0)
						{
							int index1 = forcedAIMoves[0];
							forcedAIMoves.RemoveAt(0);
							
							int index2 = forcedAIMoves[0];
							forcedAIMoves.RemoveAt(0);

                            int index3 = forcedAIMoves[0];
                            forcedAIMoves.RemoveAt(0);

                            int index4 = forcedAIMoves[0];
                            forcedAIMoves.RemoveAt(0);

							foreach (List<GemMatch> matchList in matches)
							{
								foreach (GemMatch gemMatch in matchList)
								{
									if (gemMatch.SwappedGridCells[0] != null && gemMatch.SwappedGridCells[1] != null &&
										 gemMatch.SwappedGridCells[0].gridColumn == index1 && gemMatch.SwappedGridCells[0].gridRow == index2 &&
										 gemMatch.SwappedGridCells[1].gridColumn == index3 && gemMatch.SwappedGridCells[1].gridRow == index4)
									{
										PZGame.Instance.PlayMove(gemMatch);
										
										moveStarted = true;
										break;
									}
								}
								if (moveStarted)
								{
									break;
								}
							}
						}
					}

					// Test only
					if (moveStarted == false)
					{
						if (forceP2UsePinAbility && playerIndex == 1)
						{
							// Find ready finish
							int abilitySlot = player.GetReadyFinisherAbilityIndex();
							if (abilitySlot >= 0)
							{
								forceP2UsePinAbility = false;
								Players[0].cantBePinned = false;
								Singleton<BattleHudController>.Instance.PlayerAIUseAbility(abilitySlot);
								moveStarted = true;
							}
							else
							{
								// Find partially filled finish
								abilitySlot = player.GetFinisherAbilityIndex();
								if (abilitySlot >= 0)
								{
									// Otherwise the AI plays the swap that adds the most fill
									// toward the finisher's gem type. A swap is chosen only if it
									// adds more than zero.
									GemType gemType = player.AbilitySet[abilitySlot].Item.Form.CType;
									int maxFill = 0;
									GemMatch fillPotential = null;

									foreach (List<GemMatch> matchList in matches)
									{
										foreach (GemMatch gemMatch in matchList)
										{
											int fillAmount = gemMatch.CalcAbilityFillAmount(gemType);
											if (fillAmount > maxFill)
											{
												fillPotential = gemMatch;
												maxFill = fillAmount;
											}
										}
									}

									if (fillPotential != null)
									{
										PZGame.Instance.PlayMove(fillPotential);
										moveStarted = true;
									}
								}
							}
						}
					}

					// Try to use a fill ability if the CPU has one available
					// First, find all potential abilities that can be used
					// Choose the best one based on priority and hp remaining
					// Find all abilities that can be used
					if (moveStarted == false)
					{
						// Abilities are considered outside the ladder state, or inside it only
						// while this player is pinned. A negative AI level never uses them.
						if (inLadderState == false || player.pinned == true)
						{
							if (aiLevel >= 0)
							{
								List<AbilityState> readyAbilities = new List<AbilityState>();
								Dictionary<AbilityState, int> abilityState = new Dictionary<AbilityState, int>();
								int numHighPriority = 0;
								
								for (int abilitySlot = 0; abilitySlot < player.AbilitySet.Count; ++abilitySlot)
								{
									AbilityState test = player.AbilitySet[abilitySlot];
									
									// Collects every usable ability and records its slot. An
									// ability counts as high priority when its AbilityPriority is
									// zero or more.
									if (player.CanUseAbility(test))
									{
										readyAbilities.Add(test);
										abilityState[test] = abilitySlot;
										
										if (test.Item.AbilityPriority >= 0)
										{
											++numHighPriority;
										}
									}
								}
								
								int highestAbilityAIRating = System.Int32.MinValue;
								// Check out the ai rating on the highest damage set of matches
								// The value will decide whether an ability should be used or not
								GemMatch highestDamageMatches = (matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0) ? matches[0][0] : null;
								int highestAbilityPriority = 0;
								Dictionary<int,  List<int> > abilityPriorityMap = new Dictionary<int, List<int>>();
								if (highestDamageMatches != null)
								{
									highestAbilityAIRating = highestDamageMatches.CachedAIPriority;
									highestAbilityPriority = highestAbilityAIRating;
									
									List<int> highestAbilityIndices = new List<int>();
									// Slot -1 stands for playing that swap instead of an ability.
									// If -1 is picked below, no ability is used and the later
									// steps choose a gem move.
									highestAbilityIndices.Add(-1);
									abilityPriorityMap[highestAbilityAIRating] = highestAbilityIndices;
								}
								
								if (readyAbilities.Count > 0)
								{
									AbilityState abilityToUse = null;
									int start, end;
									// With several ready abilities and at least one high priority,
									// they are sorted by descending priority and only the leading
									// run of equal priority is rated. For example, priorities 5,
									// 5, 2 give numHighPriority2 = 2, so slots 0 and 1 compete.
									if (readyAbilities.Count > 1 && numHighPriority > 0)
									{
										readyAbilities.Sort(CompareAbilitiesByPriority);
										
										// Count the number of high priority moves and use a random one
										// of them if their priorities are the same.
										int numHighPriority2 = 0;
										int lastPriority = -1;
										for (int i = 0; i < readyAbilities.Count; ++i)
										{
											if (lastPriority < 0 || readyAbilities[i].Item.AbilityPriority == lastPriority)
											{
												++numHighPriority2;
											}
											
											if (lastPriority >= 0 && readyAbilities[i].Item.AbilityPriority != lastPriority)
											{
												break;
											}
											
											lastPriority = readyAbilities[i].Item.AbilityPriority >= 0 ? readyAbilities[i].Item.AbilityPriority : -1;
										}
										
										start = 0;
										end = numHighPriority2 - 1;
									}
									else
									{
										start = 0;
										end = readyAbilities.Count - 1;
									}

									// When any high-priority ability is ready, the swap entry is
									// dropped, so one of the candidate abilities is always chosen.
									if (numHighPriority > 0)
									{
										abilityPriorityMap.Clear();
										highestAbilityAIRating = System.Int32.MinValue;
									}
									
									for (int i = start; i <= end; ++i)
									{
										abilityToUse = readyAbilities[i];
										
										if (abilityToUse != null)
										{
											int currentPriority = CalcAIAbilityPriority(player, abilityToUse);
											
											// Ratings tied with the best so far share a list, and
											// the winner is picked at random from it. A lower
											// rating is skipped. For example, ratings 10 then 7
											// keep only the 10, while 7 then 10 leave both keys
											// but only key 10 is read.
											if (currentPriority >= highestAbilityAIRating)
											{
												highestAbilityAIRating = currentPriority;
												int abilityIndex = abilityState[abilityToUse];
												
												if (abilityPriorityMap.ContainsKey(highestAbilityAIRating))
												{
													List<int> gemIndexList = abilityPriorityMap[highestAbilityAIRating] as List<int>;
													gemIndexList.Add(abilityIndex);
												}
												else
												{
													List<int> newGeminIndexList = new List<int>();
													newGeminIndexList.Add(abilityIndex);
													abilityPriorityMap[highestAbilityAIRating] = newGeminIndexList;
												}
											}
										}
									}
								}
								
								if (abilityPriorityMap.Count > 0)
								{
									// highestAbilityAIRating always names the key added last, so
									// this lookup finds a list whenever the map is not empty.
									List<int> avilableAbilities = abilityPriorityMap[highestAbilityAIRating] as List<int>;
									int bestIndex = avilableAbilities[LORNETIARandom.GetRandomIndex(avilableAbilities.Count)];
									if (bestIndex >= 0)
									{
										Singleton<BattleHudController>.Instance.PlayerAIUseAbility(bestIndex);
										moveStarted = true;
									}
								}
							}
						}
					}
					
					// Tag switches and partner saves are only allowed once this side's switch
					// counter has run down to zero or below.
					int switchCounter = (playerIndex == 0) ? this.playerSwitchCounter : opponentSwitchCounter;
					// Take tag team finish if available
					if (moveStarted == false && aiLevel >= 0 && switchCounter <= 0 && player.pinned == false && player.inSubmission == false)
					{
						int opponentAction = 0;

						QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

						switch (quest.MatchType)
						{
							case SpecialMatchType.TagTeam:

								// The partner is the next wrestler on this team's roster, wrapping
								// to index 0 after the last one.
								int otherIndex = ((playerIndex == 0) ? this.currentPlayerIndex : this.currentOpponentIndex) + 1;
								if (otherIndex >= Teams[playerIndex].players.Length)
								{
									otherIndex = 0;
								}
								PlayerState otherTeamMember = Teams[playerIndex].players[otherIndex];

                                // In a tag match, the AI tags out in any of these cases: the
                                // partner has a finisher ready, this wrestler is below its own HP
                                // threshold while the partner is above the partner threshold, the
                                // opponent's average turn damage would finish this wrestler and
                                // the partner has more HP, this wrestler is at zero HP, or the
                                // opponent has an ability ready while this wrestler has none.
                                if (otherTeamMember.IsFinisherReady() && otherTeamMember.GetAILevel() >= 0)
								{
									opponentAction = 1;
								}
								else if (player.HP < player.MaxHP * player.GetAITagHPThresholdPercent_Self() && otherTeamMember.HP >= otherTeamMember.MaxHP * player.GetAITagHPThresholdPercent_Partner())
								{
									opponentAction = 1;
								}
								else if (otherPlayer.CalcAverageDamagePerTurn() >= player.HP && otherTeamMember.HP > player.HP)
								{
									opponentAction = 1;
								}
								else if (player.HP <= 0 && otherTeamMember.HP > 0)
								{
									opponentAction = 1;
								}
								else if (otherPlayer.HP >= player.HP && otherPlayer.GetUseableAbilitySlot(false) >= 0 && player.GetUseableAbilitySlot(false) < 0)
								{
									opponentAction = 1;
								}

								break;
							case SpecialMatchType.SixMenTagMatch:
								
								
								// Opp dives to save partner if he's this low on health and he can't use an ability
								if ((float)player.HP <= ((float)player.MaxHP * HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION) && player.GetUseableAbilitySlot(false) < 0)
								{
									// Gives 1 or 2 with equal odds. Below, action 2 selects the
									// third switch callback and action 1 the second.
									opponentAction = LORNETIARandom.GetRandomIndex(2) + 1;
								}
								
								break;
						}
						
						if (opponentAction > 0)
						{
							if (playerIndex == 0)
							{
								EventDelegate.Callback switchCallback;
								if (opponentAction == 2)
								{
									switchCallback = this.PlayerSwitchCallback3;
								}
								else
								{
									switchCallback = this.PlayerSwitchCallback2;
								}
								Singleton<BattleHudController>.Instance.StartPlayerSwitch(switchCallback);
							}
							else
							{
								EventDelegate.Callback switchCallback;
								if (opponentAction == 2)
								{
									switchCallback = this.OpponentSwitchCallback3;
								}
								else
								{
									switchCallback = this.OpponentSwitchCallback2;
								}
								Singleton<BattleHudController>.Instance.StartOpponentSwitch(switchCallback);
							}
							moveStarted = true;
						}
					}


                    // The first and the last entries of the match list bound the damage this turn
                    // can deal. Both are checked against the pin gem count below.
                    GemMatch dmatches = matches[0][0];
                    GemMatch lmatches = matches[matches.Count-1][matches[matches.Count - 1].Count-1];

                    int dmatchDamage = dmatches.CalculateDamage(player);
                    int lmatchDamage = lmatches.CalculateDamage(player);
                    // Counts how many Submission-modified gems the best swap would clear for this
                    // player.
                    int dmpcount = dmatches.GetGemCount(GemType.None, GemModifier.Submission, playerIndex);

                    #region Partner Save Section

                    #region default ai

                    // For good default ai, dive to save partner if he's pinned and can be broken
                    // or if he's not pinned, and you can't break his pin
                    if (moveStarted == false && (aiLevel >= 0 || forcePartnerSave == true))
					{
                        // A save is made in two cases. The first is when this wrestler is pinned
                        // and either a forced save's weakest swap still reaches the pin count, or
                        // on the last pin turn the best swap cannot reach it. The second is when
                        // this wrestler is in submission, has less than twice the submission
                        // damage left in HP, and the best swap clears fewer submission gems than
                        // are needed.
                        if ((player.pinned == true
                                && (
                                (forcePartnerSave == true && lmatchDamage >= player.pinnedGemCount) || ((player.pinnedCounter <= 1 && (forcePartnerSave == true || dmatchDamage < player.pinnedGemCount))
				            )))
                            || (player.inSubmission == true &&
                            (player.HP < (player.submissionDamage*2f) && dmpcount < player.pinnedGemCount)))
                        {
                            // Do the switch

                            QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

                            switch (quest.MatchType)
                            {
                                case SpecialMatchType.TagTeam:
                                
                                    if (switchCounter <= 0)
                                    {
                                        SetGameState(playerIndex == (int)PlayerType.User ? GameState.P1PartnerSave : GameState.P2PartnerSave);
                                        moveStarted = true;
                                        forcePartnerSave = false;
                                    }
                                    break;
                                
                                case SpecialMatchType.SixMenTagMatch:
                                    
                                    if (switchCounter <= 0)
                                    {
                                        SetGameState(playerIndex == (int)PlayerType.User ? GameState.P1PartnerSave : GameState.P2PartnerSave);
                                        moveStarted = true;
                                        forcePartnerSave = false;
                                    }
                                    
                                    break;
                            }
                        }
                    }
                    #endregion

                    #endregion

                    // In the CPU abilities-only test mode, a free wrestler makes no swap and the
                    // puzzle goes straight back to the swap state.
                    if (abilitiesOnly && player.pinned == false && player.inSubmission == false)
					{
                        moveStarted = true;
                        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.SwapBlocks);
                    }
                    else if (moveStarted == false)
                    {
                        if (aiLevel < 0)
                        {
                            // A negative AI level always plays the last entry of the last list.
                            PZGame.Instance.PlayMove(matches[matches.Count - 1][matches[matches.Count - 1].Count - 1]);
                            moveStarted = true;
                        }
                    }

                    if (moveStarted == false)
                    {
                        // The roll is in [0, 0.9999). For example, a chance of 0.7 plays the
                        // highest-damage swap about 70% of the time, and any other roll plays a
                        // uniformly chosen list and entry.
                        if ((float)LORNETIARandom.GetValue(0f, 0.9999f) < player.GetAIHighestDamageChancePercent())
                        {
                            PZGame.Instance.PlayMove(matches[0][0]);
                        }
                        else
                        {
                            int matchListIndex = LORNETIARandom.GetRandomIndex(matches.Count);
                            int matchIndex = LORNETIARandom.GetRandomIndex(matches[matchListIndex].Count);
                            PZGame.Instance.PlayMove(matches[matchListIndex][matchIndex]);
                        }
                    }

					done = true;
				}
				else
				{
					PZGame.Instance.Shuffle(PZGame.PuzzleState.None, -1, -1, -1, -1, true, true, false);

					while (!PZGame.Instance.IsReady())
					{
						yield return null;
					}
				}
			}
			else
			{
				PZGame.Instance.Shuffle(PZGame.PuzzleState.None, -1, -1, -1, -1, true, true, false);

				while (!PZGame.Instance.IsReady())
				{
					yield return null;
				}
			}
		}

		runningAI = false;
	}

    /// <summary>
    /// Sort comparer that orders abilities by descending AbilityPriority. For example, comparing 5
    /// with 2 returns -1, so 5 sorts first.
    /// </summary>
    public static int CompareAbilitiesByPriority(AbilityState a1, AbilityState a2)
    {
        int a1p = a1.Item.AbilityPriority;
        int a2p = a2.Item.AbilityPriority;

        return (a1p > a2p ? -1 : (a1p < a2p ? 1 : 0));
    }

	/// <summary>
	/// Returns true when it has moved the game into an end, submission or ladder-exit state.
	/// Returns false when play continues, after refreshing the pin icon where that applies.
	/// </summary>
	private bool CheckForEndGame(int playerIndex)
    {
        PlayerState player = this.Players[playerIndex];

        // When the Iron Man turns run out, the higher score wins. A tie falls through to the
        // checks below.
        if (GetSpecialMatchType() == SpecialMatchType.IronMan && ironManTurnsLeft <= 0)
        {
            if (ironManScores[0] > ironManScores[1])
            {
                ironManMatchOver = true;
                SetGameState(GameState.P2Defeated);
                return true;
            }
            else if (ironManScores[0] < ironManScores[1])
            {
                ironManMatchOver = true;
                SetGameState(GameState.P1Defeated);
                return true;
            }
        }

        // A survival match is won by the user once its turns run out while nobody is pinned.
        if (isSurvivalMatch && survivalTurnsLeft <= 0 && Players[0].pinned == false && Players[1].pinned == false)
        {
            survivalMatchOver = true;
            SetGameState(GameState.P2Defeated);
            return true;
        }

        if (inLadderState)
        {
            int otherPlayerIndex = (playerIndex == 0) ? 1 : 0;

            // In the ladder state, a pinned active player is the winner. Otherwise the other
            // player wins if pinned, and -1 means there is no winner yet.
            int winnerIndex = (!player.pinned) ? ((Players[otherPlayerIndex].pinned) ? otherPlayerIndex : -1) : playerIndex;

            if (ladderWin)
            {
                inLadderState = false;

                if (winnerIndex >= 0)
                {
                    Players[winnerIndex].pinned = false;
                }

                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();

                // A ladder win with no winner (-1) is also reported as a user submission failure.
                if (winnerIndex == 0)
                {
                    SetGameState(GameState.P1SubmissionSuccess);
                }
                else
                {
                    SetGameState(GameState.P1SubmissionFailure);
                }

                return true;
            }
            else if (winnerIndex >= 0 && Players[winnerIndex].pinnedCounter <= 0)
            {
                inLadderState = false;
                Players[winnerIndex].pinned = false;

                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();

                // The other player recovers a quarter of their health before play resumes
                int loserIndex = (winnerIndex == 0) ? 1 : 0;
                // The loser is set to a quarter of max HP, truncated. For example, a MaxHP of 1000
                // gives 250.
                Players[loserIndex].HP = (int)(Players[loserIndex].MaxHP * 0.25f);
                Singleton<BattleHudController>.Instance.UpdateHealthBar(loserIndex, -1, -1, true, true);

                SetGameState(GameState.Idle);

                // The loser takes the next turn, so the matching turn banner is passed to the
                // ladder exit.
                if (loserIndex == 0)
                {
                    Singleton<BattleHudController>.Instance.ExitLadderState(Players[winnerIndex].Type, SetP1TurnBanner);
                }
                else
                {
                    Singleton<BattleHudController>.Instance.ExitLadderState(Players[winnerIndex].Type, SetP2TurnBanner);
                }

                return true;
            }
            else
            {
                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
            }
        }
        else if (player.inSubmission)
        {
            // End the match if the submission has done the remaining health
            if (player.HP <= 0)
            {
                player.pinnedCounter = 0;
                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();

                Singleton<BattleHudController>.Instance.ShowSubmissionMessage(false);

                if (player.inSubmission == true)
                {
                    SetGameState(GameState.Idle);

                    if (playerIndex == 0)
                    {
                        bool skipTapSubmission = false;

                        // In single and tag matches outside PvP, fight card and faction feud
                        // modes, a human user who loses to a submission gets the resurrection
                        // popup instead of the tap-out. The popup is queued only if it is not
                        // already on top.
                        if (IsHuman((int)PlayerType.User) && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
                        {
                            switch (GetSpecialMatchType())
                            {
                                case SpecialMatchType.Single:
                                case SpecialMatchType.TagTeam:
                                {
                                    UIScreen topScreen;
                                    if (fightCardMode == false && factionFeudMode == false)
                                    {
                                        skipTapSubmission = true;

                                        bool queueScreen = true;
                                        topScreen = Singleton<UIManager>.Instance.TopScreen();
                                        if (topScreen != null && topScreen.m_PrefabShortName == "battle_resurrection_popup")
                                            queueScreen = false;

                                        if (queueScreen)
                                            Singleton<UIManager>.Instance.QueuePush("battle_resurrection_popup");
                                    }
                                }
                                break;
                            }
                        }

                        if (!skipTapSubmission)
                        {
                            Singleton<BattleHudController>.Instance.TapSubmission(Players[0].Type, SetP1Defeated);
                        }
                    }
                    else
                    {
                        Singleton<BattleHudController>.Instance.TapSubmission(Players[1].Type, SetP2Defeated);
                    }
                }
                else
                {
                    SetGameState((playerIndex == 0) ? GameState.P1SubmissionFailure : GameState.P1SubmissionSuccess);
                }

                return true;
            }
            else
            {
                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
            }
        }
        else if (player.pinned)
        {
            // If pass the number of turns to win, you've lost
            if (player.pinnedCounter <= 0)
            {
                player.pinnedCounter = 0;

                if (player.origPinnedCounter > 0)
                {
                    Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
                }

                // When the pin counter runs out, the pinned player loses. Index 0 maps to a user
                // failure and index 1 to a user success.
                SetGameState((playerIndex == 0) ? GameState.P1SubmissionFailure : GameState.P1SubmissionSuccess);

                return true;
            }
            else
            {
                Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
            }
        }

        return false;
	}

	#region Start Turn

	/// <summary>
	/// Resets per-turn state for the player about to move. The was* flags taken here decide how
	/// CalculateDamage and ApplyCalculatedDamage treat the whole turn, even if the pin state
	/// changes during it.
	/// </summary>
	private void OnStartTurn(PlayerState player)
	{
		PZGameBoard.Instance.doneFillBoard = true;
		outcomeTrigger = OutcomeTrigger.match;
		wasPinned = player.pinned;
		wasInSubmission = player.inSubmission;
		wasInLadderState = inLadderState;
		was5match = false;
		this.currentPlayer = player;
		
		matchList.Clear();
		mTEMPComboCount = 0;
        rainbowGemCount = 0;
		Singleton<BattleHudController>.Instance.HideComboCounters();
		Singleton<BattleHudController>.Instance.HideGemCounters();
		
		Singleton<LORNETIASoundPlayer>.Instance.ResetSFXPitchList();
		
		ResetIdleFidgit();
		
		Singleton<WrestlerFightController>.Instance.SetPinAlert(false);
		
		if (player.Type == PlayerType.Opponent)
		{
			Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(true);
		}
		else
		{
			Singleton<WrestlerFightCamera>.Instance.SetPlayer2Layer(false);
		}
		
		Singleton<WrestlerFightController>.Instance.UpdateMechanimTurnIndex(player.Type);
		
		Singleton<WrestlerFightCamera>.Instance.UpdatePinState();
		
		UpdateSubmissionMessage(player);
	}

	#endregion
	
	#region Calcuate Damage

	/// <summary>
	/// Totals the current turn's matches and stores the player, the end-of-turn flag and the
	/// combined pin state in fields for ApplyCalculatedDamage. It must run before the attack
	/// animation events, which do nothing until CalculateDamage_player is set.
	/// </summary>
	private void CalculateDamage(PlayerState player, bool endOfTurn = false)
	{
        CalculateDamage_player = player;
        CalculateDamage_endOfTurn = endOfTurn;
        CalculateDamage_wasPinned = (wasPinned || wasInSubmission || wasInLadderState);

        PlayerState otherPlayer = (player != Players[0]) ? Players[0] : Players[1];

		float damage = 0f;
		float healing = 0f;
		int pinGemCount = 0;

        bool isAttacker = false;
        // The player counts as the attacker when it is one of the user-side players. This changes
        // which gem modifiers can deal damage.
        for (int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; ++i)
        {
            if ( Singleton<WPGame>.Instance.UserPlayers[i] == player)
            {
                isAttacker = true;
                break;
            }
        }

		foreach (GemMatch gemMatch in matchList)
		{
			int numGems = (gemMatch != null) ? gemMatch.origMatchCount : 0;

			foreach (GemType gemType in gemMatch.GetUniqueGemTypes())
			{
				// Rainbow gems are skipped here, so they add nothing to the combo count or to pin
				// progress in this loop.
				if (gemType == GemType.Rainbow)
				{
					continue;
				}
				
				List<int> gemIndices = gemMatch.GetGemIndices(gemType);
				int multiGemCount = 0;
				int origGemCount = 0;
				int origPinGemCount = 0;
				
				foreach (int i in gemIndices)
				{
					// Calculate damage, healing and pinning gem count here..
					GemModifier modifier = gemMatch.GetGemModifier( i, player.Type );

                    if (PZGameBlock.CanDealDamage(modifier, isAttacker))
					{
						multiGemCount += gemMatch.GetMultiplier(i);
                        
                        float gemDamage = PZGameBlock.CalculateDamage(player, gemMatch, i, null);

						damage += gemDamage;
					}
					if (PZGameBlock.CanBreakPin(modifier))
					{
						origGemCount += gemMatch.GetMultiplier(i);
					}
                    if (PZGameBlock.CanBreakSubmission(modifier) && gemMatch.GetGemType(i) == player.pinnedGemType)
                    {
                        origPinGemCount++;
                    }
				}
				// The damaging gem count is scaled by the cascade multiplier and truncated. For
				// example, 4 gems at 1.5 gives 6.
				multiGemCount = (int)((float)multiGemCount * PZGame.Instance.GetCascadeMultiplier());
				
				// The combo count goes up once for each damaging gem type in a match that started
				// with at least three gems.
				if (multiGemCount > 0 && gemMatch.origMatchCount >= 3)
				{
					mTEMPComboCount = mTEMPComboCount + 1;
				}
				
				if (wasPinned || wasInSubmission)
				{
					if (PZGameBlock.DoBlockColorsMatch(gemType, player.pinnedGemType, PZGameBlock.BlockColorMatchType.MatchAny))
					{
                        // A pinned player progresses by the multipliers of pin-breaking gems. A
                        // player only in submission progresses by the count of submission-breaking
                        // gems of the pinned gem type.
                        pinGemCount += (!wasPinned) ? ((!wasInSubmission) ? 0 : origPinGemCount) : origGemCount;
					}
				}
			}
			
			if (numGems >= 5)
			{
                was5match = true;

				// A match of five or more always sets was5match, but grants an extra turn only
				// when neither player is pinned.
				if (player.pinned == false && otherPlayer.pinned == false)
				{
					IncrementExtraTurnCount();
					
					SetBroadcastExtraTurn(true);
				}
			}
		}
		
		// The damage and healing carried forward are the board's running totals. Damage is then
		// adjusted for the defender's strike and block gems.
		damage = PZGame.Instance.TotalGemDamage;
		
		healing = PZGame.Instance.TotalGemHealing;
		
		damage = AdjustDamageForStrikeAndBlockGems(otherPlayer, (int)damage);
		
		// The original totals are kept next to the remaining amounts, because
		// OnAttackAnimationEvent slices by percentage of the original total.
		damageRemaining = damage;
		origCalculatedDamage = damage;
		
		healingRemaining = healing;
		origCalculatedHealing = healing;
		
		calculatedPinnedGemCount = pinGemCount;

		if (player.pinned == true)
		{
			pinnedAccumulatedDamage += (int)damage;
		}

        if (IsUsingPinMeter())
        {
            if (PinMeter.Instance.IsPlayerPinned(otherPlayer.Type.IntValue) && otherPlayer.inSubmission == false)
            {
                StartPinEvent(otherPlayer);
            }
        }
        else
        {
		    // Check pin alert
		    int otherHP = (int)otherPlayer.HP;
		    // The alert is raised when the other player's HP minus damage plus healing would be
		    // zero or less. For example, 50 - 60 + 5 = -5.
		    int remainingHP = (int)(otherHP - damage + healing);
		    if (remainingHP <= 0)
		    {
			    Singleton<WrestlerFightController>.Instance.SetPinAlert(true);
		    }
        }
	}

    /// <summary>
    /// Commits the result stored by CalculateDamage, then clears it so it is applied only once.
    /// ResetCalculations runs even when nothing was pending.
    /// </summary>
    private void ApplyCalculatedDamage()
    {
        if (CalculateDamage_player != null)
        {
            PlayerState player = CalculateDamage_player;
            PlayerState otherPlayer = (player != Players[0]) ? Players[0] : Players[1];
            bool endOfTurn = CalculateDamage_endOfTurn;
            // This local combines the pinned, submission and ladder flags and hides the field of
            // the same name. The branches below use this.wasPinned when they mean the field.
            bool wasPinned = CalculateDamage_wasPinned;

            CalculateDamage_player = null;
		
		    // Deplete the pinned player's pin counter by # of gems turned
		    if (this.wasPinned || this.wasInSubmission)
		    {
                if (this.wasPinned && IsUsingLadderUI() == false)
                {
                    // Outside the ladder UI, a pinned player's escape progress is the turn's total
                    // damage rather than a gem count.
                    player.pinnedGemCount = player.pinnedGemCount - (int)this.origCalculatedDamage;
                }
                else if (this.wasInSubmission)
                {
                    // A player in submission takes the number of Submission gems still on the
                    // board as the remaining count.
                    player.pinnedGemCount = PZGameBoard.Instance.GetModifiedGemCount(GemModifier.Submission);
                }
                else
                {
                    player.pinnedGemCount = player.pinnedGemCount - this.calculatedPinnedGemCount;
                }

                if (player.cantBreakPin == true && player.pinnedGemCount <= 0)
                {
                    // When the pin cannot be broken, at least one gem is always left to clear.
                    player.pinnedGemCount = 1;
                }
		    }
            else if (!wasPinned)
		    {
			    ApplyDamage(otherPlayer, (int)this.damageRemaining);
			    ApplyDamage(player, -(int)this.healingRemaining);
		    }

            if (player.inSubmission)
            {
                if (player.pinnedGemCount <= 0)
                {
                    player.pinnedGemCount = 0;
                    player.inSubmission = false;
                    Singleton<BattleHudController>.Instance.UpdatePinnedIcon();
                }
            }
            else if (player.pinned)
            {
			    // Reduce pinner's pin count/ladder count
			    if (endOfTurn)
			    {
                    // The pin counter goes down once per turn at end of turn. Under the ladder UI,
                    // it only goes down while in the ladder state.
                    if (IsUsingLadderUI() == false || wasInLadderState)
                    {
				        player.pinnedCounter = player.pinnedCounter - 1;
                    }
			    }

			    // Check to see if pinner has broken free again...
			    if (player.pinnedGemCount <= 0)
			    {
				    this.BreakPin(player);
			    }
            }
        }

        ResetCalculations();
    }

    /// <summary>
    /// Called by the animation at each hit with the share of the turn's total it represents. It
    /// returns the whole damage dealt at this hit, and the fractional remainders carry to the next
    /// call. For example, 10 damage in two 25% hits gives 2 with 0.5 carried, then about 3.
    /// </summary>
    public int OnAttackAnimationEvent(WrestlerClipEventReceiver receiver, float damagePercentage)
    {
        // Return the amount of damage dealt at the time this event was called...
        int damageAmount = 0;

        if (CalculateDamage_player != null)
        {
            // The receiver under spawn point 0 is the target and is Players[0]. The other player
            // is the attacker.
            PlayerState target = (receiver.transform.parent == Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].transform) ? Players[0] : Players[1];
            PlayerState attacker = (receiver.transform.parent == Singleton<WrestlerFightController>.Instance.WrestlerSpawnPoints[0].transform) ? Players[1] : Players[0];
            
            // damage
            double currDmg = origCalculatedDamage * ((double)damagePercentage * 0.01) + damageRemainingFractionalPart;
            int damageDelta = (int)(origCalculatedDamage * ((double)damagePercentage * 0.01) + damageRemainingFractionalPart);
            // The slice never goes above what is still owed, so extra percentage in later events
            // cannot overshoot the total.
            if (damageDelta > damageRemaining)
            {
                damageDelta = (int)damageRemaining;
            }
		    
            if (damageDelta > 0)
            {
                damageAmount = damageDelta;
                damageRemaining = damageRemaining - damageDelta;

                // A leftover below one point is added to this hit's fly effect. The returned
                // damageAmount was set before this bump.
                if (damageRemaining < 1.0 && damageRemaining > 0.0)
                {
                    damageRemaining = 0.0;
                    ++damageDelta;
                }

                BattleHudController hudController = Singleton<BattleHudController>.Instance;
                ++damageFlyFXCount;
                // Low-end devices skip the flying effect and call the completion callback straight
                // away with the amount.
                if (KFFLODManager.IsLowEndDevice())
                {
                    FlyFXDoneCallback(attacker, damageDelta, Singleton<BattleHudController>.Instance.GetHeroPortrait(target.allPlayersIndex).particleTarget);
                }
                else if (this.IsUsingLadderUI())
                {
                    hudController.GenericFlyFX(attacker, hudController.HeroPortraits[attacker.Type].particleTarget.transform.position, LadderUIController.Instance.scrollbarInfo[attacker.Type.IntValue].scrollbar.handleRect, GemType.None, this.FlyFXDoneCallback, damageDelta, hudController.AttackFlyFXPrefab);
                }
                else
                {
                    hudController.GenericFlyFX(attacker, hudController.HeroPortraits[attacker.Type].particleTarget.transform.position, Singleton<BattleHudController>.Instance.GetHeroPortrait(target.allPlayersIndex).particleTarget, GemType.None, this.FlyFXDoneCallback, damageDelta, hudController.AttackFlyFXPrefab);
                }
            }

            // Carries the part lost to truncation, so the total across all hits matches the
            // original damage.
            damageRemainingFractionalPart = currDmg - damageDelta;

		    // healing
		    double currHealing = origCalculatedHealing * ((double)damagePercentage * 0.01) + healingRemainingFractionalPart;
            int healingDelta = (int)(origCalculatedHealing * ((double)damagePercentage * 0.01) + healingRemainingFractionalPart);
		    if (healingDelta > healingRemaining)
		    {
			    healingDelta = (int)healingRemaining;
		    }
		    
		    if (healingDelta > 0)
		    {
                healingRemaining = healingRemaining - healingDelta;
                if (healingRemaining < 1.0 && healingRemaining > 0.0)
                {
                    healingRemaining = 0.0;
                    ++healingDelta;
                }

                ++damageFlyFXCount;
                BattleHudController hudController = Singleton<BattleHudController>.Instance;
                if (KFFLODManager.IsLowEndDevice())
                {
                    // Healing travels through the same callback as a negative amount.
                    FlyFXDoneCallback(attacker, -healingDelta, Singleton<BattleHudController>.Instance.GetHeroPortrait(target.allPlayersIndex).particleTarget);
                }
                else if (this.IsUsingLadderUI())
                {
                    hudController.GenericFlyFX(attacker, hudController.HeroPortraits[attacker.Type].particleTarget.transform.position, LadderUIController.Instance.scrollbarInfo[target.Type.IntValue].scrollbar.handleRect, GemType.None, this.FlyFXDoneCallback, -healingDelta, hudController.AttackFlyFXPrefab);
                }
                else
                {
                    hudController.GenericFlyFX(attacker, hudController.HeroPortraits[attacker.Type].particleTarget.transform.position, Singleton<BattleHudController>.Instance.GetHeroPortrait(target.allPlayersIndex).particleTarget, GemType.None, this.FlyFXDoneCallback, -healingDelta, hudController.AttackFlyFXPrefab);
                }
		    }

		    healingRemainingFractionalPart = currHealing - healingDelta;
        }

        return damageAmount;
    }

	#endregion
}
