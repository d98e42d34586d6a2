/*
 * Drives the battle's turn flow by moving WPGame between game states, and most setters first call
 * ApplyCalculatedDamage so pending damage lands before the new state begins. The setters for a
 * player's turn or AI turn start puzzle gameplay, then run a coroutine that holds the state at
 * Idle until the puzzle reports Play. The P2 ability coroutine waits for the puzzle and the HUD to
 * settle, then picks the next state from the pin, submission and ladder flags, extra turns and
 * whether the used ability ends the turn. Update runs UpdateGameState and then CheckPause every
 * frame once IsAwakeDone is set.
 */
using Facebook.MiniJSON;
using Facebook.Unity;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;

public partial class WPGame : Singleton<WPGame>
{
    #region P2 Ability Sub-Sequence

    /// <summary>
    /// Keeps yielding while P2 is human and the puzzle is not Ready, or while the HUD is playing an
    /// animation, an ability sequence or a submission sequence; only then is damage applied and
    /// P2's ability sequence closed.
    /// </summary>
    private IEnumerator AnimationDone_P2AbilityCoroutine()
    {
        while((IsHuman(1) && PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Ready) || Singleton<BattleHudController>.Instance.IsPlayingAnimation || Singleton<BattleHudController>.Instance.IsInAbilitySequence() || Singleton<BattleHudController>.Instance.IsInSubmissionSequence())
            yield return null;

        ApplyCalculatedDamage();

        OnEndAbilitySequence(1);

        // When the pin meter is in use, its match count is cleared and its ability freeze is
        // lifted before the next state is chosen.
        if(IsUsingPinMeter())
        {
            PinMeter.Instance.ResetCurrentMatchCount();
            PinMeter.Instance.UnfreezeForAbilityUsage();
        }
        
        // The branch order matters: P2's own pin, submission or ladder state wins first, then a
        // pin or submission P2 just broke out of, then P1 being pinned or in submission, and only
        // then the ability's normal end-of-turn rule.
        if (Players[1].pinned || Players[1].inSubmission || inLadderState)
        {
            if(inLadderState)
            {
                SetP1TurnBanner();
            }
            else
            {
                SetGameState(GameState.P2TurnStart);
            }
        }
        else if(wasPinned)
        {
            // The state is held at Idle while the HUD plays the pin break, and SetP2TurnBanner
            // runs as its completion callback; the turn count and switch counter change at once,
            // not in the callback.
            SetGameState(GameState.Idle);
            Singleton<BattleHudController>.Instance.BreakPinned(Players[1].Type, SetP2TurnBanner);

            IncrementTurnCount(1);
            DecrementSwitchCounter(1);

        }
        else if(wasInSubmission)
        {
            // Unlike the pin break above, breaking a submission changes neither the turn count nor
            // the switch counter.
            SetGameState(GameState.Idle);
            Singleton<BattleHudController>.Instance.BreakSubmission(Players[1].Type, SetP2TurnBanner);
        }
        else if (Players[0].pinned)
        {
            // With P1 pinned, P2's turn is counted as done, but play goes straight to P1's turn
            // banner instead of a P2 cooldown.
            IncrementTurnCount(1);
            DecrementSwitchCounter(1);
            SetP1TurnBanner();
        }
		else if (Players[0].inSubmission)
		{
			SetP1TurnBanner();		
		}
        else
        {
            // The ability in the HUD's selected slot decides the turn; a null state, item or form
            // counts as not ending the turn, so P2 keeps playing.
            AbilityState state = GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot);

            if(state != null && state.Item != null && state.Item.Form != null && state.Item.Form.EndTurn)
            {
                // A stored extra turn is spent here instead of ending the turn, and P2 gets
                // another turn banner.
                if(extraTurnCount > 0 && Players[1].pinned == false && Players[1].inSubmission == false)
                {
                    DecrementExtraTurnCount();
                    Singleton<BattleHudController>.Instance.ShowExtraTurnBanner(1, 1);
                    SetP2TurnBanner();
                }
                else
                {
                    IncrementTurnCount(1);
                    DecrementSwitchCounter(1);
                    SetP2Cooldown();                    
                }
            }            
            else if (IsCPU(1))
            {
                // When the ability does not end the turn, P2 goes back to countdown gems, and the
                // stored callback leads to the AI turn for a CPU player or the human turn
                // otherwise.
                SetP2CountdownGems(SetP2AI, null);
            }
            else
            {
                SetP2CountdownGems(SetP2Turn, null);
            }
        }
    }

    #endregion

    #region Game State Processing

    /// <summary>
    /// Damage is applied before the cooldown state so HP is current when the state changes.
    /// </summary>
    private void SetP1Cooldown()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1Cooldown);
    }

    private void SetP2Cooldown()
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2Cooldown);
    }

    private void SetP1TurnBanner()
    {
        ApplyCalculatedDamage();		
		SetGameState(GameState.P1TurnBanner);
    }

    private void SetP2TurnBanner()
    {
        ApplyCalculatedDamage();		
        SetGameState(GameState.P2TurnBanner);
    }

    /// <summary>
    /// For a CPU P1 in a TripleThreat or FatalFourWay quest match, once playerSwitchCounter is zero
    /// or below and P1 is neither pinned nor in submission, the HUD runs a player switch with a
    /// callback instead of entering P1TurnStart. In other match types switchCount stays 0 and the
    /// turn starts normally.
    /// </summary>
    private void SetP1TurnStart()
    {
        ApplyCalculatedDamage();

        if(IsCPU(0))
        {
            int switchCount = 0;

            QuestData data = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

            switch(data.MatchType)
            {
            case SpecialMatchType.TripleThreat:
                switchCount = 1;
                break;
            case SpecialMatchType.FatalFourWay: 
                switchCount = 1;
                break;
            }
            if(switchCount > 0 && playerSwitchCounter <= 0 && Players[0].pinned == false && Players[0].inSubmission == false)
            {
                EventDelegate.Callback callback;
                if(switchCount == 2)
                {
                    callback = PlayerSwitchCallback5;
                }
                else
                {
                    callback = PlayerSwitchCallback4;
                }
                Singleton<BattleHudController>.Instance.StartPlayerSwitch(callback);
            }
            else
            {
                SetGameState(GameState.P1TurnStart);
            }
        }
        else
        {
		    SetGameState(GameState.P1TurnStart);
        }
	}

    /// <summary>
    /// Mirrors SetP1TurnStart for P2, using opponentSwitchCounter and the HUD's opponent switch.
    /// </summary>
    private void SetP2TurnStart()
    {
        ApplyCalculatedDamage();

        if(IsCPU(1))
        {
            int switchCount = 0;

            QuestData data = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

            switch(data.MatchType)
            {
            case SpecialMatchType.TripleThreat:
                switchCount = 1;
                break;
            case SpecialMatchType.FatalFourWay: 
                switchCount = 1;
                break;
            }
            if(switchCount > 0 && opponentSwitchCounter <= 0 && Players[1].pinned == false && Players[1].inSubmission == false)
            {
                EventDelegate.Callback callback;
                if(switchCount == 2)
                {
                    callback = OpponentSwitchCallback1;
                }
                else
                {
                    callback = OpponentSwitchCallback;
                }
                Singleton<BattleHudController>.Instance.StartOpponentSwitch(callback);
            }
            else
            {
                SetGameState(GameState.P2TurnStart);
            }
        }
        else
        {
		    SetGameState(GameState.P2TurnStart);
        }
	}

    private void SetGauntletNextOpponent()
    {
        SetGameState(GameState.GauntletNextOpponent);
    }

    /// <summary>
    /// The callback and its parameter go into the same fields that SetP2CountdownGems writes, so
    /// only the latest countdown's callback is held. Its Action&lt;Action&gt; type matches
    /// SetP1Turn and SetP1AI, so those can be passed in directly.
    /// </summary>
    private void SetP1CountdownGems(System.Action<System.Action> callback, object callbackParam = null)
    {
        ApplyCalculatedDamage();
        countdownGemsDoneCallback = callback;
        countdownGemsDoneCallbackParam = callbackParam;
        SetGameState(GameState.P1CountdownGems);
    }

    private void SetP1RandomColorGems(System.Action action = null)
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P1RandomColorGems);
    }

    /// <summary>
    /// Starts puzzle gameplay first, so the coroutine below has a puzzle state to wait on.
    /// </summary>
    private void SetP1AI(System.Action action = null)
    {
        ApplyCalculatedDamage();
        PZGame.Instance.BeginPuzzleGameplay();
        StartCoroutine(FinishSetP1AI());
    }

    /// <summary>
    /// Sets Idle once, then yields each frame until the puzzle state is Play. After that it
    /// switches to P1AI and starts the PlayerAI coroutine for index 0 under the pinned/HP
    /// condition.
    /// </summary>
    IEnumerator FinishSetP1AI()
    {
        SetGameState(GameState.Idle);
        while(PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
            yield return null;
        SetGameState(GameState.P1AI);
        if(Players[0].pinned == false || (int)Players[0].HP > 0 )
            StartCoroutine(PlayerAI(0));
    }

    private void SetP1Turn(System.Action action = null)
    {
        ApplyCalculatedDamage();
        PZGame.Instance.BeginPuzzleGameplay();
        StartCoroutine(FinishSetP1Turn());
    }

    /// <summary>
    /// Same Idle-then-wait pattern as FinishSetP1AI, but it ends in P1Turn for human input and
    /// starts no AI.
    /// </summary>
    IEnumerator FinishSetP1Turn()
    {
        SetGameState(GameState.Idle);
        while(PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
            yield return null;
        SetGameState(GameState.P1Turn);
    }

    /// <summary>
    /// Shares the countdown callback fields with SetP1CountdownGems; a later call replaces the
    /// earlier callback.
    /// </summary>
    private void SetP2CountdownGems(System.Action<System.Action> callback, object callbackParam = null)
    {
        ApplyCalculatedDamage();
        countdownGemsDoneCallback = callback;
        countdownGemsDoneCallbackParam = callbackParam;
        SetGameState(GameState.P2CountdownGems);
    }

    private void SetP2RandomColorGems(System.Action action = null)
    {
        ApplyCalculatedDamage();
        SetGameState(GameState.P2RandomColorGems);
    }

    private void SetP2AI(System.Action action = null)
    {
        ApplyCalculatedDamage();
        PZGame.Instance.BeginPuzzleGameplay();
        StartCoroutine(FinishSetP2AI());
    }

    /// <summary>
    /// P2 version of FinishSetP1AI, ending in P2AI and PlayerAI(1).
    /// </summary>
    IEnumerator FinishSetP2AI()
    {
        SetGameState(GameState.Idle);
        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
            yield return null;
        SetGameState(GameState.P2AI);
        if (Players[1].pinned == false || (int)Players[1].HP > 0)
            StartCoroutine(PlayerAI(1));
    }

    private void SetP2Turn(System.Action action = null)
    {
        ApplyCalculatedDamage();
        PZGame.Instance.BeginPuzzleGameplay();
        StartCoroutine(FinishSetP2Turn());
    }

    IEnumerator FinishSetP2Turn()
    {
        SetGameState(GameState.Idle);
        while (PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
            yield return null;
        SetGameState(GameState.P2Turn);
    }

    /// <summary>
    /// The victory and defeat setters only change the state and do not call ApplyCalculatedDamage.
    /// </summary>
    private void SetP1Victory()
    {
        SetGameState(GameState.P1Victory);
    }

    private void SetP2Victory()
    {
        SetGameState(GameState.P2Victory);
    }

    private void SetP1Defeated()
    {
        SetGameState(GameState.P1Defeated);
    }

    private void SetP2Defeated()
    {
        SetGameState(GameState.P2Defeated);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Does nothing until IsAwakeDone is set; the state update runs before the pause check in each
    /// frame.
    /// </summary>
    public void Update()
    {
        if(!IsAwakeDone)
            return;

        UpdateGameState();
        CheckPause();
    }

    #endregion

    #region Hack

    /// <summary>
    /// Acts only on low-end Android devices that have a BattleTextureObject. Once pause_check is
    /// set, nothing here clears it, so the 3D scene is hidden at most once through this path.
    /// </summary>
    private void CheckPause()
    {
        if (!KFFLODManager.IsLowEndDevice() || !KFFLODManager.IsAndroidDevice())
            return;

        if (BattleTextureObject == null)
            return;

        if (!pause_check)
        {
            // The check runs only during P1Turn or P2PlayingMove, and either wrestler's In_Idle
            // animator flag is enough to hide the scene.
            if (mGameState == GameState.P1Turn || mGameState == GameState.P2PlayingMove)
            {
                Animator User_animator = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;
                Animator Opponent_animator = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

                if (User_animator.GetBool("In_Idle") || Opponent_animator.GetBool("In_Idle"))
                {
                    pause_check = true;
                    Show3DScene(false);
                }
            }
        }
    }

    #endregion
    #region Battle AI Forcing

    /// <summary>
    /// During P1Turn, while user input is accepted, a user animator Idle_Type_Position of 5 with
    /// the user neither pinned nor in submission fires the Ground_Reset trigger on every wrestler
    /// and on the fight camera.
    /// </summary>
    private void CheckIdleState()
    {
        if(mGameState == GameState.P1Turn && CanAcceptUserInput(false, false, false))
        {
            Animator User_animator = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;

            if(User_animator.GetInteger("Idle_Type_Position") == 5 && Players[(int)PlayerType.User].inSubmission == false && Players[(int)PlayerType.User].pinned == false)
            {
                Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Ground_Reset");
                Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Ground_Reset");
            }
        }
    }

    #endregion
}
