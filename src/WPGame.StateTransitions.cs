/*
 * Runs a two-player match as a state machine. SetGameState stores the new state and its start
 * time, then runs that state's entry actions. Those actions may jump straight to another state,
 * process board gems, or register callbacks on the board, HUD or wrestler controller that set the
 * next state later. The AnimationDone_* handlers run after move, ability and gem sequences finish.
 * Each one applies pending damage, then compares the live pin, submission and ladder flags with
 * the wasPinned, wasInSubmission and wasInLadderState snapshots to decide the next state, so those
 * snapshots must be set before a sequence starts. The Players[0] and Players[1] paths mirror each
 * other with the indices swapped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

#region WP Game States


#endregion

public partial class WPGame : Singleton<WPGame>
{
	/// <summary>
	/// Entry actions run on every call, even when the state is unchanged, so setting
	/// P1CountdownGems again processes the next countdown gem. Several cases call SetGameState
	/// again before their break, which means mGameState after return can differ from the state
	/// passed in.
	/// </summary>
	public void SetGameState(GameState state)
	{
		// Gem info is hidden only when the state actually changes away from a human or AI turn
		// state, not when a turn state is set again.
		if (state != mGameState)
		{
			switch (mGameState)
			{
				case GameState.P1Turn:
				case GameState.P2Turn:
					{
						Singleton<BattleHudController>.Instance.HideGemInfo();
					}
					break;
			}
			
		}
		
		// The state is stored before the entry switch, so nested SetGameState calls made below
		// overwrite it.
		mGameState = state;
		gameStateStartTime = Time.time;
		// Runs on every transition, including re-entry into the same state.
		CleanupBroadcastExtraTurn();
		switch (state)
		{
			case GameState.Idle:
			{
				Show3DScene(true);
			}
			break;
		
			/// PLAYER 1 TURN CYCLE ///
		
			///STATES-START_TURN_CYCLE///
			case GameState.P1Cooldown:
			{
				// Abilities tick down first, then the machine moves straight to the banner, so
				// P1Cooldown is never the state left in place after this call.
				CoolDownAbilities(Players[0]);
				
				SetGameState(GameState.P1TurnBanner);
			}
			break;
			
			case GameState.P1TurnBanner:
			{
			}
			break;
			
			case GameState.P1TurnStart:
			{
				ClearPinStateAfterKickedoutByMove();
				
				OnStartTurn(Players[0]);
				
				// The flag is set before the coroutine starts so the coroutine sees it as true on
				// its first step.
				updatingStatusDisplay = true;
				StartCoroutine(UpdateStatusDisplayCoroutine());
			}
			break;
			
			case GameState.P1Reshuffling:
			{
			}
			break;
			
			case GameState.P1RandomColorGems:
			{
				// A false result moves the turn on to countdown gems. The callback given is
				// SetP1AI or SetP1Turn, depending on whether seat 0 is CPU-controlled. A true
				// result leaves this state in place until AnimationDone_P1RandomColorGems moves
				// it.
				if(PZGameBoard.Instance.ProcessRandomColorGems() == false)
				{
					System.Action<System.Action> callback;
					
					if( IsCPU(0) )
					{
						callback = SetP1AI;
					}
					else
					{
						callback = SetP1Turn;
					}
					
					SetP1CountdownGems(callback);
				}
			}
			break;
			
			case GameState.P1CountdownGems:
			{
				// A false result means no countdown gem was processed, so the turn moves on. A
				// stored callback takes priority over the default AI or turn choice.
				if(PZGameBoard.Instance.ProcessNextCountdownGem(GameState.P1CountdownGems) == false)
				{
					if (countdownGemsDoneCallback != null)
					{
						// The field is copied and cleared before the call, so the callback runs
						// once and can store a new callback without it being wiped. The parameter
						// becomes null if it is not an Action.
						var callback = countdownGemsDoneCallback;
						countdownGemsDoneCallback = null;
						callback(countdownGemsDoneCallbackParam as System.Action);
					}
					else if(IsCPU(0) )
					{
						SetP1AI();
					}
					else
					{
						SetP1Turn();
					}
				}
				else
				{
					// Tells AnimationDone_P1PlayingMoveCoroutine to return to countdown gems after
					// the move instead of ending the turn.
					wasCountDownGemTriggered = true;
				}
			}
			break;
			
			case GameState.P1AI:
			case GameState.P1Turn:
			{
				// Tutorials are tried only in the human turn state, not in P1AI. Each call starts
				// its step only if the controller reports the previous step complete, so this list
				// is tried in full on every entry.
				if(state == GameState.P1Turn)
				{
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_StartTurn");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove2");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove3");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainWildcard");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_UseAbility1");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_PlayMove5");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_UseAbility2");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_Begin");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_PlayMove2");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_UseNonFinisher");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_AbilityDone");
					if(Players[0].IsFinisherReady())
					{
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight2_UseFinisher");
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_UseFinisher1");
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_UseFinisher2");
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_UseFinisher");
					}
					
					if(Players[0].pinned)
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerPinned");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerTurn4");
					// The tag-ready step is tried only once the switch counter has reached zero or
					// below.
					if(playerSwitchCounter <= 0)
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_TagReady");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight3_ExplainPartnerSave");
				}
			
				OnStartTurn(Players[0]);
				
				// OnStartTurn has already run. A pinned seat-0 player at zero HP with counts left
				// spends one count and loses the turn. For example, pinnedCounter 2 becomes 1, the
				// puzzle is made Ready, and the state becomes P1TurnLose.
				if(Players[0].pinned && Players[0].HP <= 0 && Players[0].pinnedCounter > 0)
				{
					Players[0].pinnedCounter--;
					PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
					SetGameState(GameState.P1TurnLose);
				}
			}
			break;
			
			case GameState.P1TurnContinue:
			{
				// Restores P1Turn without rerunning the P1Turn entry actions. The start time and
				// extra-turn cleanup above have still been applied.
				mGameState = GameState.P1Turn; // revert
			}
			break;
			
			case GameState.P1TurnLose:
			{
			}
			break;
			///STATES-END_TURN_CYCLE///
			
			
			/// MOVE SEQUENCE ///
			
			///STATES-START_MOVE_SEQUENCE///
			case GameState.P1PlayingMove:
			{
			}
			break;
			
			case GameState.P1InvalidMove_Wait:
			{
			}
			break;
			
			case GameState.P1InvalidMove:
			{
			}
			break;
			///STATES-END_MOVE_SEQUENCE///
			
			
			/// ABILITY SEQUENCE ///
			
			///STATES-START_ABILITY_SEQUENCE///
			case GameState.P1Ability:
			{
				Show3DScene(true);
				// The 3D scene is shown before the end-turn broadcast check runs.
				CheckBroadcastAbilityEndTurn();
			}
			break;
			
			case GameState.P1AbilityUserInput:
			{
			}
			break;
			///STATES-END_ABILITY_SEQUENCE///
			
			
			/// PLAYER 2 TURN CYCLE ///
			
			///STATES-START_TURN_CYCLE///
			case GameState.P2Cooldown:
			{
				// Same as P1Cooldown, but for seat 1.
				CoolDownAbilities(Players[1]);
				
				SetGameState(GameState.P2TurnBanner);
			}
			break;
			
			case GameState.P2TurnBanner:
			{
			}
			break;
			
			case GameState.P2TurnStart:
			{
				// In survival matches a pinned seat-1 player has the pin broken at turn start. The
				// machine parks in Idle, and SetP2TurnBanner is handed to the HUD as the
				// continuation. The normal turn-start setup below is skipped.
				if(Players[1].pinned && isSurvivalMatch)
				{
					BreakPin(Players[1]);
					Singleton<BattleHudController>.Instance.BreakPinned(Players[1].Type, SetP2TurnBanner);
					
					SetGameState(GameState.Idle);
				}
				else
				{
					ClearPinStateAfterKickedoutByMove();
					
					OnStartTurn(Players[1]);
					
					updatingStatusDisplay = true;
					StartCoroutine(UpdateStatusDisplayCoroutine());
				}
			}
			break;
			
			case GameState.P2Reshuffling:
			{
			}
			break;
			
			case GameState.P2RandomColorGems:
			{
				if(PZGameBoard.Instance.ProcessRandomColorGems() == false)
				{
					System.Action<System.Action>	callback;
					
					if( IsCPU(1) )
					{
						callback = SetP2AI;
					}
					else
					{
						callback = SetP2Turn;
					}
					
					SetP2CountdownGems(callback);
				}
			}
			break;
			
			case GameState.P2CountdownGems:
			{
				if(PZGameBoard.Instance.ProcessNextCountdownGem(GameState.P2CountdownGems) == false)
				{
					if (countdownGemsDoneCallback != null)
					{
						var callback = countdownGemsDoneCallback;
						countdownGemsDoneCallback = null;
						callback(countdownGemsDoneCallbackParam as System.Action);
					}
					else if(IsCPU(1) )
					{
						SetP2AI();
					}
					else
					{
						SetP2Turn();
					}
				}
				else
				{
					wasCountDownGemTriggered = true;
				}
			}
			break;
			
			case GameState.P2AI:
			case GameState.P2Turn:
			{
				{
					// Unlike the seat-0 block, these tutorial steps are tried for both P2AI and
					// P2Turn.
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainDamage");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_OpponentPinned");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainPin");
					
					if(!Players[1].pinned)
						Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight1_ExplainPinKickout");
					
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_OpponentsTurn");
				}
				
				OnStartTurn(Players[1]);
				
				// Same pin-count rule as seat 0. One count is spent, and the state becomes
				// P2TurnLose.
				if(Players[1].pinned && Players[1].HP <= 0 && Players[1].pinnedCounter > 0)
				{
					Players[1].pinnedCounter--;
					PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
					
					SetGameState(GameState.P2TurnLose);
				}
			}
			break;
			
			case GameState.P2TurnContinue:
			{
				// Restores P2Turn without rerunning the P2Turn entry actions.
				mGameState = GameState.P2Turn; // revert
			}
			break;
			
			case GameState.P2TurnLose:
			{
			}
			break;
			///STATES-END_TURN_CYCLE///
			
			
			/// MOVE SEQUENCE ///
			
			///STATES-START_MOVE_SEQUENCE///
			case GameState.P2PlayingMove:
			{
			}
			break;
			
			case GameState.P2InvalidMove_Wait:
			{
			}
			break;
			
			case GameState.P2InvalidMove:
			{
			}
			break;
			///STATES-END_MOVE_SEQUENCE///
			
			
			/// ABILITY SEQUENCE ///
			
			///STATES-START_ABILITY_SEQUENCE///
			case GameState.P2Ability:
			{
				Show3DScene(true);
				CheckBroadcastAbilityEndTurn();
			}
			break;
			
			case GameState.P2AbilityUserInput:
			{
			}
			break;
			///STATES-END_ABILITY_SEQUENCE///
			
			
			
			/// MATCH FINISHERS ///
			
			///STATES-START_MATCH_FINISHERS///
			case GameState.P1Defeated:
			{
			}
			break;
			
			case GameState.P1Defeated_WaitFor3Count:
			{
			}
			break;
			
			case GameState.P2Defeated:
			{
				// Clears the opponent's gem modifier. Then it re-enables the renderers of every
				// user-side wrestler except the one at currentPlayerIndex. Wrestlers are looked up
				// in WrestlersByType[0], indexed by UserPlayers position.
				PZGameBoard.Instance.RemoveOpponentGemModifier();
				for (int i=0; i < UserPlayers.Length; i++)
				{
					if (i != currentPlayerIndex)
						EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[0][i], true);
				}
			}
			break;
			
			case GameState.P2Defeated_WaitFor3Count:
			{
			}
			break;
			
			case GameState.HealthCountdown:
			{
				// The flag is set before OnStartTurn so that call runs with the health countdown
				// already marked.
				isInHealthCountdown = true;
				OnStartTurn(Players[0]);
			}
			break;
			
			case GameState.HealthCountdown_WaitForIcons:
			{
			}
			break;
			
			case GameState.HealthCountdown_LootGems:
			{
			}
			break;
			
			case GameState.HealthCountdown_LootCascade:
			{
			}
			break;
			
			case GameState.P1Victory:
			{
				// Marks the match over before logging and tutorials, so code reading isMatchOver
				// during them sees it set.
				isMatchOver = true;
				Show3DScene(true);
				Singleton<WPAnalyticsManager>.Instance.SetBattleDurationForBattleDataTrack();
				
				if (enableAIvsAILogging)
				{
					//Add log
					var result = GetAIvsAIWrestlerStats(Players[0]);
					// A missing stats entry skips the win mark, but the end times are still logged
					// and saved.
					if (result != null)
						result.win = true;
					aivsaiLogInfo.gameEndTime_gametime = Time.time;
					aivsaiLogInfo.gameEndTime_realtime = Time.realtimeSinceStartup;
					//Save
					SaveAIvsAILogFile();
				}
				
				// Activity is rechecked before each quest, so a tutorial started by an earlier
				// check can block the later ones.
				if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest(1))
					Singleton<TutorialController>.Instance.StartTutorial("Fight1_Done");
				if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest(2))
					Singleton<TutorialController>.Instance.StartTutorial("Fight2_Done");
				if (!Singleton<TutorialController>.Instance.IsAnyTutorialActive() && IsInTutorialQuest(3))
					Singleton<TutorialController>.Instance.StartTutorial("Fight3_Done");
				// Fight4 finishes only if its block is incomplete and its board-setup step is
				// done. Earlier steps in the block are marked complete first, so the Done step's
				// previous-step condition can pass.
				if (!Singleton<TutorialController>.Instance.IsBlockComplete("Fight4") &&
					Singleton<TutorialController>.Instance.IsTutorialComplete("Fight4_SetupBoard"))
				{
					Singleton<TutorialController>.Instance.CompletePrevTutorialsInBlock("Fight4_Done");
					Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Fight4_Done");
				}
				
				CheckAIvsAISettings();
			}
			break;
			
			case GameState.P2Victory:
			{
				// Mirrors P1Victory for seat 1, with no tutorial handling. It also hides the
				// power-move banner, but only when the messages controller exists.
				isMatchOver = true;
				Show3DScene(true);
				Singleton<WPAnalyticsManager>.Instance.SetBattleDurationForBattleDataTrack();
				// turn off banner
				if (Singleton<BattleMessagesController>.HasInstance)
					Singleton<BattleMessagesController>.Instance.HideBannerPowerMove();
				
				if (enableAIvsAILogging)
				{
					//Add log
					var result = GetAIvsAIWrestlerStats(Players[1]);
					if (result != null)
						result.win = true;
					aivsaiLogInfo.gameEndTime_gametime = Time.time;
					aivsaiLogInfo.gameEndTime_realtime = Time.realtimeSinceStartup;
					//Save
					SaveAIvsAILogFile();
				}
				
				CheckAIvsAISettings();
			}
			break;
			///STATES-END_MATCH_FINISHERS///
			
			case GameState.WaitForRetry:
			{
			}
			break;
			
			case GameState.GauntletNextOpponent:
			{
			}
			break;
			
			case GameState.Intro:
			{
				PinMeter.Instance.HACKFixHP();
				Singleton<LootGemCounter>.Instance.HACKFixLabel();
			}
			break;

			case GameState.P1TagSwitch:
				{
					Show3DScene(true);
					TriggerTagSwitchAnimationSequence(true);
					Singleton<BattleHudController>.Instance.CloseAllSSInfoPopup();

					// The animation-finish callback picks the next phase. With mTagPlayerToAI set,
					// it goes to the AI or the human turn depending on whether seat 0 is CPU.
					// Otherwise it goes back to turn start.
					if (mTagPlayerToAI)
					{
						if (IsCPU(0))
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerSwitchTagAnimationToAICallback);
						else
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerSwitchTagAnimationToTurnCallback);
					}
					else
					{
						Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerSwitchTagAnimationToTurnStartCallback);
					}
				}
				break;
			case GameState.P2TagSwitch:
				{
					Show3DScene(true);
					TriggerTagSwitchAnimationSequence(false);
					Singleton<BattleHudController>.Instance.CloseAllSSInfoPopup();

					// Mirrors P1TagSwitch for seat 1, using mTagOppoentToAI and IsCPU(1).
					if (mTagOppoentToAI)
					{
						if (IsCPU(1))
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentSwtichTagAnimationToAICallback);
						else
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentSwtichTagAnimationToTurnCallback);
					}
					else
					{
						Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentSwtichTagAnimationToTurnStartCallback);
					}
				}
				break;
			case GameState.P1ForceTag:
				{
					Show3DScene(true);
					TriggerForceTagAnimationSequence(true);

					// Unlike the tag switch, a force tag that is not to the AI also goes to the
					// turn callback rather than turn start.
					if (mTagPlayerToAI)
					{
						if (IsCPU(0))
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerForceTagAnimationToAICallback);
						else
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerForceTagAnimationToTurnCallback);
					}
					else
					{
						Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(PlayerForceTagAnimationToTurnCallback);
					}
				}
				break;
			case GameState.P2ForceTag:
				{
					Show3DScene(true);
					TriggerForceTagAnimationSequence(false);

					// Mirrors P1ForceTag for seat 1.
					if (mTagOppoentToAI)
					{
						if (IsCPU(1))
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentForceTagAnimationToAICallback);
						else
							Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentForceTagAnimationToTurnCallback);
					}
					else
					{
						Singleton<WrestlerFightController>.Instance.SetAnimSequenceFinishCallback(OpponentForceTagAnimationToTurnCallback);
					}
				}
				break;
			case GameState.P1PinSave:
				{
					Show3DScene(true);

					// The partner-save sequence is started after the 3D scene is shown.
					PlayerPartnerSave();
				}
				break;
			case GameState.P2PinSave:
				{
					Show3DScene(true);

					OpponentPartnerSave();
				}
				break;

		}
	}

	void CheckAIvsAISettings()
	{
	}

	/// <summary>
	/// Cooldowns advance only after the player's first turn, and only while they are neither pinned
	/// nor in submission. For example, TurnCount 0 leaves every cooldown unchanged. Empty ability
	/// slots are skipped.
	/// </summary>
	private void CoolDownAbilities(PlayerState player)
	{
		if (player.TurnCount > 0 && player.pinned == false && player.inSubmission == false)
		{
			foreach (AbilityState ability in player.AbilitySet)
			{
				if (ability != null)
					ability.DecrementCooldown();
			}
		}
	}

	/// <summary>
	/// Branches are tested in order and the first match wins. Changes to this player's own pin or
	/// submission state are checked before the opponent's, and a plain result goes on to countdown
	/// gems.
	/// </summary>
	void AnimationDone_P1RandomColorGems()
	{
		ApplyCalculatedDamage();

		// we were kicked out
		if(Players[0].pinned && !wasPinned)
		{
			// continue / resolve
			SetP1TurnStart();
		}
		// didn't get kicked out
		else if(wasPinned && !Players[0].pinned)
		{
			// set our state back to idle, break the submission on the opponent, and set us to block free!
			SetGameState(GameState.Idle);
			// Idle is set first so nothing acts while the HUD plays the pin break. SetP1TurnBanner
			// is the HUD's continuation. The turn and switch counters update after that call.
			Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, SetP1TurnBanner);

			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}
		// passed submission
		else if(Players[0].inSubmission && !wasInSubmission)
		{
			// go to our submission start resolve
			SetP1TurnStart();
		}
		// didn't pass out
		else if(wasInSubmission && !Players[0].inSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(0) == true)
			{
				StartPinEvent(Players[0]);
			}
			else
			{
				// set our state back to idle, break the submission on the opponent, and set us to block free!
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, SetP1TurnBanner);
			}
		}
		//opppnent has gotten pinned, give us a quick turn
		else if (Players[1].pinned)
		{
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);

			// The opponent being pinned counts as a finished turn, so it goes through P2 cooldown,
			// which leads into the P2 banner.
			SetP2Cooldown();
		}
		//opponent has gotten put in submission, give us a quick turn
		else if(Players[1].inSubmission)
		{
			SetP2TurnBanner();
		}
		else
		{
			if (IsCPU(0))
				SetP1CountdownGems(SetP1AI);
			else
				SetP1CountdownGems(SetP1Turn);
		}
				
	}
	
	void AnimationDone_P1CountdownGems()
	{
		ApplyCalculatedDamage();
		
		// More countdown gems are waiting, so the state is re-entered to process the next one. The
		// pin and submission checks run only after the last gem.
		if(PZGameBoard.Instance.GetNextCountdownGem() != null)
		{
			SetGameState(GameState.P1CountdownGems);
			return;
		}
		
		// we were kicked out
		if(Players[0].pinned && !wasPinned)
		{
			// continue / resolve
			SetP1TurnStart();
		}
		// didn't get kicked out
		else if(wasPinned && !Players[0].pinned)
		{
			// set our state back to idle, break the submission on the opponent, and set us to block free!
			SetGameState(GameState.Idle);
			Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, SetP1TurnBanner);
			
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}
		// passed submission
		else if(Players[0].inSubmission && !wasInSubmission)
		{
			// go to our submission start resolve
			SetP1TurnStart();
		}
		// didn't pass out
		else if(wasInSubmission && !Players[0].inSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(0) == true)
			{
				StartPinEvent(Players[0]);
			}
			else
			{
				// set our state back to idle, break the submission on the opponent, and set us to block free!
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, SetP1TurnBanner);
			}
		}
		//opppnent has gotten pinned, give us a quick turn
		else if (Players[1].pinned)
		{
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
			
			SetP2Cooldown();
		}
		//opponent has gotten put in submission, give us a quick turn
		else if(Players[1].inSubmission)
		{
			SetP2TurnBanner();
		}
		else
		{
			// With no gem left, re-entering P1CountdownGems runs its done path: the stored
			// callback, or else the AI or turn choice.
			SetGameState(GameState.P1CountdownGems);
		}
	}
	
	void AnimationDone_P1PlayingMove()
	{
		StartCoroutine(AnimationDone_P1PlayingMoveCoroutine());
	}
	
	IEnumerator AnimationDone_P1PlayingMoveCoroutine()
	{
		// Waits one frame at a time until every damage fly effect has finished, so damage is
		// applied after its visuals.
		while (damageFlyFXCount > 0)
		{
			yield return null;
		}
		ApplyCalculatedDamage();
		
		// The turn is counted only for a plain turn, with no pin or submission at the start, no
		// ladder, and no extra turns pending.
		if(!wasInSubmission && !wasPinned && !wasInLadderState && extraTurnCount <= 0)
		{
			IncrementTurnCount(0);
		}
		
		if(Players[0].inSubmission)
		{
			// OnEndSubmissionTurn can clear inSubmission, so the flag is read again to tell a
			// continuing submission from a broken one.
			OnEndSubmissionTurn();
			// we're still in submission, resolve the submission countdown turn
			if(Players[0].inSubmission)
			{
				SetGameState(GameState.P1TurnStart);
			}
			// we passed out
			else
			{
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, SetP1TurnBanner);
			}
		}
		else if(inLadderState)
		{
			// Already being in ladder state hands play to the seat-1 banner. Entering ladder state
			// gives seat 0 another banner.
			if (wasInLadderState)
			{
				if (Players[0].pinned)
				{
					Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
				}

				SetGameState(GameState.P2TurnBanner);
			}
			else
			{
				SetGameState(GameState.P1TurnBanner);
			}
		}
		else if(Players[0].pinned)
		{
			// Still pinned, so the big turn counter updates and turn start resolves the pin again.
			Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
			
			// continue / resolve
			SetGameState(GameState.P1TurnStart);
		}
		// pin meter break
		else if(wasPinned)
		{
			SetGameState(GameState.Idle);
			// After a pin break the HUD continues to SetP1Cooldown, not the banner, so seat 0's
			// abilities tick before its next turn.
			Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, SetP1Cooldown);

			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}
		// submission break
		else if(wasInSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(0) == true)
			{
				StartPinEvent(Players[0]);
			}
			else
			{
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, SetP1TurnBanner);
			}
		}
		// freebie!
		else if(extraTurnCount > 0 && !Players[1].pinned)
		{
			// An extra turn is spent only when the opponent is not pinned. It goes back to the
			// seat-0 banner instead of passing the turn.
			DecrementExtraTurnCount();
			Singleton<BattleHudController>.Instance.ShowExtraTurnBanner(0, 1);
			
			SetP1TurnBanner();
		}
		else if(wasCountDownGemTriggered)
		{
			// The flag is cleared after SetGameState returns, so a true value set during that
			// entry is reset here as well.
			SetGameState(GameState.P1CountdownGems);
			wasCountDownGemTriggered = false;
		}
		// end turn
		else
		{
			// Normal end of turn: seat 1 cooldown runs, which leads straight into the P2 banner,
			// and then seat 0's switch counter drops.
			SetP2Cooldown();
			DecrementSwitchCounter(0);
		}
	}
	
	void AnimationDone_P1Ability()
	{
		StartCoroutine(AnimationDone_P1AbilityCoroutine());
	}

	IEnumerator AnimationDone_P1AbilityCoroutine()
	{
		// A human player's puzzle must return to Ready, and the HUD must finish its animation,
		// ability and submission sequences, before the result is applied. A CPU seat waits only on
		// the HUD.
		while ((IsHuman(0) && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Ready) || 
					Singleton<BattleHudController>.Instance.IsPlayingAnimation || 
					Singleton<BattleHudController>.Instance.IsInAbilitySequence() || 
					Singleton<BattleHudController>.Instance.IsInSubmissionSequence())
		{
			yield return null;
		}

		ApplyCalculatedDamage();
		OnEndAbilitySequence(0);
		
		// When the pin meter is in use, its match count is reset and its ability freeze is lifted
		// before the next state is chosen.
		if(IsUsingPinMeter())
		{
			PinMeter.Instance.ResetCurrentMatchCount();
			PinMeter.Instance.UnfreezeForAbilityUsage();
		}
		// continue / resolve
		if(Players[0].pinned || Players[0].inSubmission || inLadderState)
		{
			// In ladder state the same player gets another banner. A pin or submission goes back
			// to turn start to resolve it.
			if(inLadderState)
			{
				SetP1TurnBanner();
			}
			else
			{
				SetGameState(GameState.P1TurnStart);
			}
		}
		else if(wasPinned)
		{
			// set our state back to idle, break the submission on the opponent, and set us to block free!
			SetGameState(GameState.Idle);
			Singleton<BattleHudController>.Instance.BreakPinned(Players[0].Type, SetP1TurnBanner);
			
			IncrementTurnCount(0);
			DecrementSwitchCounter(0);
		}
		// passed submission
		else if(wasInSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(0) == true)
			{
				StartPinEvent(Players[0]);
			}
			else
			{
				// set our state back to idle, break the submission on the opponent, and set us to block free!
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[0].Type, SetP1TurnBanner);
			}
		}
		// opponent got pinned
		else if(Players[1].pinned)
		{

			IncrementTurnCount(0);
			DecrementSwitchCounter(0);

			// The opponent being pinned after an ability goes straight to the P2 banner, skipping
			// P2 cooldown.
			SetP2TurnBanner();
		}
		// opponent got put into submission
		else if(Players[1].inSubmission)
		{
			SetP2TurnBanner();
		}
		else
		{
			// Only an ability whose form is marked EndTurn ends the turn, and every link in the
			// chain is null-checked. Any other ability returns seat 0 to countdown gems and then
			// its own turn.
			AbilityState ability = GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot);
			if (ability != null && ability.Item != null && ability.Item.Form != null && ability.Item.Form.EndTurn)
			{
				// freebie!
				if(extraTurnCount > 0 && !Players[0].pinned && !Players[0].inSubmission)
				{
					// A pending extra turn replaces the end of turn after an EndTurn ability, as
					// long as seat 0 is neither pinned nor in submission.
					DecrementExtraTurnCount();
					Singleton<BattleHudController>.Instance.ShowExtraTurnBanner(0, 1);
					
					SetP1TurnBanner();
				}
				else
				{
					IncrementTurnCount(0);
					DecrementSwitchCounter(0);
					
					SetP2Cooldown();
				}
			}
			else if (IsCPU(0))
			{
				SetP1CountdownGems(SetP1AI);
			}
			else
			{
				SetP1CountdownGems(SetP1Turn);
			}
		}
	}
	
	/// <summary>
	/// Mirrors AnimationDone_P1RandomColorGems for seat 1, with the seat indices and the P1 and P2
	/// setters swapped.
	/// </summary>
	void AnimationDone_P2RandomColorGems()
	{
		ApplyCalculatedDamage();

		// we were kicked out
		if(Players[1].pinned && !wasPinned)
		{
			// continue / resolve
			SetP2TurnStart();
		}
		// didn't get kicked out
		else if(wasPinned && !Players[1].pinned)
		{
			// set our state back to idle, break the submission on the opponent, and set us to block free!
			SetGameState(GameState.Idle);
			Singleton<BattleHudController>.Instance.BreakPinned(Players[1].Type, SetP2TurnBanner);
			IncrementTurnCount(1);
			DecrementSwitchCounter(1);
		}
		// passed submission
		else if(Players[1].inSubmission && !wasInSubmission)
		{
			// go to our submission start resolve
			SetP2TurnStart();
		}
		// didn't pass out
		else if(wasInSubmission && !Players[1].inSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(1) == true)
			{
				StartPinEvent(Players[1]);
			}
			else
			{
				// set our state back to idle, break the submission on the opponent, and set us to block free!
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[1].Type, SetP2TurnBanner);
			}
		}
		//opppnent has gotten pinned, give us a quick turn
		else if (Players[0].pinned)
		{
			IncrementTurnCount(1);
			DecrementSwitchCounter(1);

			SetP1Cooldown();
		}
		//opponent has gotten put in submission, give us a quick turn
		else if(Players[0].inSubmission)
		{
			SetP1TurnBanner();
		}
		else
		{
			if (IsCPU(1))
				SetP2CountdownGems(SetP2AI);
			else
				SetP2CountdownGems(SetP2Turn);
		}
	}
	
	void AnimationDone_P2CountdownGems()
	{
		ApplyCalculatedDamage();
		
		// Same early return as the seat-0 countdown handler: each remaining gem re-enters
		// P2CountdownGems before any result is checked.
		if(PZGameBoard.Instance.GetNextCountdownGem() != null)
		{
			SetGameState(GameState.P2CountdownGems);
			return;
		}
		
		// we were kicked out
		if(Players[1].pinned && !wasPinned)
		{
			// continue / resolve
			SetP2TurnStart();
		}
		// didn't get kicked out
		else if(wasPinned && !Players[1].pinned)
		{
			// set our state back to idle, break the submission on the opponent, and set us to block free!
			SetGameState(GameState.Idle);
			Singleton<BattleHudController>.Instance.BreakPinned(Players[1].Type, SetP2TurnBanner);
			IncrementTurnCount(1);
			DecrementSwitchCounter(1);
		}
		// passed submission
		else if(Players[1].inSubmission && !wasInSubmission)
		{
			// go to our submission start resolve
			SetP2TurnStart();
		}
		// didn't pass out
		else if(wasInSubmission && !Players[1].inSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(1) == true)
			{
				StartPinEvent(Players[1]);
			}
			else
			{
				// set our state back to idle, break the submission on the opponent, and set us to block free!
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[1].Type, SetP2TurnBanner);
			}
		}
		//opppnent has gotten pinned, give us a quick turn
		else if (Players[0].pinned)
		{
			IncrementTurnCount(1);
			DecrementSwitchCounter(1);
			
			SetP1Cooldown();
		}
		//opponent has gotten put in submission, give us a quick turn
		else if(Players[0].inSubmission)
		{
			SetP1TurnBanner();
		}
		else
		{
			// With no gem left, this re-entry runs the P2CountdownGems done path.
			SetGameState(GameState.P2CountdownGems);
		}
	}
	
	void AnimationDone_P2PlayingMove()
	{
		StartCoroutine(AnimationDone_P2PlayingMoveCoroutine());
	}
	
	IEnumerator AnimationDone_P2PlayingMoveCoroutine()
	{
		while (damageFlyFXCount > 0)
		{
			yield return null;
		}
		ApplyCalculatedDamage();
		
		// Same plain-turn rule as seat 0, counting for index 1.
		if(!wasInSubmission && !wasPinned && !wasInLadderState  && extraTurnCount <= 0)
		{
			IncrementTurnCount(1);
		}
		
		if(Players[1].inSubmission)
		{
			OnEndSubmissionTurn();
			//still in submission, go to resolve.
			if(Players[1].inSubmission)
			{
				SetGameState(GameState.P2TurnStart);
			}
			//we passed out
			else
			{
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[1].Type, SetP2TurnBanner);
			}
		}
		else if(inLadderState)
		{
			// Already being in ladder state hands play to the seat-0 banner. Entering ladder state
			// gives seat 1 another banner.
			if (wasInLadderState)
			{
				if (Players[1].pinned)
				{
					Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
				}

				SetGameState(GameState.P1TurnBanner);
			}
			else
			{
				SetGameState(GameState.P2TurnBanner);
			}
		}
		else if(Players[1].pinned)
		{
			Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
			
			SetGameState(GameState.P2TurnStart);
		}
		// pin meter break
		else if(wasPinned)
		{
			SetGameState(GameState.Idle);
			// As for seat 0, the HUD continues to SetP2Cooldown after a pin break.
			Singleton<BattleHudController>.Instance.BreakPinned(Players[1].Type, SetP2Cooldown);
			IncrementTurnCount(1);
			DecrementSwitchCounter(1);
		}
		// submission break
		else if(wasInSubmission)
		{
			// We've resisted enough to get out!
			if(PinMeter.Instance.IsPlayerPinned(1) == true)
			{
				StartPinEvent(Players[1]);
			}
			else
			{
				SetGameState(GameState.Idle);
				Singleton<BattleHudController>.Instance.BreakSubmission(Players[1].Type, SetP2TurnBanner);
			}
		}
		// freebie!
		else if(extraTurnCount > 0 && !Players[0].pinned && !Players[0].inSubmission)
		{
			// For seat 1, an extra turn also requires seat 0 to be out of submission, not only
			// unpinned.
			DecrementExtraTurnCount();
			Singleton<BattleHudController>.Instance.ShowExtraTurnBanner(1, 1);
			
			SetP2TurnBanner();
		}
		else if(wasCountDownGemTriggered)
		{
			SetGameState(GameState.P2CountdownGems);
			wasCountDownGemTriggered = false;
		}
		// end turn
		else
		{
			// Normal end of turn for seat 1: seat 0 cooldown leads into the P1 banner, and seat
			// 1's switch counter drops.
			SetP1Cooldown();
			DecrementSwitchCounter(1);
		}
	}
	
	void AnimationDone_P2Ability()
	{
		// Started as a coroutine so the wrap-up can wait across frames, as the seat-0 ability
		// handler does.
		StartCoroutine(AnimationDone_P2AbilityCoroutine());
	}
	
}
