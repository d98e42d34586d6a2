/*
 * Match-level helpers for WPGame cover match-type lookups, player control types, turn-start
 * processing, wrestler model and animation switching, and AI-versus-AI statistics. Wrestler
 * counts, tag mode and the cage damage multiplier all follow the active quest's match type from
 * GetSpecialMatchType. OnBeginTurn clears per-turn accumulators before applying recurring effects,
 * bleed and ability charge. Tag, force-tag and pin-save sequences pick the next team member
 * cyclically and drive three animators by role ID. A pin save stores the partner index that
 * FinishPartnerSave reads later. InitAIvsAILogging builds stats lists aligned by position with
 * AllPlayers and each AbilitySet, which the lookups and CSV helpers rely on.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


public partial class WPGame : Singleton<WPGame>
{

    /// <summary>
    /// Adds to any pending extra turns rather than replacing them, so two calls with 1 raise
    /// extraTurnCount by 2. It also turns the extra-turn broadcast on each time.
    /// </summary>
    public void AddExtraTurn(int count)
    {
        extraTurnCount += count;
        SetBroadcastExtraTurn(true);
    }

    #region Misc Functions

    /// <summary>
    /// Only the tag types field more than one user wrestler: TagTeam gives 2 and SixMenTagMatch
    /// gives 3. Every other type, listed or not, gives 1.
    /// </summary>
    public static int GetPlayerWrestlerCount(SpecialMatchType matchType)
    {
        switch (matchType)
        {
            case SpecialMatchType.Single:
                return 1;

            case SpecialMatchType.TagTeam:
                return 2;

            case SpecialMatchType.TripleThreat:
                return 1;

            case SpecialMatchType.FatalFourWay:
                return 1;

            case SpecialMatchType.SixMenTagMatch:
                return 3;

            case SpecialMatchType.Ladder:
                return 1;

            case SpecialMatchType.IronMan:
                return 1;

            case SpecialMatchType.Gauntlet:
                return 1;

            case SpecialMatchType.IQuit:
                return 1;

            case SpecialMatchType.CageMatch:
                return 1;

            case SpecialMatchType.Hardcore:
                return 1;

            case SpecialMatchType.CPUAbilitiesOnly:
                return 1;

            default:
                return 1;
        }
    }

    /// <summary>
    /// Uses the active quest's match type, so with no quest it returns the default of 1.
    /// </summary>
    public static int GetOpponentWrestlerCount()
    {
        return GetOpponentWrestlerCount(GetSpecialMatchType());
    }

    /// <summary>
    /// Opponent counts differ from the user side in multi-way matches. TripleThreat gives 2 and
    /// FatalFourWay gives 3 against a single user wrestler, while TagTeam and SixMenTagMatch mirror
    /// the user counts of 2 and 3. Types not listed give 1.
    /// </summary>
    public static int GetOpponentWrestlerCount(SpecialMatchType matchType)
    {
        switch (matchType)
        {
            case SpecialMatchType.Single:
                return 1;

            case SpecialMatchType.TagTeam:
                return 2;

            case SpecialMatchType.TripleThreat:
                return 2;

            case SpecialMatchType.FatalFourWay:
                return 3;

            case SpecialMatchType.SixMenTagMatch:
                return 3;

            case SpecialMatchType.Ladder:
                return 1;

            case SpecialMatchType.IronMan:
                return 1;

            case SpecialMatchType.Gauntlet:
                {
                    QuestData info = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
                    // A gauntlet takes its opponent count from the active quest, and falls back to
                    // 1 when there is no quest.
                    return (info != null) ? info.GetOpponentWrestlerCount() : 1;
                }

            case SpecialMatchType.IQuit:
                return 1;

            case SpecialMatchType.CageMatch:
                return 1;

            case SpecialMatchType.Hardcore:
                return 1;

            case SpecialMatchType.CPUAbilitiesOnly:
                return 1;

            default:
                return 1;
        }
    }

    /// <summary>
    /// True for exactly the two match types whose GetPlayerWrestlerCount is above 1. The type is
    /// read from the active quest on each call.
    /// </summary>
    public static bool IsTagMode()
    {
        switch (GetSpecialMatchType())
        {
            case SpecialMatchType.TagTeam:
            case SpecialMatchType.SixMenTagMatch:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// The quest is read afresh from PlayerInfoScript on every call, so every lookup built on this
    /// follows quest changes at once.
    /// </summary>
    public static SpecialMatchType GetSpecialMatchType()
    {
        QuestData info = PlayerInfoScript.Instance.StateData.CurrentActiveQuest;
        // With no active quest the match type is None, which yields a count of 1 and no tag mode.
        return (info != null) ? info.MatchType : SpecialMatchType.None;
    }

    /// <summary>
    /// Toggles only Renderer.enabled and leaves the GameObject and animator as they are. Null
    /// entries are skipped, but the array itself must exist, because foreach over null throws.
    /// </summary>
    public void EnableWrestlerRenderers(WrestlerModel wrestler, bool enable)
    {
        Renderer[] renderers = wrestler.renderers;
        foreach (Renderer r in renderers) {
            if (r != null) {
                r.enabled = enable;
            }
        }
    }

    #endregion

    #region Debug Functions

    /// <summary>
    /// Builds a wrestler from the AIvsAISettings resource for the given side and team slot. It
    /// returns null when AI-vs-AI settings are off, when the asset or its match list is missing,
    /// when the current match index is out of range, or when the computed slot is past the match's
    /// wrestler list. The asset is loaded on every call.
    /// </summary>
    private WrestlerItem GetDebugWrestler(int playerType, int index)
    {
        if (useAIvsAISettings)
        {
            AIvsAISettings settings = (AIvsAISettings)Resources.Load("AIvsAISettings", typeof(AIvsAISettings));
            if (settings != null && settings.matches != null && settings.matches.Length > 0 &&
                currentAIvsAIMatchIndex >= 0 && currentAIvsAIMatchIndex < settings.matches.Length)
            {
                int playersPerTeam = 0;
                // With no Teams the offset stays 0, so opponent indexes read the same entries as
                // user indexes.
                if (Teams != null)
                {
                    playersPerTeam = Teams[0].players.Length;
                }
                // Opponent wrestlers are stored after all user wrestlers in the settings list. The
                // offset is the size of team 0. For example, with 3 players per team, opponent
                // index 1 maps to entry 4.
                int teamWrestlerIndex = index + (playerType == 1 ? playersPerTeam : 0);
                if (teamWrestlerIndex >= 0 && teamWrestlerIndex < settings.matches[currentAIvsAIMatchIndex].wrestlers.Length)
                {
                    AIvsAISettings.WrestlerSetting wrestler = settings.matches[currentAIvsAIMatchIndex].wrestlers[teamWrestlerIndex];
                    // A wrestler entry with no abilities or trainers inherits the last non-empty
                    // set seen. Entries therefore depend on the order in which they are requested.
                    var result = new WrestlerItem(wrestler, wrestler.abilities != null && wrestler.abilities.Length > 0 ? null : lastAbilities, wrestler.trainers != null && wrestler.trainers.Length > 0 ? null : lastTrainers);
                    if (wrestler.abilities != null && wrestler.abilities.Length > 0)
                    {
                        lastAbilities = wrestler.abilities;
                    }
                    if (wrestler.trainers != null && wrestler.trainers.Length > 0)
                    {
                        lastTrainers = wrestler.trainers;
                    }
                    if (result != null)
                    {
                        // The item starts at full health, because CurrentHP is set to HP before it
                        // is returned.
                        result.CurrentHP = result.HP;
                        return result;
                    }
                }
            }
        }
        return (null);
    }

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the maximum, so every index from 0 to
    /// GetDataCount()-1 is equally likely. The item is built with 0 as its second argument.
    /// </summary>
    private WrestlerItem GetRandomWrestler()
    {
        int index = UnityEngine.Random.Range(0, WrestlerDataManager.Instance.GetDataCount());
        WrestlerData data = WrestlerDataManager.Instance.GetData(index);

        WrestlerItem newItem = new WrestlerItem(data, 0);

        return newItem;
    }

    /// <summary>
    /// Takes a fresh HP baseline for one player, casting HP to int, and zeroes only that player's
    /// accumulated damage. ResetCalculations does the same for both players at once.
    /// </summary>
    public void SaveHP(int playerIndex)
    {
        origHPBeforeDamage[playerIndex] = (int)Players[playerIndex].HP;
        accumulatedDamage[playerIndex] = 0;
    }

    /// <summary>
    /// The override is stored before the meter is updated, so the meter always shows the result of
    /// GetNotchCount. Passing 0 clears the override, and the meter falls back to the configured
    /// notch type.
    /// </summary>
    public void SetNotchCount(int count)
    {
        notchCountOverride = count;
        PinMeter.Instance.SetNotchCount(GetNotchCount());
    }

    public int GetNotchCount()
    {
        // A non-zero override wins over the configured notch type. Zero means no override, so an
        // override of zero can never be set.
        return (notchCountOverride != 0) ? notchCountOverride : GetNotchCount(pinMeterNotchCount);
    }

    /// <summary>
    /// The enum value is used directly as an index into pinMeterNotchCountArray, so the enum order
    /// must match the array order.
    /// </summary>
    public int GetNotchCount(PinMeterNotchCountType pinMeterNotchCount)
    {
        int notchCountTypeIndex = (int)pinMeterNotchCount;
        // An enum value outside the table yields 0 notches instead of throwing.
        if (notchCountTypeIndex >= 0 && notchCountTypeIndex < WPGame.pinMeterNotchCountArray.Length)
        {
            return (WPGame.pinMeterNotchCountArray[notchCountTypeIndex]);
        }
        return (0);
    }

    #region PlayerControlType

    /// <summary>
    /// Writes are ignored when the array is missing or the index is out of range. A later read of
    /// that index then returns the default from GetPlayerControlType.
    /// </summary>
    public void SetPlayerControlType(int playerIndex, PlayerControlType t)
    {
        if (playerControlTypes != null && playerIndex >= 0 && playerIndex < playerControlTypes.Length)
        {
            playerControlTypes[playerIndex] = t;
        }
    }

    public PlayerControlType GetPlayerControlType(int playerIndex)
    {
        if (playerControlTypes != null && playerIndex >= 0 && playerIndex < playerControlTypes.Length)
        {
            return (playerControlTypes[playerIndex]);
        }
        else
        {
            // When no control type is stored, the user index defaults to Human and every other
            // index defaults to CPU.
            int intValue = ((playerIndex == (int)PlayerType.User)) ? (int)PlayerControlType.Human : (int)PlayerControlType.CPU;
            return ((PlayerControlType)intValue);
        }
    }

    /// <summary>
    /// IsHuman and IsCPU both go through GetPlayerControlType, so for an unset index they report
    /// its defaults: the user is Human and everyone else is CPU.
    /// </summary>
    public bool IsHuman(int playerIndex)
    {
        return (GetPlayerControlType(playerIndex) == (PlayerControlType.Human));
    }

    public bool IsCPU(int playerIndex)
    {
        return (GetPlayerControlType(playerIndex) == (PlayerControlType.CPU));
    }

    public void SetAIvsAI(bool b)
    {
        // Both sides become CPU for AI-vs-AI. Otherwise the user is Human, and the opponent is
        // always CPU.
        SetPlayerControlType((int)PlayerType.User, (b ? PlayerControlType.CPU : PlayerControlType.Human));
        SetPlayerControlType((int)PlayerType.Opponent, PlayerControlType.CPU);
    }

    #endregion

    #region AIvsAILogging

    /// <summary>
    /// Holds per-ability counters for AI-vs-AI logging. InitAIvsAILogging creates one for each
    /// filled ability slot, with every count at 0.
    /// </summary>
    public class AIvsAIAbilityStats
    {
        public string ID;
        public int useCount;
        public int fullChargeTurnCount;
        public int gemMatchCount;
    }

    /// <summary>
    /// Holds per-wrestler results for one AI-vs-AI match. InitAIvsAILogging builds it with counts
    /// at 0 and HP values taken from the player at match start.
    /// </summary>
    public class AIvsAIWrestlerStats
    {
        public string ID;
        public bool win;
        public int destroyedGemCount;
        public int totalDamageDealt;
        public int extraTurnsAwarded;
        public int extraTurnsTaken;
        public int pinnedCount;
        public int submissionCount;
        public int pinnedKickoutCount;
        public int submissionBreakCount;

        public int pinBlocks;
        public int maxHP; //max HP at beginning of match
        public int startingHP; //HP at beginning of match (different from max HP if using "AI vs AI Starting HP %" in GlobalSettings
        public int[] pinHP = new int[1 + MiscParams.PinBlocks]; //will have -1 for any retry it never gets to

        public int turnCount;
        public int cascadeCount;
        public int fourMatchCount;
        public int level;
        public List<string> badgeIDs = new List<string>();
        Dictionary<GemType, int> gemTypeBreakdown = new Dictionary<GemType, int>();
        public List<AIvsAIAbilityStats> abilityStats = new List<AIvsAIAbilityStats>();
        public Dictionary<GemType, int> destroyedGemCountPerGemType = new Dictionary<GemType, int>();
    }

    /// <summary>
    /// Top-level log for one AI-vs-AI match. InitAIvsAILogging replaces it wholesale, so nothing
    /// from a previous match is kept.
    /// </summary>
    [Serializable]
    public class AIvsAILogInfo
    {
        public AIvsAILogInfo() { }
        /// <summary>
        /// Entries line up with AllPlayers by index and are null for slots without a wrestler.
        /// </summary>
        public List<AIvsAIWrestlerStats> wrestlerStats = new List<AIvsAIWrestlerStats>();

        public string matchId;
        public SpecialMatchType matchType;
        public float time_gametime;
        public float time_realtime;
        /// <summary>
        /// The _gametime fields come from Time.time, which follows Time.timeScale. The _realtime
        /// fields come from Time.realtimeSinceStartup, which does not.
        /// </summary>
        public float gameStartTime_gametime;
        public float gameStartTime_realtime;
        public float gameEndTime_gametime;
        public float gameEndTime_realtime;
        public int currentMatchIndex;
        public int currentMatchCount;

        // indexed by turn/unix timestamp (csv)
        public Dictionary<string, AIvsAITurn> turns = new Dictionary<string, AIvsAITurn>();

        // only 16 checkpoints right now.
        public List<AIvsAIValueCheckpoint> progressCheckpoints = new List<AIvsAIValueCheckpoint>();
        public List<AIvsAIValueCheckpoint> healthCheckpoints = new List<AIvsAIValueCheckpoint>();
    }

    #endregion

    /// <summary>
    /// Puts the model at WrestlersByType[teamIndex][playerIndex] into the team's active slot in
    /// Wrestlers. The outgoing model has its animator disabled and its renderers hidden but stays
    /// active, and the incoming one takes its local position and rotation. With no outgoing model,
    /// the new one starts at the local origin with identity rotation and idle_type_override. The
    /// new model's ExtraTurn flag is always set to true.
    /// </summary>
    private void SetupWrestlerModel(int teamIndex, int playerIndex, float idle_type_override = 0.0f)
    {
        Vector3 entry_position_player = Vector3.zero;
        Quaternion entry_rotation_player = Quaternion.identity;
        float idle_type = idle_type_override;
        if (Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex] != null)
        {
            Animator oldWrestlerAnim = Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].animator;
            // The outgoing wrestler's idle type replaces the override, so the incoming wrestler
            // takes the same stance. The override applies only when no wrestler is currently in
            // that slot.
            idle_type = oldWrestlerAnim.GetFloat("Idle_Type");

            oldWrestlerAnim.enabled = false;
            EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex], false);
            entry_position_player = Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].transform.localPosition;
            entry_rotation_player = Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].transform.localRotation;
        }

        WrestlerModel newWrestler = Singleton<WrestlerFightController>.Instance.WrestlersByType[teamIndex][playerIndex];
        Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex] = newWrestler;
        // If the chosen model is null, the slot stays empty after the old model has been hidden.
        if (Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex] != null)
        {
            Animator newWrestlerAnim = newWrestler.animator;
            EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex], true);
            Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].gameObject.SetActive(true);
            Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].transform.localPosition = entry_position_player;
            Singleton<WrestlerFightController>.Instance.Wrestlers[teamIndex].transform.localRotation = entry_rotation_player;
            newWrestlerAnim.SetFloat("Idle_Type", idle_type);
            // The position parameter is the idle type truncated to an int. For example, 1.7
            // becomes 1.
            newWrestlerAnim.SetInteger("Idle_Type_Position", (int)idle_type);
            newWrestlerAnim.SetBool("ExtraTurn", true);
        }
    }

    /// <summary>
    /// For example, state 1 gives "Mid", and state 7 clamps to 3 and gives the empty string. The
    /// lookup array is rebuilt on every call.
    /// </summary>
    public static string GetCageMatchStateText(int cagematchstate)
    {
        string[] text = { "Early", "Mid", "Late", string.Empty };

        // Values above the last index clamp to the final entry, an empty string, so any state past
        // "Late" reads as empty text. Negative values return null rather than throwing.
        if (cagematchstate > text.Length - 1)
        {
            cagematchstate = text.Length - 1;
        }

        return ((cagematchstate >= 0) ? text[cagematchstate] : null);
    }


    public float GetCageMatchDamageMultiplier(PlayerType playerType)
    {
        float damageMultipler = 1.0f;

        // The index is range-checked against cageMatchWins, so a player type outside the array
        // gets the neutral multiplier of 1.0 instead of throwing.
        if (GetSpecialMatchType() == SpecialMatchType.CageMatch && playerType.IntValue >= 0 && playerType.IntValue < cageMatchWins.Length)
        {
            // The multiplier compounds once per cage match win rather than adding. For example,
            // with an increase of 1.5 and two wins the result is 1.5 * 1.5 = 2.25. With zero wins,
            // or outside a cage match, it stays at 1.0.
            for (int i = 0; i < cageMatchWins[playerType.IntValue]; ++i)
            {
                damageMultipler *= CageMatchDamageIncrease;
            }
        }

        return damageMultipler;
    }


    /// <summary>
    /// Runs the start-of-turn steps for playerIndex in a fixed order. They are the outcome trigger,
    /// PZGame's own turn start, the accumulator reset, the pin meter, recurring effects and damage
    /// boost, bleed, countdown gems, and then automatic ability charge or submission drain.
    /// opponentIndex is Opponent when playerIndex is User, and User for any other index.
    /// </summary>
    private void OnBeginTurn(int playerIndex)
    {
        int opponentIndex = playerIndex == (int)PlayerType.User ? (int)PlayerType.Opponent : (int)PlayerType.User;
        // The outcome trigger is cleared only when neither side is pinned or in a submission. This
        // keeps a pending pin or submission outcome alive across the turn change.
        if (!Players[playerIndex].pinned && !Players[playerIndex].inSubmission && !Players[opponentIndex].pinned && !Players[opponentIndex].inSubmission)
        {
            outcomeTrigger = OutcomeTrigger.none;
        }

        PZGame.Instance.OnBeginTurn();

        // Per-turn damage and healing accumulators are reset before recurring effects and bleed
        // run below. Damage from those effects therefore counts toward this turn, not the previous
        // one.
        ResetCalculations();

        // The pin meter's per-turn match count is reset and its freeze processed only in matches
        // that use the pin meter.
        if (IsUsingPinMeter())
        {
            PinMeter.Instance.ResetCurrentMatchCount();
            PinMeter.Instance.ProcessPinMeterFreeze();
        }

        Players[playerIndex].ProcessRecurringEffects(Players[opponentIndex]);
        Players[playerIndex].ProcessDamageBoost();

        // Bleed is applied through ApplyDamage only when the calculated amount is positive. It
        // comes after recurring effects and the damage boost have been processed.
        int bleedDamage = Players[playerIndex].CalculateBleedDamage();
        if (bleedDamage > 0)
        {
            ApplyDamage(Players[playerIndex], bleedDamage);
        }


        // Countdown gems owned by the player taking the turn tick down by one each turn start.
        PZGameBoard.Instance.AddToCountdownGems(GemModifierData.AffectedPlayer.Owner, -1, false);

        // Ability charge runs only when the feature version is 1 or higher. A player who is pinned
        // without a submission gets neither charge nor drain. So does a player in the ladder state
        // who is not in a submission.
        if (Feature_AutoAbilityChargeUp_Version >= 1)
        {
            PlayerState currentPlayer = Players[playerIndex];
            if (!currentPlayer.pinned && !currentPlayer.inSubmission && !inLadderState)
            {
                bool startingMP = false;
                // Initial survival MP is granted once per match, only to the user, and only on a
                // turn where auto charge-up applies. The appliedInitialMP flag stops it being
                // repeated on later turns.
                if (!appliedInitialMP && playerIndex == (int)PlayerType.User && isSurvivalMatch)
                {
                    appliedInitialMP = true;
                    startingMP = true;
                }
                // Each ability gains AutoAbilityChargeUpAmount, or only finishers do when
                // AutoAbilityChargeUpFinisherOnly is set. On the starting-MP turn each one also
                // gains the survival match's InitialMP in a second fill. The flag is set before
                // this loop, so the grant is used up even if the user has no abilities.
                for (int i = 0; i < currentPlayer.AbilitySet.Count; i++)
                {
                    AbilityState ability = currentPlayer.AbilitySet[i];
                    if (ability != null)
                    {
                        if ((!MiscParams.AutoAbilityChargeUpFinisherOnly) || ability.IsFinisher())
                        {
                            BattleHudController.Instance.FillAbilityMeter(ability, MiscParams.AutoAbilityChargeUpAmount);
                            if (startingMP)
                            {
                                BattleHudController.Instance.FillAbilityMeter(ability, CurrentMatchSurvivalMatchData.InitialMP);
                            }
                        }
                    }
                }
            }
            else if (currentPlayer.inSubmission && !takingExtraTurn)
            {
                // While in a submission, each ability with a filled cost above 0 loses 1 at the
                // start of every turn that is not an extra turn.
                for (int i = 0; i < currentPlayer.AbilitySet.Count; i++)
                {
                    AbilityState ability = currentPlayer.AbilitySet[i];
                    if (ability != null)
                    {
                        if ((int)ability.CostFilled > 0)
                        {
                            BattleHudController.Instance.FillAbilityMeter(ability, -1);
                        }
                    }
                }
            }
        }

        // This is cleared last because the submission drain above reads it for the turn now
        // beginning.
        takingExtraTurn = false;
    }

    /// <summary>
    /// Lets PZGame reset its own calculations first. It then clears all per-turn damage and healing
    /// state for both players and takes a new HP baseline for each. Every remainder, including the
    /// fractional parts, starts the turn at 0.
    /// </summary>
    private void ResetCalculations()
    {
        PZGame.Instance.ResetCalculations();

        accumulatedDamage[(int)PlayerType.User] = 0;
        accumulatedDamage[(int)PlayerType.Opponent] = 0;

        origHPBeforeDamage[(int)PlayerType.User] = (int)Players[(int)PlayerType.User].HP;
        origHPBeforeDamage[(int)PlayerType.Opponent] = (int)Players[(int)PlayerType.Opponent].HP;

        mTEMPComboCount = 0;

        CalculateDamage_player = null;
        CalculateDamage_endOfTurn = false;
        CalculateDamage_wasPinned = false;

        damageRemaining = (ObscuredDouble)0.0;
        damageRemainingFractionalPart = (ObscuredDouble)0.0;
        origCalculatedDamage = (ObscuredDouble)0.0;
        healingRemaining = (ObscuredDouble)0.0;
        healingRemainingFractionalPart = (ObscuredDouble)0.0;
        origCalculatedHealing = (ObscuredDouble)0.0;
        calculatedPinnedGemCount = 0;
    }


    /// <summary>
    /// Plays a voluntary tag for the user's team when isUser is true, and otherwise for the
    /// opponent's team, alongside the camera and environment Tag_Switch triggers. It only animates:
    /// currentPlayerIndex and the Wrestlers slot are not changed here.
    /// </summary>
    private void TriggerTagSwitchAnimationSequence(bool isUser)
    {
        if (isUser)
        {
            int userPlayerIndex = currentPlayerIndex;
            // For example, with two user wrestlers and currentPlayerIndex 1, the next index is 2,
            // which wraps to 0. With one wrestler it also wraps to 0, which is the same model.
            int nextPlayerIndex = currentPlayerIndex + 1;
            // Tag partners rotate cyclically. The last team member wraps back to index 0, which is
            // the value of PlayerType.User, not a player type.
            if (nextPlayerIndex >= UserPlayers.Length) nextPlayerIndex = (int)PlayerType.User;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.User];

            // The incoming model is activated and its animator enabled before any trigger is set
            // on it.
            wrestlers[nextPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[userPlayerIndex].animator;
            Animator animatorNext = wrestlers[nextPlayerIndex].animator;
            // The opposing animator is read from the active Wrestlers slot, not from
            // WrestlersByType.
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

            animatorNext.enabled = true;

            // Role IDs are 0 for the outgoing wrestler, 1 for the incoming one and 2 for the
            // opposing wrestler. The animator controllers branch on these values.
            animatorCurrent.SetInteger("Tag_Switch_Role_ID", 0);
            animatorCurrent.SetTrigger("Tag_Switch");
            animatorNext.SetInteger("Tag_Switch_Role_ID", 1);
            animatorNext.SetTrigger("Tag_Switch");
            // The incoming wrestler starts its tag animation from the outgoing wrestler's idle
            // position.
            animatorNext.SetInteger("Tag_Switch_Start_ID", animatorCurrent.GetInteger("Idle_Type_Position"));
            animatorOpponent.SetInteger("Tag_Switch_Role_ID", 2);
            animatorOpponent.SetTrigger("Tag_Switch");

            Singleton<WrestlerFightCamera>.Instance.TriggerTagSwitch();
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Tag_Switch");

            EnableWrestlerRenderers(wrestlers[nextPlayerIndex], true);

            // -1 is passed for the team that is not switching.
            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(nextPlayerIndex, -1);

        }
        else
        {

            // This is the same sequence for the opponent's team, using currentOpponentIndex and
            // OpponentPlayers for the wrap.
            int opponentPlayerIndex = currentOpponentIndex;
            int nextPlayerIndex = currentOpponentIndex + 1;
            if (nextPlayerIndex >= OpponentPlayers.Length) nextPlayerIndex = (int)PlayerType.User;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent];

            wrestlers[nextPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[opponentPlayerIndex].animator;
            Animator animatorNext = wrestlers[nextPlayerIndex].animator;
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;

            animatorNext.enabled = true;

            animatorCurrent.SetInteger("Tag_Switch_Role_ID", 0);
            animatorCurrent.SetTrigger("Tag_Switch");
            animatorNext.SetInteger("Tag_Switch_Role_ID", 1);
            animatorNext.SetTrigger("Tag_Switch");
            animatorNext.SetInteger("Tag_Switch_Start_ID", animatorCurrent.GetInteger("Idle_Type_Position"));
            animatorOpponent.SetInteger("Tag_Switch_Role_ID", 2);
            animatorOpponent.SetTrigger("Tag_Switch");

            Singleton<WrestlerFightCamera>.Instance.TriggerTagSwitch();
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Tag_Switch");

            EnableWrestlerRenderers(wrestlers[nextPlayerIndex], true);

            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(-1, nextPlayerIndex);

        }

    }


    /// <summary>
    /// Freezes the user's and opponent's active animators and the camera align node at speed 0. It
    /// then enters the force-tag state for whichever side currentPlayer is, and
    /// TriggerForceTagAnimationSequence later sets those speeds back to 1. Any currentPlayer other
    /// than the user's state selects P2ForceTag.
    /// </summary>
    public void SetForceTag()
    {
        Animator animatorCurrent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;
        Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

        //Pause all animations
        animatorCurrent.speed = 0;
        animatorOpponent.speed = 0;
        Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.speed = 0;

        //Set New States
        if (currentPlayer == Players[(int)PlayerType.User])
        {
            SetGameState(GameState.P1ForceTag);
        }
        else
        {
            SetGameState(GameState.P2ForceTag);
        }
    }

    /// <summary>
    /// Unlike a voluntary tag, this first undoes the SetForceTag pause and resets the idle stances.
    /// It then uses Force_Tag triggers and a forced camera trigger.
    /// </summary>
    private void TriggerForceTagAnimationSequence(bool isUser)
    {
        // The argument names the side that caused the force tag. When it is not the user, the
        // user's team is forced to tag, and the reverse.
        if (!isUser)
        {
            int oldPlayerIndex = currentPlayerIndex;
            int nextPlayerIndex = currentPlayerIndex + 1;
            if (nextPlayerIndex >= UserPlayers.Length) nextPlayerIndex = (int)PlayerType.User;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.User];

            wrestlers[nextPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[oldPlayerIndex].animator;
            Animator animatorNext = wrestlers[nextPlayerIndex].animator;
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

            //Restore Animator Speed
            animatorNext.speed = 1;
            animatorCurrent.speed = 1;
            animatorOpponent.speed = 1;

            //Reset their idle positions to have everyone on the same team in an FCC position
            animatorNext.SetFloat("Idle_Type", 0);
            animatorNext.SetInteger("Idle_Type_Position", 0);
            animatorCurrent.SetFloat("Idle_Type", 0);
            animatorCurrent.SetInteger("Idle_Type_Position", 0);
            animatorOpponent.SetFloat("Idle_Type", 1);
            animatorOpponent.SetInteger("Idle_Type_Position", 1);

            //Reset Camera animator state
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.speed = 1;
            // The camera's idle values are 0 in both branches, whichever team is forced to tag.
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.SetFloat("Idle_Type_Cam", 0);
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.SetInteger("Idle_Type_Cam_Position", 0);
            animatorNext.enabled = true;

            animatorCurrent.SetInteger("Tag_Switch_Role_ID", 0);
            animatorCurrent.SetTrigger("Force_Tag");
            animatorNext.SetInteger("Tag_Switch_Role_ID", 1);
            animatorNext.SetTrigger("Force_Tag");
            // Idle_Type_Position was just set to 0 on the outgoing animator, so this start ID is
            // always 0 in this branch.
            animatorNext.SetInteger("Tag_Switch_Start_ID", animatorCurrent.GetInteger("Idle_Type_Position"));
            animatorOpponent.SetInteger("Tag_Switch_Role_ID", 2);
            animatorOpponent.SetTrigger("Force_Tag");

            Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Force_Tag");
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Force_Tag");

            EnableWrestlerRenderers(wrestlers[nextPlayerIndex], true);

            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(nextPlayerIndex, -1);

        }
        else
        {

            int opponentJustHit = currentOpponentIndex;
            int nextPlayerIndex = currentOpponentIndex + 1;
            // This uses the same wrap rule as the user branch, with currentOpponentIndex and
            // OpponentPlayers.
            if (nextPlayerIndex >= OpponentPlayers.Length) nextPlayerIndex = (int)PlayerType.User;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent];

            wrestlers[nextPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[opponentJustHit].animator;
            Animator animatorNext = wrestlers[nextPlayerIndex].animator;
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;

            //Restore Animator Speed
            animatorNext.speed = 1;
            animatorCurrent.speed = 1;
            animatorOpponent.speed = 1;

            //Reset their idle positions to have everyone on the same team in a FCC position
            animatorNext.SetFloat("Idle_Type", 1);
            animatorNext.SetInteger("Idle_Type_Position", 1);
            animatorCurrent.SetFloat("Idle_Type", 1);
            animatorCurrent.SetInteger("Idle_Type_Position", 1);
            animatorOpponent.SetFloat("Idle_Type", 0);
            animatorOpponent.SetInteger("Idle_Type_Position", 0);

            //Reset Camera animator state
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.speed = 1;
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.SetFloat("Idle_Type_Cam", 0);
            Singleton<WrestlerFightCamera>.Instance.GetCamAttributes().CamAlignNodeAnim.SetInteger("Idle_Type_Cam_Position", 0);

            animatorNext.enabled = true;

            animatorCurrent.SetInteger("Tag_Switch_Role_ID", 0);
            animatorCurrent.SetTrigger("Force_Tag");
            animatorNext.SetInteger("Tag_Switch_Role_ID", 1);
            animatorNext.SetTrigger("Force_Tag");
            // Idle_Type_Position was just set to 1 on the outgoing animator, so this start ID is
            // always 1 in this branch.
            animatorNext.SetInteger("Tag_Switch_Start_ID", animatorCurrent.GetInteger("Idle_Type_Position"));
            animatorOpponent.SetInteger("Tag_Switch_Role_ID", 2);
            animatorOpponent.SetTrigger("Force_Tag");

            Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Force_Tag");
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Force_Tag");

            EnableWrestlerRenderers(wrestlers[nextPlayerIndex], true);

            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(-1, nextPlayerIndex);

        }
    }

    /// <summary>
    /// Plays a partner's pin save for the user's team when isUser is true, and otherwise for the
    /// opponent's team. Pin_Save role IDs 0, 1 and 2 go to the current wrestler, the partner and
    /// the opposing wrestler. Unlike a tag, no start ID is passed, and FinishPartnerSave hides the
    /// partner again afterwards.
    /// </summary>
    public void TriggerPinSaveAnimationSequence(bool isUser)
    {
        if (isUser)
        {
            int userPlayerIndex = currentPlayerIndex;
            int partnerPlayerIndex = currentPlayerIndex + 1;
            // With one wrestler on the team, index 0+1 wraps to 0, so the partner is the current
            // wrestler itself.
            if (partnerPlayerIndex >= UserPlayers.Length) partnerPlayerIndex = (int)PlayerType.User;

            // The partner index is stored for FinishPartnerSave, which hides that same model
            // afterwards. A second save before it finishes would overwrite the index.
            mPartnerSaveIndex = partnerPlayerIndex;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.User];

            wrestlers[partnerPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[userPlayerIndex].animator;
            Animator animatorPartner = wrestlers[partnerPlayerIndex].animator;
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.Opponent].animator;

            animatorPartner.enabled = true;

            animatorCurrent.SetInteger("Pin_Save_Role_ID", 0);
            animatorCurrent.SetTrigger("Pin_Save");
            animatorPartner.SetInteger("Pin_Save_Role_ID", 1);
            animatorPartner.SetTrigger("Pin_Save");
            animatorOpponent.SetInteger("Pin_Save_Role_ID", 2);
            animatorOpponent.SetTrigger("Pin_Save");

            Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Pin_Save");
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Pin_Save");

            EnableWrestlerRenderers(wrestlers[partnerPlayerIndex], true);

            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(partnerPlayerIndex, -1);
        }
        else
        {

            int opponentPlayerIndex = currentOpponentIndex;
            int partnerPlayerIndex = currentOpponentIndex + 1;
            if (partnerPlayerIndex >= OpponentPlayers.Length) partnerPlayerIndex = (int)PlayerType.User;

            // The opponent branch writes the same mPartnerSaveIndex field, so only the most recent
            // save's partner is remembered, whichever side made it.
            mPartnerSaveIndex = partnerPlayerIndex;

            List<WrestlerModel> wrestlers = Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent];

            wrestlers[partnerPlayerIndex].gameObject.SetActive(true);

            Animator animatorCurrent = wrestlers[opponentPlayerIndex].animator;
            Animator animatorPartner = wrestlers[partnerPlayerIndex].animator;
            Animator animatorOpponent = Singleton<WrestlerFightController>.Instance.Wrestlers[(int)PlayerType.User].animator;

            animatorPartner.enabled = true;

            animatorCurrent.SetInteger("Pin_Save_Role_ID", 0);
            animatorCurrent.SetTrigger("Pin_Save");
            animatorPartner.SetInteger("Pin_Save_Role_ID", 1);
            animatorPartner.SetTrigger("Pin_Save");
            animatorOpponent.SetInteger("Pin_Save_Role_ID", 2);
            animatorOpponent.SetTrigger("Pin_Save");

            Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Pin_Save");
            Singleton<WrestlerFightController>.Instance.TriggerEnvironment("Pin_Save");

            EnableWrestlerRenderers(wrestlers[partnerPlayerIndex], true);

            Singleton<WrestlerFightController>.Instance.UpdateMechanimLayersForSize(-1, partnerPlayerIndex);
        }
    }

    /// <summary>
    /// Fixes isUser to true, so the call needs no argument.
    /// </summary>
    private void FinishPartnerSave_Player()
    {
        FinishPartnerSave(true);
    }

    /// <summary>
    /// Fixes isUser to false, so the call needs no argument.
    /// </summary>
    private void FinishPartnerSave_Opponent()
    {
        FinishPartnerSave(false);
    }

    /// <summary>
    /// Hides the partner from the last pin save by disabling its animator and renderers, leaving
    /// its GameObject active. isUser must match that save's side, because mPartnerSaveIndex indexes
    /// that team's list. mPartnerSaveCallback is invoked directly, so it must be set before this
    /// runs.
    /// </summary>
    private void FinishPartnerSave(bool isUser)
    {
        if (isUser)
        {
            Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.User][mPartnerSaveIndex].animator.enabled = false;
            EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.User][mPartnerSaveIndex], false);
        }
        else
        {
            Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent][mPartnerSaveIndex].animator.enabled = false;
            EnableWrestlerRenderers(Singleton<WrestlerFightController>.Instance.WrestlersByType[(int)PlayerType.Opponent][mPartnerSaveIndex], false);
        }

        Singleton<WrestlerFightController>.Instance.ForceTriggerAllWrestlers("Idle");
        Singleton<WrestlerFightCamera>.Instance.ForceCameraTrigger("Idle_Cam");
        // The callback runs after every wrestler and the camera have been forced back to idle.
        mPartnerSaveCallback();
    }


    /// <summary>
    /// The HUD and block sprites are refreshed after the type changes, so both show the new weapon
    /// gem.
    /// </summary>
    private void SwitchHardcoreWeapons()
    {
        // The new weapon gem type is picked at random, excluding Black and the current type, so it
        // always changes.
        hardcoreWeaponGemType = PZGame.GetRandomGemType(new GemType[] { GemType.Black, hardcoreWeaponGemType });

        Singleton<BattleHudController>.Instance.UpdateHardcoreMatchHUD();
        PZGameBoard.Instance.SetupBlockSprites();
    }

    #endregion

    #region AIvsAI

    #region Wrestlers

    /// <summary>
    /// Replaces any previous log with a fresh one for the current match. The match type is read
    /// straight from CurrentActiveQuest, so an active quest is required here, unlike
    /// GetSpecialMatchType, which falls back to None. End times start at 0, and the match index and
    /// run count come from the static AI-vs-AI counters.
    /// </summary>
    void InitAIvsAILogging()
    {
        aivsaiLogInfo = new AIvsAILogInfo();

        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            if (AllPlayers[i] == null || AllPlayers[i].Wrestler == null)
            {
                // A null entry is added for empty slots so that stats indexes stay aligned with
                // AllPlayers. Lookups depend on this alignment.
                aivsaiLogInfo.wrestlerStats.Add(null);
            }
            else
            {


                AIvsAIWrestlerStats wrestlerStats = new AIvsAIWrestlerStats();

                wrestlerStats.ID = AllPlayers[i].Wrestler.Form.ID;
                wrestlerStats.level = AllPlayers[i].Wrestler.Level;

                foreach (BadgeItem b in AllPlayers[i].BadgeSet)
                {
                    if (b != null && b.Form != null)
                    {
                        wrestlerStats.badgeIDs.Add(b.Form.ID);
                    }
                }

                foreach (AbilityState a in AllPlayers[i].AbilitySet)
                {
                    if (a != null && a.Item != null && a.Item.Form != null)
                    {
                        AIvsAIAbilityStats abilityStats = new AIvsAIAbilityStats();
                        abilityStats.ID = a.Item.Form.ID;
                        abilityStats.useCount = 0;
                        abilityStats.fullChargeTurnCount = 0;
                        abilityStats.gemMatchCount = 0;
                        wrestlerStats.abilityStats.Add(abilityStats);
                    }
                    else
                    {
                        // A null entry likewise keeps abilityStats aligned with AbilitySet
                        // indexes, which GetAIvsAIAbilityStats relies on.
                        wrestlerStats.abilityStats.Add(null);
                    }
                }

                wrestlerStats.turnCount = 0;
                wrestlerStats.win = false;
                wrestlerStats.pinnedCount = 0;
                wrestlerStats.pinnedKickoutCount = 0;
                wrestlerStats.submissionCount = 0;
                wrestlerStats.submissionBreakCount = 0;
                wrestlerStats.cascadeCount = 0;
                wrestlerStats.extraTurnsAwarded = 0;
                wrestlerStats.extraTurnsTaken = 0;
                wrestlerStats.fourMatchCount = 0;
                wrestlerStats.totalDamageDealt = 0;
                wrestlerStats.destroyedGemCount = 0;
                wrestlerStats.destroyedGemCountPerGemType.Clear();
                wrestlerStats.maxHP = (int)AllPlayers[i].MaxHP;
                wrestlerStats.startingHP = (int)AllPlayers[i].HP;

                for (int j = 0; j < wrestlerStats.pinHP.Length; ++j)
                {
                    // -1 marks any pin retry the wrestler never reaches.
                    wrestlerStats.pinHP[j] = -1;
                }

                aivsaiLogInfo.wrestlerStats.Add(wrestlerStats);
            }
        }

        aivsaiLogInfo.matchId = matchIdForAIvsAI;
        aivsaiLogInfo.matchType = PlayerInfoScript.Instance.StateData.CurrentActiveQuest.MatchType;

        aivsaiLogInfo.gameStartTime_gametime = Time.time;
        aivsaiLogInfo.gameStartTime_realtime = Time.realtimeSinceStartup;
        aivsaiLogInfo.gameEndTime_gametime = 0f;
        aivsaiLogInfo.gameEndTime_realtime = 0f;

        aivsaiLogInfo.currentMatchIndex = WPGame.currentAIvsAIMatchIndex;
        aivsaiLogInfo.currentMatchCount = WPGame.currentAIvsAIMatchRunCount;
    }

    /// <summary>
    /// Searches by reference, and the stats entry sits at the same index as the player because the
    /// lists are aligned. It returns null for a player not in AllPlayers or for a slot that had no
    /// wrestler. InitAIvsAILogging must have run first.
    /// </summary>
    public AIvsAIWrestlerStats GetAIvsAIWrestlerStats(PlayerState player)
    {
        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            if (AllPlayers[i] == player)
            {
                return aivsaiLogInfo.wrestlerStats[i];
            }
        }
        return null;
    }

    #endregion
    #region Abilities

    /// <summary>
    /// Searches every player's AbilitySet by reference and stops at the first hit. It returns null
    /// when the ability is found nowhere. InitAIvsAILogging must have run first, since
    /// aivsaiLogInfo is indexed directly.
    /// </summary>
    public AIvsAIAbilityStats GetAIvsAIAbilityStats(AbilityState a)
    {
        for (int i = 0; i < AllPlayers.Length; ++i)
        {
            for (int j = 0; j < AllPlayers[i].AbilitySet.Count; ++j)
            {
                if (AllPlayers[i].AbilitySet[j] == a)
                {
                    // This returns the stats entry at the same positions as the ability. It can be
                    // null for an empty slot or a slot without a wrestler.
                    return aivsaiLogInfo.wrestlerStats[i].abilityStats[j];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds four comma-joined headings for one ability slot, with no leading or trailing comma.
    /// For example, allPlayerIndex 0 and abilityIndex 2 give Wrestler1_Ability3ID,
    /// Wrestler1_Ability3UseCount, Wrestler1_Ability3FullChargeTurnCount and
    /// Wrestler1_Ability3GemMatchCount.
    /// </summary>
    private string GetAbilityColumnHeadings(int allPlayerIndex, int abilityIndex)
    {
        // Headings and values are numbered from 1 so the column names match CSV output.
        int displayAllPlayerIndex = allPlayerIndex + 1;
        int displayAbilityIndex = abilityIndex + 1;
        PlayerState player = (allPlayerIndex >= 0 && allPlayerIndex < AllPlayers.Length) ? AllPlayers[allPlayerIndex] : null;
        AbilityState ability = (player != null && abilityIndex >= 0 && abilityIndex < player.AbilitySet.Count) ? player.AbilitySet[abilityIndex] : null;
        string s = "Wrestler" + displayAllPlayerIndex + "_Ability" + displayAbilityIndex + "ID," +
               "Wrestler" + displayAllPlayerIndex + "_Ability" + displayAbilityIndex + "UseCount," +
               "Wrestler" + displayAllPlayerIndex + "_Ability" + displayAbilityIndex + "FullChargeTurnCount," +
               "Wrestler" + displayAllPlayerIndex + "_Ability" + displayAbilityIndex + "GemMatchCount";
        return (s);
    }

    /// <summary>
    /// Produces the four values in heading order for the ability in that slot, and indexes out of
    /// range give a null ability. When no stats entry is found, the result is ",,,": three commas
    /// for four empty fields. The row then keeps the same column count as GetAbilityColumnHeadings.
    /// </summary>
    private string GetAbilityColumnValues(int allPlayerIndex, int abilityIndex)
    {
        int displayAllPlayerIndex = allPlayerIndex + 1;
        int displayAbilityIndex = abilityIndex + 1;
        PlayerState player = (allPlayerIndex >= 0 && allPlayerIndex < AllPlayers.Length) ? AllPlayers[allPlayerIndex] : null;
        AbilityState ability = (player != null && abilityIndex >= 0 && abilityIndex < player.AbilitySet.Count) ? player.AbilitySet[abilityIndex] : null;
        AIvsAIAbilityStats ability_stats = GetAIvsAIAbilityStats(ability);
        string s = (ability_stats != null) ?
                            ability_stats.ID + "," + ability_stats.useCount + "," + ability_stats.fullChargeTurnCount + "," + ability_stats.gemMatchCount
                            : ",,,";
        return (s);
    }

    #endregion

    #endregion

}
