/*
 * Runs the match side of tag, triple-threat, fatal-four-way, survival, iron-man and ladder bouts:
 * it rotates which teammate or opponent stands in the ring, heals or resets that wrestler, and
 * refreshes the boosts, HUD and camera around the swap. Clicks on a tag portrait record a tag type
 * in mTagType and change game state; the tag animation callbacks later read mTagType and call
 * SwitchPlayers, SwitchOpponents, ForceTagPlayers or ForceTagOpponents. Per-turn bookkeeping in
 * IncrementTurnCount and DecrementSwitchCounter drives the tag cooldown and the tag overcharge
 * that a fresh wrestler carries in. Idle camera fidgets and the extra-turn broadcast are gated on
 * pin and submission checks.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class WPGame : Singleton<WPGame>
{
    /// <summary>
    /// Zeroes the fidget timer and the camera's Idle_Fidget_Cam blend so the next CheckIdleFidgit
    /// starts from the non-fidget state.
    /// </summary>
    private void ResetIdleFidgit()
    {
        cur_idle_fidget_timer = 0f;
        CamAttributes _camAttributes = WrestlerFightCamera.Instance.GetCamAttributes();
        _camAttributes.CamAlignNodeAnim.SetFloat("Idle_Fidget_Cam", 0f);
        fidget_state = false;
    }

    /// <summary>
    /// Meant to be called every frame; it adds up time and toggles the idle camera fidget on or off
    /// each time more than five seconds pass.
    /// </summary>
    private void CheckIdleFidgit()
    {
        CamAttributes _camAttributes = WrestlerFightCamera.Instance.GetCamAttributes();
        AnimatorStateInfo _currentAnimState = _camAttributes.CamAlignNodeAnim.GetCurrentAnimatorStateInfo(0);
        // No fidget while the camera align animator is enabled and sits in idle position 1, and
        // the timer is not advanced then either.
        if (_camAttributes.CamAlignNodeAnim.enabled && _camAttributes.CamAlignNodeAnim.GetInteger("Idle_Type_Cam_Position") == 1)
            return;

        // A fresh pin or submission also freezes the timer, so the fidget never starts over those
        // moments.
        if (GetPlayerPinned() >= 0)
            return;
        if (GetPlayerInSubmission() >= 0)
            return;

        if (cur_idle_fidget_timer > 5f)
        {
            cur_idle_fidget_timer = 0f;
            if (!fidget_state)
            {
                // The int overload of Random.Range excludes its upper bound, so this picks fidget
                // variant 1 or 2.
                _camAttributes.CamAlignNodeAnim.SetFloat("Idle_Fidget_Cam", UnityEngine.Random.Range(1, 3));
                fidget_state = true;
            }
            else
            {
                // The second interval ends the fidget, so the camera alternates between about five
                // seconds of fidget and five seconds of rest.
                _camAttributes.CamAlignNodeAnim.SetTrigger("Idle_Fidget_Exit");
                fidget_state = false;
            }
        }
        else
        {
            cur_idle_fidget_timer += Time.deltaTime;
        }
    }

    private void CleanupBroadcastExtraTurn()
    {
        // The broadcast is only turned off once no extra turns remain and no animation event is
        // interrupting, so a pending extra turn keeps it on.
        if (extraTurnCount <= 0 && !WrestlerFightController.Instance.GetAnimEventInterrupt())
        {
            SetBroadcastExtraTurn(false);
        }
    }

    private void CheckBroadcastAbilityEndTurn()
    {
        // Looks at the ability in the HUD's selected slot; if its form does not end the turn, the
        // controller and camera are told that an extra turn follows.
        AbilityState _abilityState = GetAbilityState(BattleHudController.Instance.SelectedSlot);
        if (_abilityState != null
            && _abilityState.Item != null
            && _abilityState.Item.Form != null
            && !_abilityState.Item.Form.EndTurn)
        {
            SetBroadcastExtraTurn(true);
        }
    }

    private void SetBroadcastExtraTurn(bool flag)
    {
        // Both the fight controller and the camera get the same flag, which keeps the wrestlers
        // and the camera in step.
        WrestlerFightController.Instance.BroadcastExtraTurn(flag);
        WrestlerFightCamera.Instance.SetExtraTurn(flag);
    }

    /// <summary>
    /// Finds CurrentPlayer by reference in Players and returns -1 when it is not in the array.
    /// </summary>
    public int GetCurrentPlayerIndex()
    {
        for (int i = 0; i < Players.Length; i++)
        {
            if (CurrentPlayer == Players[i])
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Returns the first pinned slot, but only while wasPinned is false; once that flag is set
    /// every call returns -1, so callers react just to a pin that has not been handled yet.
    /// </summary>
    public int GetPlayerPinned()
    {
        for (int i = 0; i < Players.Length; i++)
        {
            bool _playerPinned = Players[i].pinned;
            if (_playerPinned && !wasPinned)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Same rule as GetPlayerPinned, using inSubmission and wasInSubmission.
    /// </summary>
    public int GetPlayerInSubmission()
    {
        for (int i = 0; i < Players.Length; i++)
        {
            bool _playerInSubmission = Players[i].inSubmission;
            if (_playerInSubmission && !wasInSubmission)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Fires the charge animation only when no new pin or submission is pending and the camera is
    /// not in idle position 1.
    /// </summary>
    public void SetChargeTrigger()
    {
        if (GetPlayerPinned() >= 0)
            return;
        if (GetPlayerInSubmission() >= 0)
            return;

        CamAttributes _camAttributes = WrestlerFightCamera.Instance.GetCamAttributes();
        if (_camAttributes.CamAlignNodeAnim.GetInteger("Idle_Type_Cam_Position") == 1)
            return;

        WrestlerFightController.Instance.SetChargeTrigger();
    }

    #region tag_team_support_methods

    /// <summary>
    /// Brings the next user teammate into Players[User]; index 0 takes the next teammate and index
    /// 1 skips one. The team index moves index+1 times and wraps. For example, with three
    /// teammates, current 2 and index 1, it goes 2 to 0 to 1.
    /// </summary>
    public void SwitchPlayers(int index)
    {
        // ++ currentPlayerIndex
        for (int i = 0; i <= index; i++)
        {
            currentPlayerIndex++;

            if (currentPlayerIndex >= UserPlayers.Length)
                currentPlayerIndex = 0;
        }

        // Is 6-man?
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;

        // Swap player
        Players[(int)PlayerType.User] = UserPlayers[currentPlayerIndex];

        // Game Type Settings 
        SpecialMatchType _match_type = _quest_data.MatchType;

        switch (_match_type)
        {

            case SpecialMatchType.TripleThreat:
            case SpecialMatchType.FatalFourWay:
                // Triple threat and fatal four way heal the incoming wrestler by
                // TripleThreatHealing percent of MaxHP, cut to an int and capped at MaxHP. For
                // example, MaxHP 1000 with healing 20 adds 200.
                Players[(int)PlayerType.User].HP += (int)(Players[(int)PlayerType.User].MaxHP * TripleThreatHealing * 0.01f);

                if (Players[(int)PlayerType.User].HP > Players[(int)PlayerType.User].MaxHP)
                    Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;

                BattleHudController.Instance.UpdateHealthBar(0, -1, -1, true, true);

                break;
        }

        // Reset model
        SetupWrestlerModel((int)PlayerType.User, currentPlayerIndex);

        switch (_match_type)
        {
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                // In tag matches the new wrestler restarts the tag cooldown. Overcharge stored up
                // while the cooldown sat at zero becomes active for three turns and the store is
                // emptied. For example, three stored turns become active 3 with TurnsLeft 3.
                playerSwitchCounter = GetTagCooldown(Players[0]);
                playerTagOverchargeActive = playerTagOverchargeInactive;
                playerTagOverchargeTurnsLeft = (playerTagOverchargeActive <= 0) ? 0 : 3;
                playerTagOverchargeInactive = 0;
                break;
        }

        // Update UI
        UpdateFightBoost(false, fightCardMode || factionFeudMode);
        BattleHudController.Instance.SetupPortraits();
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.User);
        BattleHudController.Instance.UpdateHealthBar(0, -1, -1, true, true);

        // Update camera
        WrestlerFightController.Instance.UpdateWrestlerSwitch();
        // Every wrestler settles with Tag_Settle and the camera goes back to idle and retargets P1
        // before the user's turn begins.
        WrestlerFightController.Instance.ForceTriggerAllWrestlers("Tag_Settle");
        WrestlerFightCamera.Instance.ForceCameraTrigger("Idle_Cam");
        WrestlerFightCamera.Instance.UpdateWrestlerSizeParameters();
        WrestlerFightCamera.Instance.UpdateP1Target();
        OnStartTurn(Players[(int)PlayerType.User]);
    }

    /// <summary>
    /// Like SwitchPlayers, but the opponent forces the user's side to change. It does not touch the
    /// tag cooldown or overcharge, it plays Idle rather than Tag_Settle, and it starts the
    /// opponent's turn.
    /// </summary>
    public void ForceTagPlayers(int index)
    {
        // ++ currentPlayerIndex
        for (int i = 0; i <= index; i++)
        {
            currentPlayerIndex++;

            if (currentPlayerIndex >= UserPlayers.Length)
                currentPlayerIndex = 0;
        }

        // Swap player
        Players[(int)PlayerType.User] = UserPlayers[currentPlayerIndex];

        // Game Type Settings 
        SpecialMatchType _match_type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.MatchType;
        switch (_match_type)
        {
            case SpecialMatchType.TripleThreat:
            case SpecialMatchType.FatalFourWay:
                Players[(int)PlayerType.User].HP += (int)(Players[(int)PlayerType.User].MaxHP * TripleThreatHealing * 0.01f);

                if (Players[(int)PlayerType.User].HP > Players[(int)PlayerType.User].MaxHP)
                    Players[(int)PlayerType.User].HP = Players[(int)PlayerType.User].MaxHP;

                BattleHudController.Instance.UpdateHealthBar(0, -1, -1, true, true);

                break;
        }

        // Reset model
        SetupWrestlerModel((int)PlayerType.User, currentPlayerIndex);

        // Update UI
        UpdateFightBoost(false, (fightCardMode || factionFeudMode));
        BattleHudController.Instance.SetupPortraits();
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.User);
        BattleHudController.Instance.UpdateHealthBar(0, -1, -1, true, true);

        // Update camera
        WrestlerFightController.Instance.UpdateWrestlerSwitch();
        WrestlerFightController.Instance.ForceTriggerAllWrestlers("Idle");
        WrestlerFightCamera.Instance.ForceCameraTrigger("Idle_Cam");
        WrestlerFightCamera.Instance.UpdateWrestlerSizeParameters();
        WrestlerFightCamera.Instance.UpdateP1Target();
        OnStartTurn(Players[(int)PlayerType.Opponent]);
    }

    /// <summary>
    /// When AI-vs-AI settings and the dev trainer are both active, preview boosts are computed from
    /// every wrestler on both teams before the live fight boosts are applied.
    /// </summary>
    private void UpdateFightBoost(bool _init, bool _fc)
    {
        if (useAIvsAISettings && UIManager.Instance.DevTrainer_Active)
            BoostController.Instance.UpdatePreviewBoosts(UserPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(), OpponentPlayers.ToList().ConvertAll(p => p.Wrestler).ToArray(), (fightCardMode || factionFeudMode));

        BoostController.Instance.UpdateFightBoosts(_init, _fc);
        // Drop rates follow the boosts, so they are refreshed every time the boosts change.
        UpdateDropRate(false);
    }

    /// <summary>
    /// Rebuilds every gem weight bonus from the current boosts and returns true when the summed
    /// change over all gems is positive.
    /// </summary>
    public bool UpdateDropRate(bool _initial)
    {
        // IMPORTANT: must clear before updating in case gem is removed
        foreach (GemType _gemType in Enum.GetValues(typeof(GemType)))
            GemDataManager.Instance.ClearWeightBonus(_gemType);

        // Rainbow gems are skipped and get no bonus from boosts.
        int _total_chance = 0;

        // Get weight difference from base
        foreach (GemType _gemType in Enum.GetValues(typeof(GemType)))
        {
            if (_gemType == GemType.Rainbow)
                continue;

            GemData _gemData = GemDataManager.Instance.GetDataByGemType(_gemType);
            if (_gemData != null)
            {
                int _base_weight = _gemData.NormalWeight;
                int _diff = 0;

                if (!_initial)
                {
                    // The user and opponent boost effects are each taken as a difference from the
                    // base weight and then added together. For example, base 100 with the user
                    // giving 120 and the opponent giving 100 makes a diff of 20.
                    _diff += (BoostController.Instance.ApplyDropRate(PlayerType.User, _base_weight, _gemType) - _base_weight);
                    _diff += (BoostController.Instance.ApplyDropRate(PlayerType.Opponent, _base_weight, _gemType) - _base_weight);
                }
                else
                {
                    // The initial pass uses the initial drop-rate boosts instead of the running
                    // ones.
                    _diff += (BoostController.Instance.ApplyInitialDropRate(PlayerType.User, _base_weight, _gemType) - _base_weight);
                    _diff += (BoostController.Instance.ApplyInitialDropRate(PlayerType.Opponent, _base_weight, _gemType) - _base_weight);
                }

                // A gem only gets a bonus if its diff is nonzero, but negative diffs still count
                // toward the return value.
                if (_diff != 0)
                    GemDataManager.Instance.AddWeightBonusPercentage(_gemType, _diff);

                _total_chance += _diff;
            }
        }

        return _total_chance > 0;
    }

    /// <summary>
    /// The opponent-side version of SwitchPlayers, which rotates OpponentPlayers in the same way
    /// and sets up the incoming opponent.
    /// </summary>
    public void SwitchOpponents(int index)
    {
        // ++ currentOpponentIndex
        for (int i = 0; i <= index; i++)
        {
            currentOpponentIndex++;

            if (currentOpponentIndex >= OpponentPlayers.Length)
                currentOpponentIndex = 0;
        }

        // Is 6-man?
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;

        // Swap player
        Players[(int)PlayerType.Opponent] = OpponentPlayers[currentOpponentIndex];

        // Game Type Settings 
        SpecialMatchType _match_type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.MatchType;
        switch (_match_type)
        {

            case SpecialMatchType.TripleThreat:
            case SpecialMatchType.FatalFourWay:
                // An incoming opponent heals a flat 10 percent of MaxHP, cut to an int and capped.
                // For example, MaxHP 950 gains 95.
                Players[(int)PlayerType.Opponent].HP += (int)(Players[(int)PlayerType.Opponent].MaxHP * 0.1f);

                if (Players[(int)PlayerType.Opponent].HP > Players[(int)PlayerType.Opponent].MaxHP)
                    Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;

                BattleHudController.Instance.UpdateHealthBar(1, -1, -1, true, true);

                break;
        }

        // Reset model
        SetupWrestlerModel((int)PlayerType.Opponent, currentOpponentIndex);

        // The opponent's switch cooldown is set by match type: 5 turns in triple threat, 3 in
        // fatal four way, and the wrestler's tag cooldown in tag matches, where stored overcharge
        // also becomes active for three turns.
        switch (_match_type)
        {
            case SpecialMatchType.TripleThreat:
                opponentSwitchCounter = 5;
                break;
            case SpecialMatchType.FatalFourWay:
                opponentSwitchCounter = 3;
                break;
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                opponentSwitchCounter = GetTagCooldown(Players[1]);
                opponentTagOverchargeActive = opponentTagOverchargeInactive;
                opponentTagOverchargeTurnsLeft = (opponentTagOverchargeActive <= 0) ? 0 : 3;
                opponentTagOverchargeInactive = 0;
                break;
        }

        // Update UI
        UpdateFightBoost(false, (fightCardMode || factionFeudMode));
        BattleHudController.Instance.SetupPortraits();
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.Opponent);
        BattleHudController.Instance.UpdateHealthBar(1, -1, -1, true, true);

        // Update camera
        WrestlerFightController.Instance.UpdateWrestlerSwitch();
        WrestlerFightController.Instance.ForceTriggerAllWrestlers("Tag_Settle");
        WrestlerFightCamera.Instance.ForceCameraTrigger("Idle_Cam");
        WrestlerFightCamera.Instance.UpdateWrestlerSizeParameters();
        OnStartTurn(Players[(int)PlayerType.Opponent]);
    }

    /// <summary>
    /// The user forces the opponent side to change. The cooldown and overcharge stay as they are,
    /// the wrestlers play Idle, and the user's turn starts.
    /// </summary>
    public void ForceTagOpponents(int index)
    {
        // ++ currentOpponentIndex
        for (int i = 0; i <= index; i++)
        {
            currentOpponentIndex++;

            if (currentOpponentIndex >= OpponentPlayers.Length)
                currentOpponentIndex = 0;
        }

        // Swap player
        Players[(int)PlayerType.Opponent] = OpponentPlayers[currentOpponentIndex];

        // Game Type Settings 
        SpecialMatchType _match_type = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.MatchType;
        switch (_match_type)
        {
            case SpecialMatchType.TripleThreat:
            case SpecialMatchType.FatalFourWay:
                Players[(int)PlayerType.Opponent].HP += (int)(Players[(int)PlayerType.Opponent].MaxHP * 0.1f);

                if (Players[(int)PlayerType.Opponent].HP > Players[(int)PlayerType.Opponent].MaxHP)
                    Players[(int)PlayerType.Opponent].HP = Players[(int)PlayerType.Opponent].MaxHP;

                BattleHudController.Instance.UpdateHealthBar(1, -1, -1, true, true);

                break;
        }

        // Reset model
        SetupWrestlerModel((int)PlayerType.Opponent, currentOpponentIndex);

        // Update UI
        UpdateFightBoost(false, (fightCardMode || factionFeudMode));
        BattleHudController.Instance.SetupPortraits();
        BattleHudController.Instance.PopulateMoveTiles(PlayerType.Opponent);
        BattleHudController.Instance.UpdateHealthBar(1, -1, -1, true, true);

        // Update camera
        WrestlerFightController.Instance.UpdateWrestlerSwitch();
        WrestlerFightController.Instance.ForceTriggerAllWrestlers("Idle");
        WrestlerFightCamera.Instance.ForceCameraTrigger("Idle_Cam");
        WrestlerFightCamera.Instance.UpdateWrestlerSizeParameters();
        OnStartTurn(Players[(int)PlayerType.User]);
    }
    #endregion

    #region wrestler_turn_support_methods

    /// <summary>
    /// Runs the end-of-turn counters for the wrestler in the given Players slot: the turn count,
    /// survival and iron-man clocks, tag overcharge duration, AI logging and gem spawn intervals.
    /// </summary>
    private void IncrementTurnCount(int playerIndex)
    {
        // The turn count only goes up when the index is within Players.
        if (playerIndex >= 0 && playerIndex < Players.Length)
        {
            Players[playerIndex].TurnCount++;

            // AI vs AI battle logging
            if (enableAIvsAILogging)
            {
                AIvsAIWrestlerStats _statsObject = GetAIvsAIWrestlerStats(Players[playerIndex]);

                if (_statsObject != null)
                    _statsObject.turnCount = Players[playerIndex].TurnCount;
            }
        }

        // Is play in special mode? Survival?
        if (isSurvivalMatch)
        {
            // Survival turns do not count down while the user is pinned or in a submission, and
            // they never go below zero.
            if (Players[0].pinned || Players[0].inSubmission)
                return;

            survivalTurnsLeft--;
            if (survivalTurnsLeft <= 0)
                survivalTurnsLeft = 0;

            BattleHudController.Instance.UpdateSurvivalHUD();
        }

        // Is play in special mode? 6-man?
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        SpecialMatchType _match_type = _quest_data.MatchType;

        switch (_match_type)
        {
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                switch (playerIndex)
                {
                    case 0: // PlayerType.User
                        // The slot's active tag overcharge loses one of its turns, stopping at
                        // zero.
                        if (playerTagOverchargeTurnsLeft > 0)
                            playerTagOverchargeTurnsLeft--;
                        break;
                    case 1: // PlayerType.Opponent
                        if (opponentTagOverchargeTurnsLeft > 0)
                            opponentTagOverchargeTurnsLeft--;
                        break;
                }
                break;
            case SpecialMatchType.IronMan:
                // The value from before the decrement is kept, so sudden death starts one turn
                // after the counter reaches zero. From 1 it drops to 0 with no sudden death; on
                // the next turn the old value is 0, so ironManSuddenDeath is set.
                int _turnLeft = ironManTurnsLeft;
                ironManTurnsLeft--;

                if (ironManTurnsLeft <= 0)
                {
                    ironManTurnsLeft = 0;
                    if (_turnLeft <= 0)
                        ironManSuddenDeath = true;
                }

                BattleHudController.Instance.UpdateIronManHUD();

                break;
        }

        if (enableAIvsAILogging)
        {
            foreach (AbilityState _ability in Players[playerIndex].AbilitySet)
            {
                AIvsAIAbilityStats _statsObject = GetAIvsAIAbilityStats(_ability);

                // Counts down while the ability is not charged; once charged, the count flips
                // positive and is no longer touched. From 0 it goes to -1 and -2, and if charged
                // on the third turn it goes -3 and then 3.
                if (_statsObject != null && _statsObject.fullChargeTurnCount <= 0)
                {
                    _statsObject.fullChargeTurnCount--; // Sum negative total to help calculate avg full charge turns later on

                    // Just became fully charged, mark it
                    if (_ability.CanBeUsed())
                        _statsObject.fullChargeTurnCount = Mathf.Abs(_statsObject.fullChargeTurnCount);
                }
            }
        }

        // The gem mod spawn interval only runs once the board has finished its first fill.
        if (hasGenModSpawnMode && PZGameBoard.Instance.doneFillBoard)
            PZGameBoard.Instance.ApplyGemModSpawnInterval();
    }

    /// <summary>
    /// Lowers a team's tag cooldown once per call. Each call made after it reaches zero keeps it at
    /// 0 and adds one turn of stored tag overcharge, so waiting longer before tagging builds a
    /// larger bonus.
    /// </summary>
    private void DecrementSwitchCounter(int teamIndex)
    {
        switch (teamIndex)
        {
            case 0: // PlayerType.User
                playerSwitchCounter--;
                if (playerSwitchCounter < 0)
                {
                    playerSwitchCounter = 0;
                    playerTagOverchargeInactive++;
                }
                BattleHudController.Instance.UpdatePlayerSwitchCounter();
                break;
            case 1: // PlayerType.Opponent
                opponentSwitchCounter--;
                if (opponentSwitchCounter < 0)
                {
                    opponentSwitchCounter = 0;
                    opponentTagOverchargeInactive++;
                }
                BattleHudController.Instance.UpdateOpponentSwitchCounter();
                break;
        }
    }
    #endregion

    #region match_type_support_methods

    /// <summary>
    /// The pin meter is on by default and off for triple threat, fatal four way and ladder matches.
    /// </summary>
    public bool IsUsingPinMeter()
    {
        bool _is_using = true;

        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        switch (_quest_data.MatchType)
        {
            case SpecialMatchType.TripleThreat:
                _is_using = false;
                break;
            case SpecialMatchType.FatalFourWay:
                _is_using = false;
                break;
            case SpecialMatchType.Ladder:
                _is_using = false;
                break;
        }

        return _is_using;
    }

    /// <summary>
    /// Multi-man matches always show health bars and ladder never does; every other match type
    /// follows IsUsingPinMeter, which is true for them.
    /// </summary>
    public bool IsUsingHealthBars()
    {
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        switch (_quest_data.MatchType)
        {
            case SpecialMatchType.TripleThreat:
            case SpecialMatchType.FatalFourWay:
                return true;
            case SpecialMatchType.Ladder:
                return false;
            default:
                return IsUsingPinMeter();
        }
    }

    public bool IsUsingLadderUI()
    {
        bool _is_using = false;

        // Checks for null so this works when no player state or quest is loaded; in that case the
        // nullable switch matches nothing and it returns false.
        QuestData _quest_data = (PlayerInfoScript.Instance != null && PlayerInfoScript.Instance.StateData != null) ? PlayerInfoScript.Instance.StateData.CurrentActiveQuest : null;
        switch (_quest_data?.MatchType)
        {
            case SpecialMatchType.Ladder:
                _is_using = true;
                break;
        }

        return _is_using;
    }
    #endregion

    #region unity_callbacks

    /// <summary>
    /// Handles a click on a user tag portrait. It only acts on the user's turn while the puzzle is
    /// in play and the tag cooldown has reached zero.
    /// </summary>
    public void PlayerTagClicked(int index)
    {
        // What game mode are we in?
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        switch (_quest_data.MatchType)
        {
            case SpecialMatchType.TagTeam:
                if (GetCurrentGameState() == GameState.P1Turn)
                {
                    if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                    {
                        // A regular tag match only accepts the first partner portrait.
                        if (playerSwitchCounter <= 0 && index == 0)
                        {
                            // A pinned or submitted wrestler cannot tag out, so the click calls
                            // for a partner save through P1PinSave.
                            if (!Players[0].pinned && !Players[0].inSubmission)
                                BattleHudController.Instance.StartPlayerSwitch(PlayerSwitchCallback);
                            else
                                SetGameState(GameState.P1PinSave);
                        }
                    }
                }
                break;
            case SpecialMatchType.SixMenTagMatch:
                if (GetCurrentGameState() == GameState.P1Turn)
                {
                    if (PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
                    {
                        if (playerSwitchCounter <= 0 && index >= 0 && index < 2)
                        {
                            if (!Players[0].pinned && !Players[0].inSubmission)
                            {
                                // In six-man matches, portrait 1 picks tag type 1, which skips a
                                // teammate, and portrait 0 picks type 0; SwitchPlayers later reads
                                // mTagType as its index.
                                if (index == 1)
                                    BattleHudController.Instance.StartPlayerSwitch(PlayerSwitchCallback1);
                                else
                                    BattleHudController.Instance.StartPlayerSwitch(PlayerSwitchCallback);
                            }
                            else
                                SetGameState(GameState.P1PinSave);
                        }
                    }
                }
                break;
        }
    }

    private void WrestlerEntranceLoadDoneCallback()
    {
        LoadingScreenController.HideWaitIndicator();
    }

    private void WrestlerEntranceDoneCallback()
    {
        SetGameState(GameState.Intro);
    }

    /// <summary>
    /// The opponent switch callbacks record the tag type and whether the opponent is handed to AI,
    /// then move to P2TagSwitch, where the tag animation callbacks pick up these fields.
    /// </summary>
    private void OpponentSwitchCallback()
    {
        mTagType = 0;
        mTagOppoentToAI = false;
        SetGameState(GameState.P2TagSwitch);
    }

    private void OpponentSwitchCallback1()
    {
        mTagType = 1;
        mTagOppoentToAI = false;
        SetGameState(GameState.P2TagSwitch);
    }

    private void OpponentSwitchCallback2()
    {
        mTagType = 0;
        mTagOppoentToAI = true;
        SetGameState(GameState.P2TagSwitch);
    }

    private void OpponentSwitchCallback3()
    {
        mTagType = 1;
        mTagOppoentToAI = true;
        SetGameState(GameState.P2TagSwitch);
    }

    /// <summary>
    /// The player switch callbacks record mTagType and the AI hand-off flag for P1TagSwitch.
    /// Callbacks 4 and 5 clear the flag, and the others set it.
    /// </summary>
    private void PlayerSwitchCallback()
    {
        mTagType = 0;
        mTagPlayerToAI = true;
        SetGameState(GameState.P1TagSwitch);
    }

    private void PlayerSwitchCallback1()
    {
        mTagType = 1;
        mTagPlayerToAI = true;
        SetGameState(GameState.P1TagSwitch);
    }

    private void PlayerSwitchCallback2()
    {
        mTagType = 0;
        mTagPlayerToAI = true;
        SetGameState(GameState.P1TagSwitch);
    }

    private void PlayerSwitchCallback3()
    {
        mTagType = 1;
        mTagPlayerToAI = true;
        SetGameState(GameState.P1TagSwitch);
    }

    private void PlayerSwitchCallback4()
    {
        mTagType = 0;
        mTagPlayerToAI = false;
        SetGameState(GameState.P1TagSwitch);
    }

    private void PlayerSwitchCallback5()
    {
        mTagType = 1;
        mTagPlayerToAI = false;
        SetGameState(GameState.P1TagSwitch);
    }

    /// <summary>
    /// The tag animation callbacks do the same three steps in order: swap the wrestler using the
    /// stored mTagType, finish the HUD switch, then move to the next state or hand control to AI.
    /// Swapping first means the state that follows already sees the new wrestler.
    /// </summary>
    private void PlayerSwitchTagAnimationToAICallback()
    {
        SwitchPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetP1AI();
    }

    private void PlayerSwitchTagAnimationToTurnCallback()
    {
        SwitchPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetGameState(GameState.P1Turn);
    }

    private void PlayerSwitchTagAnimationToTurnStartCallback()
    {
        SwitchPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetGameState(GameState.P1TurnStart);
    }

    /// <summary>
    /// Player force-tag callbacks change the opponent's wrestler, so the HUD finishes the opponent
    /// switch.
    /// </summary>
    private void PlayerForceTagAnimationToAICallback()
    {
        ForceTagOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetP1AI();
    }

    private void PlayerForceTagAnimationToTurnCallback()
    {
        ForceTagOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetGameState(GameState.P1Turn);
    }

    private void PlayerForceTagAnimationToTurnStartCallback()
    {
        ForceTagOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetGameState(GameState.P1TurnStart);
    }

    private void OpponentSwtichTagAnimationToTurnStartCallback()
    {
        SwitchOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetGameState(GameState.P2TurnStart);
    }

    private void OpponentSwtichTagAnimationToTurnCallback()
    {
        SwitchOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetGameState(GameState.P2Turn);
    }

    private void OpponentSwtichTagAnimationToAICallback()
    {
        SwitchOpponents(mTagType);
        BattleHudController.Instance.FinishOpponentSwitch();
        SetP2AI();
    }


    /// <summary>
    /// Opponent force-tag callbacks change the user's wrestler, and the game then continues on the
    /// opponent's side.
    /// </summary>
    private void OpponentForceTagAnimationToTurnStartCallback()
    {
        ForceTagPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetGameState(GameState.P2TurnStart);
    }

    private void OpponentForceTagAnimationToTurnCallback()
    {
        ForceTagPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetGameState(GameState.P2Turn);
    }

    private void OpponentForceTagAnimationToAICallback()
    {
        ForceTagPlayers(mTagType);
        BattleHudController.Instance.FinishPlayerSwitch();
        SetP2AI();
    }

    public void OpponentTagClicked(int index)
    {
        
    }

    /// <summary>
    /// Returns the active tag overcharge as a fraction: five percent per stored turn, capped at
    /// TagOverchargeMax percent. For example, active 3 gives min(15, max) times 0.01, which is 0.15
    /// when the cap is at least 15. The result is 0 outside tag matches or once the overcharge
    /// turns run out.
    /// </summary>
    public float GetTagOvercharge(int playerIndex)
    {
        QuestData _quest_data = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;

        switch (_quest_data.MatchType)
        {
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                switch (playerIndex)
                {
                    case 0: // PlayerType.User
                        if (playerTagOverchargeTurnsLeft > 0 && playerTagOverchargeActive > 0)
                            return (Mathf.Min(playerTagOverchargeActive * 5, TagOverchargeMax) * 0.01f);
                        break;
                    case 1: // PlayerType.Opponent
                        if (opponentTagOverchargeTurnsLeft > 0 && opponentTagOverchargeActive > 0)
                            return (Mathf.Min(opponentTagOverchargeActive * 5, TagOverchargeMax) * 0.01f);
                        break;
                }
                break;
        }

        return 0f;
    }

    private void PlayerPartnerSave()
    {
        // A partner save uses up the tag: it restarts the cooldown and throws away any stored
        // overcharge.
        playerSwitchCounter = GetTagCooldown(Players[0]);
        playerTagOverchargeInactive = 0;

        // Submission wins over pin. The puzzle goes to Ready and the game to Idle while the HUD
        // save animation plays, and mPartnerSaveCallback holds the step that follows: cooldown for
        // a submission, turn banner for a pin.
        if (Players[0].inSubmission)
        {
            Players[0].inSubmission = false;
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
            SetGameState(GameState.Idle);
            mPartnerSaveCallback = SetP1Cooldown;
            BattleHudController.Instance.PartnerSaveSubmission(true, FinishPartnerSave_Player);
        }
        else if (Players[0].pinned)
        {
            BreakPin(Players[0]);
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
            SetGameState(GameState.Idle);
            mPartnerSaveCallback = SetP1TurnBanner;
            BattleHudController.Instance.PartnerSavePin(true, FinishPartnerSave_Player);
        }

        BattleHudController.Instance.UpdatePinnedIcon();
        BattleHudController.Instance.EndHidePinnedIconTween();
        BattleHudController.Instance.UpdatePlayerSwitchCounter();
    }

    private void OpponentPartnerSave()
    {
        // Does the same as PlayerPartnerSave, but for the opponent in Players[1].
        opponentSwitchCounter = GetTagCooldown(Players[1]);
        opponentTagOverchargeInactive = 0;

        if (Players[1].inSubmission)
        {
            Players[1].inSubmission = false;
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
            SetGameState(GameState.Idle);
            mPartnerSaveCallback = SetP2Cooldown;
            BattleHudController.Instance.PartnerSaveSubmission(false, FinishPartnerSave_Opponent);
        }
        else if (Players[1].pinned)
        {
            BreakPin(Players[1]);
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
            SetGameState(GameState.Idle);
            mPartnerSaveCallback = SetP2TurnBanner;
            BattleHudController.Instance.PartnerSavePin(false, FinishPartnerSave_Opponent);
        }

        BattleHudController.Instance.UpdatePinnedIcon();
        BattleHudController.Instance.EndHidePinnedIconTween();
        BattleHudController.Instance.UpdateOpponentSwitchCounter();
    }

    /// <summary>
    /// Ends a pin event on the given player. In a ladder state it sets ladderWin and leaves the pin
    /// flags alone; otherwise it shows the referee kickout, clears the pinned gem count and flag,
    /// and centers the pin meter.
    /// </summary>
    public void BreakPin(PlayerState player)
    {
        inPinEvent = false;

        player.ClearIncreasedDamageWhilePinned();
        if (inLadderState)
        {
            ladderWin = true;
        }
        else
        {
            PlayerState _partner = (player != Players[(int)PlayerType.User]) ? Players[(int)PlayerType.User] : Players[(int)PlayerType.Opponent];

            BattleHudController.Instance.SetupRefereeKickoutImage(player);

            player.pinnedGemCount = 0;
            player.pinned = false;
            BattleHudController.Instance.UpdatePinnedIcon();
            PinMeter.Instance.Center();
        }
        // The board's forced pin break is reset in both cases, and a kickout by the user can start
        // the Fight4_PlayerKickout tutorial.
        PZGameBoard.Instance.ResetForceBreakPin();
        if (player.Type == PlayerType.User)
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Fight4_PlayerKickout");
    }
    #endregion

    /// <summary>
    /// Gets the wrestler count for the current special match type by passing it to the overload
    /// that takes a match type.
    /// </summary>
    public static int GetPlayerWrestlerCount()
    {
        return GetPlayerWrestlerCount(GetSpecialMatchType());
    }
}
