/*
 * Advances the battle's state machine by one step on each call, reading mGameState and usually
 * moving it on through SetGameState. A match runs through data and level loading, the wrestler
 * entrance and the intro. It then alternates user and opponent turn cycles: banner, start,
 * optional reshuffle, gem passes, move or ability. It ends with defeat handling, an optional
 * health-countdown loot sequence and the victory states. Many steps park the machine in Idle while
 * a BattleHudController tween plays and pass a callback such as SetP1TurnStart that sets the next
 * state later. Most states poll PZGame's readiness or puzzle state, so they repeat across calls
 * until their condition holds.
 */
#define USE_PUZZLE_TIMER

using System;
using System.Diagnostics; // Debug.Assert
using System.Runtime;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Facebook.Unity;
using JsonFx.Json;

using UnityEngine.Purchasing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public partial class WPGame : Singleton<WPGame>
{
    #region game state
    /// <summary>
    /// Each call handles at most the one case matching mGameState. Many cases only poll a
    /// condition, and a case may run again on the next call until it changes state. Returns without
    /// doing anything while the tutorial is paused.
    /// </summary>
    private void UpdateGameState()
    {
        //pause before performing any state changes
        if (tutorialPause)
            return;
        // No state advances while the board runs its gem-mod spawn interval effect, so turn logic
        // does not start partway through that effect.
        if (PZGameBoard.Instance != null &&
            PZGameBoard.Instance.isExecutingGemModSpawnIntervalEffect)
            return;

        // States that have no case here, such as Idle, P1TurnContinue and the cooldown states, do
        // nothing in this method. They are left as they are until a HUD callback or other code
        // sets a new state.
        switch (mGameState)
        {
            #region intial game states

            // Polled every call until both the session manager and the player info are ready. Only
            // then is the boost list refreshed, once, on the way to LoadingLevel.
            case GameState.LoadingData:
                if (Singleton<SessionManager>.Instance.IsReady() && Singleton<PlayerInfoScript>.Instance.IsInitialized)
                {
                    //Do stuff when loading data is complete:
                    Singleton<BoostController>.Instance.UpdateLegalBoosts();

                    SetGameState(GameState.LoadingLevel);
                }

                break;


            // When a loading screen controller exists, level loading waits for its preload.
            // Without one, loading starts on the first call.
            case GameState.LoadingLevel:

                //if we are using a loading scene, wait for it to load
                if (Singleton<LoadingScreenController>.HasInstance)
                {
                    if (Singleton<LoadingScreenController>.Instance.IsPreloadDone())
                    {
                        // The state changes right after StartCoroutine, so the next call no longer
                        // matches LoadingLevel and LoadLevel is started only once.
                        StartCoroutine(LoadLevel());
                        SetGameState(GameState.WaitForLevelLoad);
                    }
                }
                else
                {
                    StartCoroutine(LoadLevel());
                    SetGameState(GameState.WaitForLevelLoad);
                }

                break;

            // Runs once per match, because both branches leave for WrestlerEntranceWaiting.
            // Low-end devices skip the entrance sequence and enable the fight camera and battle
            // HUD directly. High-end devices play the sequence with the done and load-done
            // callbacks.
            case GameState.WrestlerEntrance:

                Singleton<WPAnalyticsManager>.Instance.SetLoadingTimeParametersForBattleDataTrack();

                if (!KFFLODManager.IsLowEndDevice()) {
                    Singleton<IntroPanelLoader>.Instance.GetController().PlayWrestlerEntranceSequence(
                        new EventDelegate.Callback(WrestlerEntranceDoneCallback),
                        new EventDelegate.Callback(WrestlerEntranceLoadDoneCallback));
                    SetGameState(GameState.WrestlerEntranceWaiting);
                }
                else {
                    Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = true;
                    Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(true);
                    SetGameState(GameState.WrestlerEntranceWaiting);
                }

                // The second argument is true when either fight card mode or faction feud mode is
                // on.
                UpdateFightBoost(true, fightCardMode || factionFeudMode);

                //always reset the players
                foreach (PlayerState p in AllPlayers)
                {
                    // Null entries in AllPlayers are skipped, so an empty player slot does not
                    // stop the reset of the others.
                    if(p != null)
                        p.Reset();
                }

                //play battle music, it'll restart at index 0 after we change it
                Singleton<LORNETIAMusicController>.Instance.StartPlayListMusic(1);

                break;

            // The mechanim index and layer updates and the reset of non-active wrestlers repeat on
            // every call while the machine waits here. On high-end devices the entrance callbacks
            // move the state on. On low-end devices this case calls them itself.
            case GameState.WrestlerEntranceWaiting:

                Singleton<WrestlerFightController>.Instance.UpdateMechanimPlayerIndex(true);
                Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(-1, -1);

					Singleton<WrestlerFightController>.Instance.EmptyResetNonActiveWrestlers();

                // on low end devices there is no entrance sequence, continue to the next state automatically
                if (KFFLODManager.IsLowEndDevice())
                {
                    // With a loading screen, the two callbacks wait for ReadyToMoveForward.
                    // Without one, the second check fires them on the first call. In both paths
                    // the load-done callback runs before the entrance-done callback.
                    if (Singleton<LoadingScreenController>.HasInstance)
                    {
                        if (Singleton<LoadingScreenController>.Instance.ReadyToMoveForward)
                        {
                            WrestlerEntranceLoadDoneCallback();
                            WrestlerEntranceDoneCallback();
                        }
                    }
                    if (!Singleton<LoadingScreenController>.HasInstance)
                    {
                        WrestlerEntranceLoadDoneCallback();
                        WrestlerEntranceDoneCallback();
                    }
                }

                break;

            // Runs once. The state moves to WaitForIntro before the start tween is shown. The
            // tween gets a null callback, so the next call goes on without waiting for the tween
            // to finish.
            case GameState.Intro:

                Singleton<WrestlerFightCamera>.Instance.UpdateWrestlerSizeParameters();

                //Cheesy Hack - reset the players
                Singleton<WrestlerFightController>.Instance.EnsureIndexStatus(false);

                SetGameState(GameState.WaitForIntro);

                //Handle Game Starting Flow
                Singleton<BattleHudController>.Instance.ShowGameStartTween(null);

                break;




            case GameState.WaitForIntro:
                // The user becomes the current player before the puzzle game starts. The player
                // reset is repeated here after the one in Intro.
                currentPlayer = Players[(int)PlayerType.User];
                PZGame.Instance.StartGame();
                Singleton<BattleHudController>.Instance.OnStartGame();

                //Cheesy Hack - reset the players after they've had time to animate
                Singleton<WrestlerFightController>.Instance.EnsureIndexStatus(false);

                SetGameState(GameState.Waiting);

                break;

            case GameState.Waiting:

                // The first turn of a match goes to the user: once the puzzle game reports ready,
                // the next state is P1TurnBanner. Any game-over popup left from a previous match
                // is hidden first.
                if (PZGame.Instance.IsReady())
                {
                    Singleton<WPAnalyticsManager>.Instance.SetBattleStartTimeForBattleDataTrack();

                    if (TEMP_gameOverPopup != null)
                        TEMP_gameOverPopup.SetActive(false);

                    SetGameState(GameState.P1TurnBanner);
                }

                break;

            #endregion

            #region p1 states

            // Starts the user's turn: flips the board for the user, records the previous current
            // player, then picks one banner. The order of checks is ladder state, pinned, in
            // submission, then a change of current player. If none applies, the turn sound plays
            // and SetP1TurnStart is called at once. Each banner tween receives SetP1TurnStart as
            // its completion callback.
            case GameState.P1TurnBanner:

                // start flipping the board
                PZGameBoard.Instance.FlipGems((int)PlayerType.User);

                //cache current player, we'll need it to see if there's a HUD update
                PlayerState oldPlayer = currentPlayer;

                // Idle is set before any banner starts. Later calls then do nothing while a tween
                // plays. It also means the immediate SetP1TurnStart call in the last branch runs
                // after Idle and is not overwritten by it.
                SetGameState(GameState.Idle);
                OnStartTurn(Players[(int)PlayerType.User]);

                if (inLadderState)
                {
                    // In ladder state the ladder banner appears only on the first turn banner
                    // after entering it (index still -1) and only if the user is pinned. After
                    // that the index holds the user's array index, which is not negative, so later
                    // user turns show the plain turn tween. Example: ladder begins with the user
                    // pinned, so the ladder banner shows and the index becomes the user's. On the
                    // next user banner the index is no longer negative, so ShowPlayerTurnTween is
                    // used.
                    if (lastLadderTurnBannerPlayerIndex < 0 && Players[(int)PlayerType.User].pinned)
                        Singleton<BattleHudController>.Instance.ShowLadderStateBannerTween(Players[(int)PlayerType.Opponent],
                            new EventDelegate.Callback(SetP1TurnStart));
                    else
                        Singleton<BattleHudController>.Instance.ShowPlayerTurnTween(new EventDelegate.Callback(SetP1TurnStart), true);
                }
                else if (Players[(int)PlayerType.User].pinned)
                    Singleton<BattleHudController>.Instance.ShowPinnedBannerTween(Players[(int)PlayerType.Opponent],
                        new EventDelegate.Callback(SetP1TurnStart));
                else if (Players[(int)PlayerType.User].inSubmission)
                    Singleton<BattleHudController>.Instance.ShowSubmissionBannerTween(Players[(int)PlayerType.Opponent],
                        new EventDelegate.Callback(SetP1TurnStart));
                else if (oldPlayer != currentPlayer)
                    Singleton<BattleHudController>.Instance.ShowPlayerTurnTween(new EventDelegate.Callback(SetP1TurnStart), true);
                else
                {
                    // A missing turn sound is skipped. The turn still starts.
                    if (turnChangeSound != null)
                    {
                        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(turnChangeSound, false);
                    }
                    SetP1TurnStart();
                }

                //keep track of who's turn it is in ladder state
                if (inLadderState)
                    lastLadderTurnBannerPlayerIndex = (int)PlayerType.User;
                else
                    lastLadderTurnBannerPlayerIndex = -1;

                break;

            case GameState.P1TurnStart:

				// This tutorial check sits outside the readiness test, so while the "Intro" block
				// is active it advances the tutorial on every call made in this state.
				if( Singleton<TutorialController>.Instance.IsBlockActive( "Intro" ) )
				{
					Singleton<TutorialController>.Instance.AdvanceTutorialState( false );
				}

                //check if we're ready for a new puzzle game
                if (PZGame.Instance.IsReady())
                {
					// Once the tutorial block "Fight1" is complete, the board's flipping status is
					// no longer checked, because || short-circuits. Before that, the turn waits
					// for the gem flip started by the banner to finish.
					if(Singleton<TutorialController>.Instance.IsBlockComplete("Fight1") || !PZGameBoard.Instance.IsFlippingGems()) //The board does not necessarily have to be flipping at this point, especially during the tutorial
					{
                        // Skip if an update is required. Do not search next state without processing of this state
		                if ( !updatingStatusDisplay && !CheckForEndGame((int)PlayerType.User) ) {
                            // CheckForEndGame is evaluated only when no status display update is
                            // pending, because && short-circuits. If it reports an end, the turn
                            // is not begun and BeginPuzzleGameplay is not called.
                            PZGame.Instance.BeginPuzzleGameplay();

		                    // A reshuffle gets its own wait state. The counter hiding and the
		                    // skip-turn check then run in P1Reshuffling once play resumes.
		                    if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Reshuffling)
		                    {
		                        SetGameState(GameState.P1Reshuffling);
		                    }
		                    else
		                    {

		                        Singleton<BattleHudController>.Instance.HideComboCounters();
		                        Singleton<BattleHudController>.Instance.HideGemCounters();

		                        // When the user's turn is skipped, the puzzle is set to Ready and
		                        // control goes straight to P2Cooldown without a move.
		                        if(ShouldSkipTurn((int)PlayerType.User))
		                        {
		                            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
		                            SetGameState(GameState.P2Cooldown);
		                        }
		                        else
		                        {
                                    OnBeginTurn((int)PlayerType.User);
                                    // Begins the user's turn and starts the countdown-gem pass,
                                    // with SetP1RandomColorGems handed in as a delegate.
                                    SetP1CountdownGems(SetP1RandomColorGems, null);
		                        }
		                    }
						}
					}
                }

                break;


            case GameState.P1Reshuffling:
                // Waits until the reshuffle has put the puzzle back into Play, then applies the
                // same counter hiding and skip-turn choice as P1TurnStart.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    Singleton<BattleHudController>.Instance.HideComboCounters();
                    Singleton<BattleHudController>.Instance.HideGemCounters();

                    if(ShouldSkipTurn((int)PlayerType.User))
                    {
                        SetGameState(GameState.P2Cooldown);
                    }
                    else
                    {
                        OnBeginTurn((int)PlayerType.User);
                        SetP1CountdownGems(SetP1RandomColorGems, null);
                    }
                }
                break;

            // Once the board settles, damage for the user's pass is calculated once. If the user
            // was in ladder state, pinned or in submission, the combo banner is skipped and the
            // done callback runs directly. Otherwise the combo is shown and its tween calls the
            // callback.
            case GameState.P1RandomColorGems:

                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.User]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P1RandomColorGems();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P1RandomColorGems();
                    }
                    else
                    {
                        // Idle is set before the combo tween. Otherwise the next call would match
                        // this state again and, if the puzzle still reported ready, run
                        // CalculateDamage a second time.
                        SetGameState(GameState.Idle);

                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;

                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                            Players[(int)PlayerType.User].Type,
                            new EventDelegate.Callback(AnimationDone_P1RandomColorGems));
                    }
                }

                break;

            // Same flow as the random-colour pass, for the countdown-gem pass, ending in
            // AnimationDone_P1CountdownGems.
            case GameState.P1CountdownGems:

                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.User]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P1CountdownGems();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P1CountdownGems();
                    }
                    else
                    {
                        // Idle prevents a second CalculateDamage on the next call while the combo
                        // banner plays.
                        SetGameState(GameState.Idle);

                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;

                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                            Players[(int)PlayerType.User].Type,
                            new EventDelegate.Callback(AnimationDone_P1CountdownGems));
                    }
                }

                break;

            case GameState.P1AI:

                // Polls the AI coroutine started from P1Turn. When runningAI is false, the
                // resulting move is resolved in P1PlayingMove.
                if (!runningAI)
                {
                    SetGameState(GameState.P1PlayingMove);
                }

                break;

            case GameState.P1Turn:

                // A non-human user side is played by PlayerAI. Unity runs a coroutine up to its
                // first yield inside StartCoroutine, so setting P1AI first means that part already
                // sees the AI state.
                if (!IsHuman((int)PlayerType.User))
                {
                    SetGameState(GameState.P1AI);
                    StartCoroutine(PlayerAI((int)PlayerType.User));
                }
                else
                {
                    // For a human, the machine stays in P1Turn until the puzzle leaves Play, which
                    // means a move has started. Idle fidgets are checked on each of those calls.
                    CheckIdleFidgit();

                    if(PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
                    {
                        SetGameState(GameState.P1PlayingMove);
                    }
                }

                break;

            case GameState.P1TurnLose:

                // Waits for the pin counter tween, refreshes the large turn counter, then returns
                // to P1TurnStart so the user's turn start is processed again.
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
                    SetGameState(GameState.P1TurnStart);
                }

                break;

            case GameState.P1PlayingMove:

                //we're ready for the next move, break out
                if (PZGame.Instance.IsReady())
                {
                    // Unlike the gem passes, this damage call passes true as its second argument.
                    // Control then follows the same ladder, pinned or submission shortcut, or the
                    // combo banner.
                    CalculateDamage(Players[(int)PlayerType.User], true);

                    if(wasInLadderState)
                    {
                        AnimationDone_P1PlayingMove();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P1PlayingMove();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);


                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;

                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                         Players[(int)PlayerType.User].Type,
                         new EventDelegate.Callback(AnimationDone_P1PlayingMove));
                    }
                }
                //we get the gem swap failure message
                else if(PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.InvalidMove_Swapped)
                {
                    // The popup is created once as a child of the board and reused for later
                    // invalid moves.
                    if (noMatchPopup == null && noMatchPopupPrefab != null)
                    {
                        noMatchPopup = UnityExtensions.InstantiateAsChild(PZGameBoard.Instance.transform, noMatchPopupPrefab);
                    }
                    //no match popup
                    if (noMatchPopup != null)
                    {
                        Vector3 fromPos = PZGame.Instance.SwappedGridCells[0].transform.position;
                        Vector3 toPos = PZGame.Instance.SwappedGridCells[1].transform.position;
                        // Midpoint of the two swapped cells. Example: cells at x = -40 and x = 60
                        // place the popup at x = 10.
                        noMatchPopup.transform.position = fromPos + (toPos - fromPos) * 0.5f;

                        // The popup's world x is kept within -110 to 110. Example: a midpoint at x
                        // = -150 is moved to -110, and one at x = 130 is moved to 110. The y and z
                        // values are kept.
                        var clampOffset = 110;
                        var clampMin = 0 - clampOffset;
                        var clampMax = clampOffset;
                        var currentPos = noMatchPopup.transform.position;
                        if (currentPos.x < clampMin)
                        {
                            noMatchPopup.transform.position = new Vector3(clampMin, noMatchPopup.transform.position.y, noMatchPopup.transform.position.z);
                        }
                        var updatedCurrentPos = noMatchPopup.transform.position;
                        if (updatedCurrentPos.x > clampMax)
                        {
                            noMatchPopup.transform.position = new Vector3(clampMax, noMatchPopup.transform.position.y, noMatchPopup.transform.position.z);
                        }

                        // The tween controller is found on the first use and cached, so the search
                        // in the children runs only once.
                        if (noMatchTween == null)
                            noMatchTween = noMatchPopup.GetComponentInChildren(typeof(UITweenController)) as UITweenController;
                        if (noMatchTween != null)
                        {
                            // The sound plays only when a tween controller was found.
                            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(noMatchSound, false);
                            noMatchTween.Play();
                        }
                    }

                    //undo the swap
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P1InvalidMove);
                }

                break;

            case GameState.P1InvalidMove_Wait:

                // Enters P1InvalidMove on the first call where the time since gameStateStartTime
                // is zero or more, after undoing the swap.
                if(Time.time - gameStateStartTime >= 0.0f)
                {
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P1InvalidMove);
                }

                break;

        case GameState.P1InvalidMove:

			// Waits for the undone swap to put the puzzle back into Play, then hands over to
			// P1TurnContinue, which has no case in this switch.
			if (PZGame.Instance.GetPuzzleState () == PZGame.PuzzleState.Play) {
                SetGameState(GameState.P1TurnContinue);
			}

            break;

            // An ability move follows the gem-pass pattern. In addition, the combo banner is
            // skipped when the opponent is pinned or in submission. The banner call adds true as a
            // fourth argument.
            case GameState.P1Ability:

                //doing an ability move
                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.User]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P1Ability();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P1Ability();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);

                        if (Players[(int)PlayerType.Opponent].pinned || Players[(int)PlayerType.Opponent].inSubmission)
                        {
                            AnimationDone_P1Ability();
                        }
                        else
                        {
                            // Example: with matches found and mTEMPComboCount 0, the index is 1 if
                            // TotalGemDamage is positive and -1 otherwise. With mTEMPComboCount 4
                            // it is 4. With no matches it is -1.
                            int comboIndex = matchList.Count > 0 ? mTEMPComboCount > 0 ? mTEMPComboCount : (PZGame.Instance.TotalGemDamage <= 0 ? -1:1) : -1;
                            Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                                Players[(int)PlayerType.User].Type,
                                new EventDelegate.Callback(AnimationDone_P1Ability), true);
                        }
                    }
                }

                break;

            #endregion

            #region p2 states

            // Mirrors P1TurnBanner for the opponent. The turn tween is ShowOpponentTurnTween, the
            // pinned, submission and ladder banners receive the user player, and every path leads
            // to SetP2TurnStart.
            case GameState.P2TurnBanner:

                // start flipping the board of the Opponent
                PZGameBoard.Instance.FlipGems((int)PlayerType.Opponent);

                //cache current player, we'll need it to see if there's a HUD update
                PlayerState oldPlayer1 = currentPlayer;

                SetGameState(GameState.Idle);
                OnStartTurn(Players[(int)PlayerType.Opponent]);


                if (inLadderState)
                {
                    // The ladder banner appears only on the first banner after entering ladder
                    // state, and only when the opponent is pinned. Later opponent banners see the
                    // stored non-negative index.
                    if (lastLadderTurnBannerPlayerIndex < 0 && Players[(int)PlayerType.Opponent].pinned)
                        Singleton<BattleHudController>.Instance.ShowLadderStateBannerTween(Players[(int)PlayerType.User],
                            new EventDelegate.Callback(SetP2TurnStart));
                    else
                        Singleton<BattleHudController>.Instance.ShowOpponentTurnTween(new EventDelegate.Callback(SetP2TurnStart));
                }
                else if (Players[(int)PlayerType.Opponent].pinned)
                    Singleton<BattleHudController>.Instance.ShowPinnedBannerTween(Players[(int)PlayerType.User],
                        new EventDelegate.Callback(SetP2TurnStart));
                else if (Players[(int)PlayerType.Opponent].inSubmission)
                    Singleton<BattleHudController>.Instance.ShowSubmissionBannerTween(Players[(int)PlayerType.User],
                        new EventDelegate.Callback(SetP2TurnStart));
                else if (oldPlayer1 != currentPlayer)
                    Singleton<BattleHudController>.Instance.ShowOpponentTurnTween(new EventDelegate.Callback(SetP2TurnStart));
                else
                {
                    if (turnChangeSound != null)
                    {
                        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(turnChangeSound, false);
                    }
                    SetP2TurnStart();
                }

                //keep track of who's turn it is in ladder state, also determine if pin tween should run
                if (inLadderState)
                    lastLadderTurnBannerPlayerIndex = (int)PlayerType.Opponent;
                else
                    lastLadderTurnBannerPlayerIndex = -1;


                break;

            // Mirrors P1TurnStart for the opponent, without the tutorial "Intro" advance. The same
            // readiness, flip, status and end-game checks must all pass before gameplay begins.
            case GameState.P2TurnStart:

                //check if we're ready
                if (PZGame.Instance.IsReady())
                {
                    if(Singleton<TutorialController>.Instance.IsBlockComplete("Fight1") || !PZGameBoard.Instance.IsFlippingGems())  //The board does not necessarily have to be flipping at this point, especially during the tutorial
                    {
                        // Skip if an update is required. Do not search next state without processing of this state
                        if ( !updatingStatusDisplay && !CheckForEndGame((int)PlayerType.Opponent) ) {
                            PZGame.Instance.BeginPuzzleGameplay();

                            if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Reshuffling)
                            {
                                SetGameState(GameState.P2Reshuffling);
                            }
                            else
                            {
                                Singleton<BattleHudController>.Instance.HideComboCounters();
                                Singleton<BattleHudController>.Instance.HideGemCounters();

                                if(ShouldSkipTurn((int)PlayerType.Opponent))
                                {
                                    PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
                                    // When the opponent's turn is skipped, the puzzle is set to
                                    // Ready and control goes straight to P1Cooldown.
                                    SetGameState(GameState.P1Cooldown);
                                }
                                else
                                {
                                    OnBeginTurn((int)PlayerType.Opponent);
                                    SetP2CountdownGems(SetP2RandomColorGems, null);
                                }
                            }
                        }
                    }
                }

                break;

            case GameState.P2Reshuffling:
                // Waits for Play after a reshuffle, then takes the same skip-turn or begin-turn
                // branch as P2TurnStart.
                if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                {
                    Singleton<BattleHudController>.Instance.HideComboCounters();
                    Singleton<BattleHudController>.Instance.HideGemCounters();

                    if(ShouldSkipTurn((int)PlayerType.Opponent))
                    {
                        SetGameState(GameState.P1Cooldown);
                    }
                    else
                    {
                        OnBeginTurn((int)PlayerType.Opponent);
                        SetP2CountdownGems(SetP2RandomColorGems, null);
                    }
                }
                break;

            // Opponent version of the random-colour pass. Damage is calculated for the opponent
            // and the combo banner is tagged with the opponent's type.
            case GameState.P2RandomColorGems:

                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.Opponent]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P2RandomColorGems();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P2RandomColorGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);

                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;
                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                            Players[(int)PlayerType.Opponent].Type,
                            new EventDelegate.Callback(AnimationDone_P2RandomColorGems));
                    }
                }

                break;

            // Opponent version of the countdown-gem pass, ending in AnimationDone_P2CountdownGems.
            case GameState.P2CountdownGems:

                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.Opponent]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P2CountdownGems();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P2CountdownGems();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);

                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;
                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                            Players[(int)PlayerType.Opponent].Type,
                            new EventDelegate.Callback(AnimationDone_P2CountdownGems));
                    }
                }

                break;

            case GameState.P2AI:

                // Waits for the opponent AI coroutine to finish before resolving its move in
                // P2PlayingMove.
                if (!runningAI)
                {
                    SetGameState(GameState.P2PlayingMove);
                }

                break;

            case GameState.P2Turn:

                // Same order as P1Turn: P2AI is set before the coroutine starts, so the
                // coroutine's first synchronous step already sees the AI state.
                if (!IsHuman((int)PlayerType.Opponent))
                {
            	    SetGameState(GameState.P2AI);
	                StartCoroutine(PlayerAI((int)PlayerType.Opponent));
        	    }
        	    else
        	    {
                    CheckIdleFidgit();

                    if(PZGame.Instance.GetPuzzleState() != PZGame.PuzzleState.Play)
                    {
        	            SetGameState(GameState.P2PlayingMove);
        	        }
        	    }

                break;

            case GameState.P2TurnLose:

                // Waits for the pin counter tween, updates the large turn counter, then processes
                // the opponent's turn start again.
                if (Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                {
                    Singleton<BattleHudController>.Instance.UpdateTurnCounterBig();
                    SetGameState(GameState.P2TurnStart);
                }

                break;

            // Opponent move resolution. Damage is calculated with true, and an unmatched swap is
            // shown and undone before P2InvalidMove.
            case GameState.P2PlayingMove:

                //we're ready for the next move, break out
                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.Opponent], true);

                    if(wasInLadderState)
                    {
                        AnimationDone_P2PlayingMove();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P2PlayingMove();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);

                        //If there's a match use combo, otherwise, use "NO MATCHES"
                        int comboIndex = matchList.Count > 0 ? mTEMPComboCount : -1;
                        Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                         Players[(int)PlayerType.Opponent].Type,
                         new EventDelegate.Callback(AnimationDone_P2PlayingMove));
                    }
                }
                //we get the gem swap failure message
                else if(PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.InvalidMove_Swapped)
                {
                    if (noMatchPopup == null && noMatchPopupPrefab != null)
                    {
                        // The same popup instance is shared with the user's invalid-move path. It
                        // is created on the first need and reused after that.
                        noMatchPopup = UnityExtensions.InstantiateAsChild(PZGameBoard.Instance.transform, noMatchPopupPrefab);
                    }
                    //no match popup
                    if (noMatchPopup != null)
                    {
                        Vector3 fromPos = PZGame.Instance.SwappedGridCells[0].transform.position;
                        Vector3 toPos = PZGame.Instance.SwappedGridCells[1].transform.position;
                        // The popup is placed at the midpoint of the two swapped cells.
                        noMatchPopup.transform.position = fromPos + (toPos - fromPos) * 0.5f;
                        if (noMatchTween == null)
                            noMatchTween = noMatchPopup.GetComponentInChildren(typeof(UITweenController)) as UITweenController;
                        if (noMatchTween != null)
                            noMatchTween.Play();
                    }

                    //undo the swap
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P2InvalidMove);
                }

                break;

            case GameState.P2InvalidMove_Wait:

                // Undoes the swap and enters P2InvalidMove on the first call where the time since
                // gameStateStartTime is zero or more.
                if(Time.time - gameStateStartTime >= 0.0f)
                {
                    PZGame.Instance.UndoSwap();
                    SetGameState(GameState.P2InvalidMove);
                }

                break;

        case GameState.P2InvalidMove:

			// Once the undone swap leaves the puzzle in Play, control passes to P2TurnContinue.
			if (PZGame.Instance.GetPuzzleState () == PZGame.PuzzleState.Play) {
                SetGameState(GameState.P2TurnContinue);
			}

            break;

            // Opponent ability resolution. The combo banner is skipped when the user is pinned or
            // in submission.
            case GameState.P2Ability:

                //doing an ability move
                if (PZGame.Instance.IsReady())
                {
                    CalculateDamage(Players[(int)PlayerType.Opponent]);

                    if(wasInLadderState)
                    {
                        AnimationDone_P2Ability();
                    }
                    else if(wasPinned || wasInSubmission)
                    {
                        AnimationDone_P2Ability();
                    }
                    else
                    {
                        SetGameState(GameState.Idle);

                        if (Players[(int)PlayerType.User].pinned || Players[(int)PlayerType.User].inSubmission)
                        {
                            AnimationDone_P2Ability();
                        }
                        else
                        {
                            // Same choice of combo index as the user's ability. Example: 2
                            // matches, combo count 0 and TotalGemDamage 0 give -1.
                            int comboIndex = matchList.Count > 0 ? mTEMPComboCount > 0 ? mTEMPComboCount : (PZGame.Instance.TotalGemDamage <= 0 ? -1:1) : -1;
                            Singleton<BattleHudController>.Instance.TriggerCombo(comboIndex,
                                Players[(int)PlayerType.Opponent].Type,
                                new EventDelegate.Callback(AnimationDone_P2Ability), true);
                        }
                    }
                }

                break;
            #endregion

            #region victory states

                // The opponent has been beaten. The pause menu is destroyed, special HUDs are
                // closed and the post-match controller is prepared. Iron Man, Gauntlet and Cage
                // Match can instead start another bout and return early. All other outcomes show
                // the win popup and wait for the pin count.
                case GameState.P2Defeated:

                    Singleton<BattleHudController>.Instance.DestroyPauseMenu();
                    Singleton<BattleHudController>.Instance.CloseSpecialHUDs();

					if (Singleton<UIManager>.Instance.DevR16_Active) {
						// The post-match controller type depends on whether DevR16_Active is set.
						Singleton<PostMatchPanelLoader>.Instance.GetController < PostMatchController_r16 > ();
					} else {
						Singleton<PostMatchPanelLoader>.Instance.GetController < PostMatchController > ();
					}

                    // The pause lock is set before the special-match checks, so it stays set even
                    // when a new bout begins.
                    matchOverPauseLock = true;

                    SpecialMatchType spmtype = GetSpecialMatchType();

                    switch(spmtype)
                    {
                        // Iron Man adds a point to the user's score, index 0, and updates the HUD.
                        // In sudden death that point ends the match. Otherwise the opponent's pin
                        // or submission is broken, the user starts the next bout and both players
                        // return to full health. Once ironManMatchOver is true, later defeats skip
                        // scoring and fall through to the win path.
                        case SpecialMatchType.IronMan:
                            if(!ironManMatchOver)
                            {
                                ironManScores[0]++;
                                Singleton<BattleHudController>.Instance.UpdateIronManHUD();

                                if(ironManSuddenDeath)
                                    ironManMatchOver = true;

                                if(!ironManMatchOver)
                                {
                                    //p2 is dying here
                                    if(Players[(int)PlayerType.Opponent].pinned)
                                    {
                                        BreakPin(Players[(int)PlayerType.Opponent]);
                                        // Idle holds the machine while the pin-break animation
                                        // plays. Its callback moves on to SetP1TurnBanner.
                                        SetGameState(GameState.Idle);

                                        Singleton<BattleHudController>.Instance.BreakPinned(
                                            Players[(int)PlayerType.Opponent].Type,
                                            new EventDelegate.Callback(SetP1TurnBanner));
                                    }
                                    else if(Players[(int)PlayerType.Opponent].inSubmission)
                                    {
                                        Players[(int)PlayerType.Opponent].inSubmission = false;
                                        SetGameState(GameState.Idle);

                                        Singleton<BattleHudController>.Instance.BreakSubmission(
                                            Players[(int)PlayerType.Opponent].Type,
                                            new EventDelegate.Callback(SetP1TurnBanner));
                                    }
                                    else
                                        SetGameState(GameState.P1TurnBanner);

                                    // Both players are restored to MaxHP as soon as the next bout
                                    // is chosen, in the pin and submission branches before the
                                    // break tween ends. The health bars are refreshed to match.
                                    Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;
                                    Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;
                                    Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
                                    Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.Opponent, -1, -1, true, true);

                                    // Returning skips the win popup and the
                                    // P2Defeated_WaitFor3Count step, because the match continues.
                                    return;
                                }
                            }
                            break;
                        // Gauntlet marks the beaten opponent's portrait. If another opponent
                        // remains, the match goes on through GauntletNextOpponent without
                        // restoring health. Example: with 3 opponents, index 1 continues because 2
                        // < 3, and index 2 falls through to the win because 3 < 3 is false.
                        case SpecialMatchType.Gauntlet:
                            Singleton<BattleHudController>.Instance.ShowDefeatedGauntletPortrait(currentOpponentIndex);

                            if(currentOpponentIndex + 1 < OpponentPlayers.Length)
                            {
                                if(Players[(int)PlayerType.Opponent].pinned)
                                {
                                    BreakPin(Players[(int)PlayerType.Opponent]);
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakPinned_NewOpponent(
                                        Players[(int)PlayerType.Opponent].Type,
                                        new EventDelegate.Callback(SetGauntletNextOpponent));
                                }
                                else if(Players[(int)PlayerType.Opponent].inSubmission)
                                {
                                    Players[(int)PlayerType.Opponent].inSubmission = false;
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakSubmission_NewOpponent(
                                        Players[(int)PlayerType.Opponent].Type,
                                        new EventDelegate.Callback(SetGauntletNextOpponent));
                                }
                                else
                                    SetGameState(GameState.GauntletNextOpponent);

                                return;
                            }

                            break;
                        case SpecialMatchType.CageMatch:
                            // Cage Match counts bouts in cageMatchState and the user's wins in
                            // cageMatchWins[0]. A new bout starts while fewer than 3 have been
                            // played. Example: state 1 becomes 2, so play continues. State 2
                            // becomes 3, so the match ends.
                            cageMatchState++;
                            cageMatchWins[0]++;
                            Singleton<BattleHudController>.Instance.UpdateCageMatchHUD();

                            if(cageMatchState < 3)
                            {
                                //p2 is dying here
                                if(Players[(int)PlayerType.Opponent].pinned)
                                {
                                    BreakPin(Players[(int)PlayerType.Opponent]);
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakPinned(
                                        Players[(int)PlayerType.Opponent].Type,
                                        new EventDelegate.Callback(SetP1TurnBanner));
                                }
                                else if(Players[(int)PlayerType.Opponent].inSubmission)
                                {
                                    Players[(int)PlayerType.Opponent].inSubmission = false;
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakSubmission(
                                        Players[(int)PlayerType.Opponent].Type,
                                        new EventDelegate.Callback(SetP1TurnBanner));
                                }
                                else
                                    SetGameState(GameState.P1TurnBanner);

                                // Full health for both players for the next cage bout, with both
                                // bars redrawn.
                                Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;
                                Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;
                                Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
                                Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.Opponent, -1, -1, true, true);

                                return;
                            }

                            break;
                    }

					// Without special-match continuation, the temporary popup shows the localized
					// win text if the popup exists.
					if (TEMP_gameOverPopup != null) {
						TEMP_gameOverPopup.SetActive( true );

						if (TEMP_gameOverLabel != null) {
							TEMP_gameOverLabel.text = LORNETIALocalization.Get ("!!YOU_WIN");
						}
					}
                    SetGameState(GameState.P2Defeated_WaitFor3Count);

                    break;

                case GameState.P2Defeated_WaitFor3Count:
                    // Once the pin count finishes, either the health countdown starts or the win
                    // banner is shown. The countdown needs Feature_HealthCountdown_Version of 1 or
                    // more and a completed tutorial.
                    if(Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                    {
                        if (Feature_HealthCountdown_Version >= 1 && Singleton<TutorialController>.Instance.IsFTUEComplete()) {
                            // Start health countdown

                            int playerCount = Teams[(int)PlayerType.User].players.Length;
                            // The countdown restarts from zero progress, with one loot cap per
                            // member of the user's team.
                            healthCountdownProgress = 0.0f;
                            healthCountdownMaxLoot = new int[playerCount];

                            int gemsLeftToLoot = GetHealthCountdownMaxLootGemCount(); // in notches
                            // Loot is shared in rounded-up portions, and the last members take
                            // what is left. Example: 10 gems over 3 players gives 4 each, filled
                            // as 4, 4, 2. 7 gems over 4 players gives 2, 2, 2, 1.
                            int gemsPerPlayer = Mathf.CeilToInt((float)gemsLeftToLoot / (float)playerCount);

                            for (int i = 0; i < playerCount; i++) {
                                int lootGems = gemsLeftToLoot >= gemsPerPlayer ? gemsPerPlayer : gemsLeftToLoot;
                                gemsLeftToLoot -= lootGems;
                                healthCountdownMaxLoot[i] = lootGems;
                            }

                            Singleton<BattleHudController>.Instance.StartHealthCountdown();
                            SetGameState(GameState.HealthCountdown);
                        }
                        else {
                            // Without the countdown, Idle holds the machine while the win banner
                            // plays, and its callback calls SetP1Victory.
                            SetGameState(GameState.Idle);
                            Singleton<BattleHudController>.Instance.OnMatchOver(true);
                            Singleton<BattleHudController>.Instance.ShowYouWinBanner(new EventDelegate.Callback(SetP1Victory));
                        }
                    }

                    break;

                // The user has been beaten. The pause menu is closed only when a
                // BattlePauseController exists. The special-match handling mirrors P2Defeated with
                // user and opponent swapped. There is no Gauntlet case here, so a gauntlet loss
                // goes straight to the game-over path.
                case GameState.P1Defeated:

                    if (Singleton<BattlePauseController>.HasInstance) {
                        Singleton<BattlePauseController>.Instance.ClosePauseMenu();
                    }

                    matchOverPauseLock = true;

                    SpecialMatchType spmtype1 = GetSpecialMatchType();

                    switch(spmtype1)
                    {
                        case SpecialMatchType.IronMan:

                            if(!ironManMatchOver)
                            {
                                // Iron Man scores the opponent's point in index 1. Unless that
                                // ends the match, the user's pin or submission is broken and the
                                // opponent starts the next bout.
                                ironManScores[1]++;
                                Singleton<BattleHudController>.Instance.UpdateIronManHUD();

                                if(ironManSuddenDeath)
                                    ironManMatchOver = true;

                                if(!ironManMatchOver)
                                {
                                    //P1 is dying here
                                    if(Players[(int)PlayerType.User].pinned)
                                    {
                                        BreakPin(Players[(int)PlayerType.User]);
                                        SetGameState(GameState.Idle);

                                        Singleton<BattleHudController>.Instance.BreakPinned(
                                            Players[(int)PlayerType.User].Type,
                                            new EventDelegate.Callback(SetP2TurnBanner));
                                    }
                                    else if(Players[(int)PlayerType.User].inSubmission)
                                    {
                                        Players[(int)PlayerType.User].inSubmission = false;
                                        SetGameState(GameState.Idle);

                                        Singleton<BattleHudController>.Instance.BreakSubmission(
                                            Players[(int)PlayerType.User].Type,
                                            new EventDelegate.Callback(SetP2TurnBanner));
                                    }
                                    else
                                        SetGameState(GameState.P2TurnBanner);

                                    // Both players return to full health for the next Iron Man
                                    // bout.
                                    Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;
                                    Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;
                                    Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
                                    Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.Opponent, -1, -1, true, true);

                                    return;
                                }
                            }

                            break;
                        case SpecialMatchType.CageMatch:
                            // The bout counter advances for a loss as well, and the opponent's win
                            // is stored in cageMatchWins[1]. After the third bout the loss falls
                            // through to game over.
                            cageMatchState++;
                            cageMatchWins[1]++;
                            Singleton<BattleHudController>.Instance.UpdateCageMatchHUD();

                            if(cageMatchState < 3)
                            {
                                //P1 is dying here
                                if(Players[(int)PlayerType.User].pinned)
                                {
                                    BreakPin(Players[(int)PlayerType.User]);
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakPinned(
                                        Players[(int)PlayerType.User].Type,
                                        new EventDelegate.Callback(SetP2TurnBanner));
                                }
                                else if(Players[(int)PlayerType.User].inSubmission)
                                {
                                    Players[(int)PlayerType.User].inSubmission = false;
                                    SetGameState(GameState.Idle);

                                    Singleton<BattleHudController>.Instance.BreakSubmission(
                                        Players[(int)PlayerType.User].Type,
                                        new EventDelegate.Callback(SetP2TurnBanner));
                                }
                                else
                                    SetGameState(GameState.P2TurnBanner);

                                // Full health for both players when the cage match continues.
                                Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;
                                Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;
                                Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.User, -1, -1, true, true);
                                Singleton<BattleHudController>.Instance.UpdateHealthBar((int)PlayerType.Opponent, -1, -1, true, true);

                                return;
                            }

                            break;
                    }

					// The temporary popup shows the localized game-over text before the pin count
					// is awaited.
					if (TEMP_gameOverPopup != null) {
						TEMP_gameOverPopup.SetActive( true );
						if (TEMP_gameOverLabel != null) {
							TEMP_gameOverLabel.text = LORNETIALocalization.Get ("!!GAME_OVER");
						}
					}

                    SetGameState(GameState.P1Defeated_WaitFor3Count);

                    break;

                    case GameState.P1Defeated_WaitFor3Count:

                        // After the pin count, the machine idles. A resurrection offer replaces
                        // the loss banner only for a human user outside PVP, in a Single or
                        // TagTeam match, not in submission, and in neither fight card nor faction
                        // feud mode.
                        if(Singleton<BattleHudController>.Instance.IsPinCounterTweenDone())
                        {
							SetGameState(GameState.Idle);

							bool showQuit = true;

							if (IsHuman( (int)PlayerType.User ) && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) {
								var specialType = GetSpecialMatchType( );
								if (specialType == SpecialMatchType.Single || specialType == SpecialMatchType.TagTeam) {
                                    if (!Players[(int)PlayerType.User].inSubmission) {
                                        if (!fightCardMode && !factionFeudMode) {
                                            bool playResurrectionScreen = true;
                                            UIScreen tScreen = Singleton<UIManager>.Instance.TopScreen();
                                            // If the resurrection popup is already the top screen
                                            // it is not queued again. The loss banner is still
                                            // held back.
                                            if (tScreen != null && tScreen.m_PrefabShortName == "battle_resurrection_popup")
                                            {
                                                playResurrectionScreen = false;
                                            }
                                            if (playResurrectionScreen)
                                            {
                                                Singleton<UIManager>.Instance.QueuePush("battle_resurrection_popup");
                                            }
                                            showQuit = false;
                                        }
                                    }
 								}
							}

	                        if (showQuit) {
								// Before the loss banner, the renderers of every opponent wrestler
								// other than the current one are switched back on.
								for (int i = 0; i < OpponentPlayers.Length; ++i) {
									if (i != currentOpponentIndex) {
								        EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent][i], true);
									}
								}
								
								Singleton<BattleHudController>.Instance.OnMatchOver(false);
  							   // The loss banner's callback calls SetP2Victory.
  							   Singleton<BattleHudController>.Instance.ShowYouLoseBanner(new EventDelegate.Callback(SetP2Victory));
							}
                        }

                        break;

                // Polled each call. It waits for the countdown tween, then for any delay, then for
                // the fail-mark fly effects. Only after those does the shared progress move
                // forward and each team bar update. The phase ends when any bar reports its result
                // is done, or at once when there are no loot entries.
                case GameState.HealthCountdown:

                    BattleHudController hudController = Singleton<BattleHudController>.Instance;
                    if (hudController.healthCountdownTween.AnyTweenPlaying()) {
                        return;
                    }

                    if (healthCountdownDelay > 0.0f) {
                        healthCountdownDelay -= Time.deltaTime;
                        return;
                    }

                    if (healthCountdownFlyFXCount > 0) {
                        // Wait for the fail marks to flyout
                        return;
                    }

                    // The loot cap array from P2Defeated_WaitFor3Count sets the team count. A null
                    // array gives 0, and stopEarly then ends the phase on this call.
                    int countPerTeam = healthCountdownMaxLoot != null ? healthCountdownMaxLoot.Length : 0;
                    int gemsMaxPerBar = GetHealthCountdownMaxLootGemCount(); // in notches

                    bool stopEarly = countPerTeam <= 0;

                    float maxLootNotches = -1.0f;
                    int maxNotchIndex = -1;

                    int[] currentLootGems = new int[countPerTeam];
                    int[] currentNotchIndex = new int[countPerTeam];

                    // Progress rises by 7 / gemsMaxPerBar per second and is capped at 1. Example:
                    // 14 notches at 60 frames per second adds 1/120 per frame, so it reaches 1 in
                    // about 2 seconds. A notch count of 0 makes the float step infinite, and the
                    // cap sets progress to 1 at once.
                    healthCountdownProgress += Time.deltaTime * 7.0f * (1.0f / gemsMaxPerBar);
                    if (healthCountdownProgress > 1.0f) {
                        healthCountdownProgress = 1.0f;
                    }
                    BattleHudController hudC = Singleton<BattleHudController>.Instance;

                    for (int team = 0; team < countPerTeam; ++team) {
                        // A bar is updated only if its cap is positive. Example: MaxHP 500 with
                        // HealthCountdownPercentage 20 gives ceil(100) = 100.
                        int maxLootThisBar = Mathf.CeilToInt((int)Teams[(int)PlayerType.User].players[team].MaxHP * (MiscParams.HealthCountdownPercentage * 0.01f));
                        if (maxLootThisBar > 0) {
                            // The first argument is team * 2, so teams 0, 1 and 2 use 0, 2 and 4.
                            // maxNotchIndex is whatever an earlier team set during this same call,
                            // and -1 otherwise.
                            bool doneShowingResult = hudC.UpdateHealthCountdown2(team * 2, healthCountdownProgress, (int)Teams[(int)PlayerType.User].players[team].MaxHP, (int)Teams[(int)PlayerType.User].players[team].HP, healthCountdownMaxLoot[team], out currentLootGems[team], out currentNotchIndex[team], maxNotchIndex);
                            if (doneShowingResult && !stopEarly) {
                                stopEarly = true;
                            }

                            // The first team whose remaining-health fraction is passed by progress
                            // fixes the notch index for this call. Example: HP 300 of 500 is 0.6,
                            // so progress 0.61 triggers it. A negative maxLootNotches marks it as
                            // not yet set.
                            if (healthCountdownProgress > (float)((int)Teams[(int)PlayerType.User].players[team].HP / (float)(int)Teams[(int)PlayerType.User].players[team].MaxHP)) {
                                if (maxLootNotches < 0.0f) {
                                    maxLootNotches = (float) currentNotchIndex[team] / (float) GetHealthCountdownNotchesPerHealthBar();
                                    maxNotchIndex = currentNotchIndex[team];
                                }
                            }
                        }
                    }

                    // Every team shows its fail mark at the shared notch index, which is -1 if
                    // none was fixed. A one-second delay is then armed before the icon wait.
                    if (stopEarly) {
                        for (int team = 0; team < countPerTeam; ++team) {
                            hudC.ShowFailMark(team*2, maxNotchIndex);
                        }

                        healthCountdownDelay = 1.0f;
                        SetGameState(GameState.HealthCountdown_WaitForIcons);
                    }

                    break;

                case GameState.HealthCountdown_WaitForIcons:
                    // Waits until hero portraits are idle and launch effects are done. It then
                    // counts down the one-second delay before spawning the loot gems.
                    BattleHudController hudCo = Singleton<BattleHudController>.Instance;
                    if (!hudCo.AreHeroPortraitsBusy() && hudCo.IsLaunchFXDone()) {
                        if (healthCountdownDelay > 0.0f) {
                            healthCountdownDelay -= Time.deltaTime;
                            return;
                        }

                        Singleton<BattleHudController>.Instance.StartSpawnLootGems();
                        SetGameState(GameState.HealthCountdown_LootGems);
                    }

                    break;

                case GameState.HealthCountdown_LootGems:
                    // Gem spawning continues while UpdateSpawnLootGems returns true. When it
                    // returns false, the HUD is restored, the board clears existing matches and a
                    // one-second delay is armed.
                    if (!Singleton<BattleHudController>.Instance.UpdateSpawnLootGems()) {
                        Singleton<BattleHudController>.Instance.EndHealthCountdown(); // make sure everything is put back in its place

                        PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.DestroyExistingMatches);
                        healthCountdownDelay = 1.0f;
                        SetGameState(GameState.HealthCountdown_LootCascade);
                    }

                    break;

                case GameState.HealthCountdown_LootCascade:
                    // Waits for the board to settle. The loot tweens then play once, guarded by
                    // healthCountdownPulsedLoot. After the delay the same win banner path runs as
                    // in the no-countdown case.
                    if (PZGame.Instance.IsReady()) {
                        if (!healthCountdownPulsedLoot) {
                            BattleHudController hudCont = Singleton<BattleHudController>.Instance;
                            if (hudCont.hideFlashLootTween != null) {
                                hudCont.hideFlashLootTween.Play();
                            }
                            if (hudCont.pulseLootTween != null) {
                                hudCont.pulseLootTween.Play();
                            }
                            healthCountdownPulsedLoot = true;
                        }

                        if (healthCountdownDelay > 0.0f) {
                            healthCountdownDelay -= Time.deltaTime;
                            return;
                        }

                        SetGameState(GameState.Idle);
                        Singleton<BattleHudController>.Instance.OnMatchOver(true);
                        Singleton<BattleHudController>.Instance.ShowYouWinBanner(new EventDelegate.Callback(SetP1Victory));
                    }

                    break;

                // The end banner is requested on every call in this state, including the call that
                // moves to WaitForRetry. The move happens once the popup is missing or no longer
                // active.
                case GameState.P1Victory:

                    //abort if game over popup ended
                    if (TEMP_gameOverPopup == null || !TEMP_gameOverPopup.activeInHierarchy)
                    {
                        SetGameState( GameState.WaitForRetry );
                    }
                    Singleton<BattleHudController>.Instance.ShowEndMatchBanner(true);

                    break;

                // Same as P1Victory with the losing banner flag. It moves to WaitForRetry once the
                // popup is missing or inactive.
                case GameState.P2Victory:

                    //abort if game over popup ended
                    if (TEMP_gameOverPopup == null || !TEMP_gameOverPopup.activeInHierarchy)
                    {
                        SetGameState( GameState.WaitForRetry );
                    }
                    Singleton<BattleHudController>.Instance.ShowEndMatchBanner(false);

                    break;

                // Swaps in the next gauntlet opponent. The beaten wrestler's "Idle_Type" animator
                // value is read before the wrestler is destroyed, and is passed on to the loader.
                case GameState.GauntletNextOpponent:

                    float nextOpponentType = 0.0f;

                    WrestlerModel currentOpponent = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent][currentOpponentIndex];
                    if(currentOpponent != null)
                    {
                        nextOpponentType = currentOpponent.animator.GetFloat("Idle_Type");
                        // Unity's Destroy takes effect at the end of the frame, and the animator
                        // value has already been read.
                        Destroy(currentOpponent.gameObject);
                    }

                    currentOpponentIndex++;

                    // Get the data structure
                    QuestData cQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                    WrestlerItem nNextWrestler = null;

                    // The next opponent comes from StateData.OpponentWrestlers when that array
                    // covers the new index. Otherwise a WrestlerItem is built from the quest's
                    // SetLoadouts. If neither applies, Init receives null.
                    if(Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers != null && currentOpponentIndex < Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length)
                    {
                        nNextWrestler = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[currentOpponentIndex];
                    }
                    //Update the opponent stats time
                    if(nNextWrestler == null && currentOpponentIndex < cQuest.SetLoadouts.Count)
                    {
                        nNextWrestler = new WrestlerItem(cQuest.SetLoadouts[currentOpponentIndex]);
                    }
                    // The new opponent state is initialized before it replaces the opponent slot,
                    // so later reads of Players see the initialized player.
                    OpponentPlayers[currentOpponentIndex].Init(PlayerType.Opponent, nNextWrestler);
                    Players[(int)PlayerType.Opponent] = OpponentPlayers[currentOpponentIndex];

                    // Idle holds the machine while the wrestler model loads. The load uses entry
                    // currentOpponentIndex + 1 of AllPlayers and passes the same offset index.
                    // LoadNextOpponentCallback then resumes the flow.
                    SetGameState(GameState.Idle);

                    LoadWrestlerResult result = new LoadWrestlerResult();
                    StartCoroutine(LoadWrestlerCoroutine(
						AllPlayers[(currentOpponentIndex + 1)].Wrestler,
                        (int)PlayerType.Opponent,
                        currentOpponentIndex + 1,
                        result,
                        LoadNextOpponentCallback,
                        nextOpponentType, true));

                    break;

            #endregion
        }
    }
    #endregion
}
