/*
 * Holds the state of a gem-swapping wrestling match as one singleton. It covers the tuning
 * constants for special match types, the player and team arrays, and the per-turn records used to
 * log AI-versus-AI games. It also keeps match flags exposed through properties with private
 * setters, plus the running damage and healing values held in CodeStage ObscuredDouble fields.
 * Awake replaces each configured prefab with the one returned by the prefab manager and resets the
 * tag cooldown. It then starts a coroutine that sets IsAwakeDone only once SessionManager reports
 * ready, so anything waiting on IsAwakeDone also waits on the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Ionic.Zlib;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

#region Match Log enums
    public enum TagResultModifier
    {
        None,
        LowHealthPinAgainst,
        OverchargePinning
    }
#endregion Match Log enums

public partial class WPGame : Singleton<WPGame>
{
    #region Types
    [Serializable]
    public partial class TeamInfo
    {
        /// <summary>
        /// Keeps the caller's array reference rather than a copy, so later edits to that array show
        /// through names; the win count always starts at zero.
        /// </summary>
        public TeamInfo(PlayerNames[] names)
        {
            this.names = names;
            wins = 0;
        }

        public PlayerNames[] names;
        public int wins;
    }
    #endregion Types

    #region Constants
    public const string PLAYER_WRESTLER_ID = "SS_TheRock_Tattoo_1Star_Bronze";

    public const int PIN_EVENT_TURN_COUNT = 3;

    public const int LADDER_STATE_TURN_COUNT = 3;

    public const float IDLE_FIDGET_TIMER = 5f;

    public const int MAX_OVERDAMAGE_MULT = 1;

    public const float NEW_PIN_MECHANIC_RECOVERY_SCALE = 1.5f;

    public const float INVALID_MOVE_SWAP_BACK_DELAY = 0f;

    // Health Countdown constants

    public const int LOOT_COUNT = 3;

    public const float HEALTH_COUNTDOWN_LOOT_COUNTUP_SPEED = 7f;
    public const float HEALTH_COUNTDOWN_LOOT_COUNTDOWN_DELAY = 0.1f;

    public const float HEALTH_COUNTDOWN_NOTCH_CRACK_DELAY = 0.3f;
    public const float HEALTH_COUNTDOWN_NOTCH_CRACK_DURATION = 0.2f;

    public const float HEALTH_COUNTDOWN_LOOT_SPAWN_DELAY = 1f;
    public const float HEALTH_COUNTDOWN_DONE_DELAY = 1f;

    // Special Match Constants
    public const int TripleThreatSwitchCountdown = 5;
    public const int TripleThreatHealing = 10;

    public const int TagCooldown = 5; // Tile Switches

    public const int TagOverchargeBoost = 5;
    public const int TagOverchargeMax = 25;
    public const int TagOverchargeDuration = 3; // CPU Turns

    public const int BasePinValue = 3;
    public const int PinIncrease = 2;

    public const float LadderClimbRateScale = 2.5f;
    public const float LadderKnockRateScale = 1.0f;

    public const GemType WeightedGemColor = GemType.Black;
    public const int WeightedGemAmount = 200;

    public const int LadderStateStartCount = 16;
    public const int LadderStateDecrementCount = 3;

    public const int FatalFourWaySwitchCountdown = 3;
    public const int IronManMatchLength = 100;

    public const float CageMatchDamageIncrease = 1.25f;

    public const float HardcoreDamageModifier = 2f;

    #endregion Constants

    #region Types

    public enum PlayerControlType {
        None,
        Human,
        CPU
    }

    #endregion Types

    #region Fields

    private GameState mGameState;

    private OutcomeTrigger _outcomeTrigger;

    private AbilityState _currentAbilityState;

    /// <summary>
    /// Defaults to a human in slot 0 and a CPU in slot 1, matching the two-entry Players layout
    /// that OpponentPlayer and currentAbilityState rely on.
    /// </summary>
    public PlayerControlType[] playerControlTypes =
    {
        PlayerControlType.Human,
        PlayerControlType.CPU
    };

    public PlayerState[] Players;
    public PlayerState[] AllPlayers;
    public PlayerState[] UserPlayers;
    public PlayerState[] OpponentPlayers;
      
    private PlayerState currentPlayer;
    private int extraTurnCount;
    private int rainbowGemCount;

    private List<GemMatch> matchList = new List<GemMatch>();

    private bool runningAI;

    /// <summary>
    /// Starts at -1, which matches no valid player index, so the first comparison against a real
    /// index always differs.
    /// </summary>
    private int lastLadderTurnBannerPlayerIndex = -1;

    public WPGame.TeamInfo[] Teams;

    private int[] userPortraitIndices;
    private int[] opponentPortraitIndices;

    private float cur_idle_fidget_timer;
    private bool fidget_state;

    public bool doneSetupMatch;

    public string PlayerSubmissionMessage = "Break Submission Gems to escape the hold!";
    public string AISubmissionMessage = "Submission!";

    #endregion Fields

    #region UI Fields

    public UITweenController tugOfWarDamageFlash;

    public UITweenController player1pinned;
    public UITweenController player2pinned;
    public UITweenController player1ladder;
    public UITweenController player2ladder;

    public HeroPortraitScript[] heroPortraits;

    public PinMeterNotchCountType pinMeterNotchCount = PinMeterNotchCountType.Notches_41;

    #endregion UI Fields

    #region Assets Data

    public AudioClip turnChangeSound;
    public AudioClip gemSwapSound;
    public AudioClip noMatchSound;
    public AudioClip RowClearSound;

    public GameObject noMatchPopupPrefab;

    /// <summary>
    /// Ladder Match Specials
    /// </summary>
    public Sprite ladderIconSprite;

    public Sprite cageIconSprite;

    #endregion Assets Data

#region Match Log fields
    #region Match Log Data

    /// <summary>
    /// One logged round of an AI-versus-AI game, holding one AIvsAIPlayerInfo per player move made
    /// in that round.
    /// </summary>
    [Serializable]
    public class AIvsAITurn
    {
        public AIvsAITurn()
        {
            // The list is created here so a freshly deserialized or constructed turn can be
            // appended to without a null check.
            playerTurns = new List<AIvsAIPlayerInfo>();
        }

        public List<AIvsAIPlayerInfo> playerTurns;
    }

    /// <summary>
    /// A flat snapshot of one move for the AI-versus-AI log: who moved, both HP values and the
    /// match time, what kind of move it was, the damage breakdown by gem type, and any loot choice.
    /// </summary>
    [Serializable]
    public class AIvsAIPlayerInfo
    {
        public PlayerIndex playerIndex;
        public PlayerNames playerNames;

        public int playerHP;
        public int opponentHP;
        public float matchTime;

        // Move Data
        public bool isTag;
        public bool isAbility;
        public bool isPin;
        public int tagTargetIndex; // only applement if this was a tag move, -1 if NA

        public int abilityId; // only applicable if this is an ability move, -1 if NA
        public bool abilityUsed; // did the ability fire off? needed for AIvsAIPlayer

        public int boosters; // only applement if this was a tag move or ability move, -1 if NA

        // Damage Data
        public int totalDamage;
        public TagResultModifier modifier; // only applicable if the hero was switched to while pinned and the result is an extra pin result, None if NA
        public int pinAmount; // only applement if this was a pin move or resulted in a pin, 0 if NA

        public int combo;
        public int tileCount;
        public int pinGemCount;
        public int submissionGemCount;
        public int recoveryGemCount;
        public int damageAmount;

        // Heal Move Data
        public bool isHeal;
        public int healAmount;

        // Loot Data
        public bool needsItem;
        public int lootChoice1Data;
        public int lootChoice2Data;
        public int lootChoice3Data;
        public int lootChoice1DataPower;
        public int lootChoice2DataPower;
        public int lootChoice3DataPower;
        public int playerChoice;
        public int lootResultData;
        public int lootResultDataPower;
    }

    /// <summary>
    /// A single timestamped value in the AI-versus-AI log, tagged with the key of the turn it
    /// belongs to.
    /// </summary>
    [Serializable]
    public class AIvsAIValueCheckpoint
    {
        public int value;
        public float time;
        public string turnKey;
    }
#endregion Match Log Data

#region Member Variables
    /// <summary>
    /// These flags remember the previous turn's condition, so a change can be detected by comparing
    /// them with the current state.
    /// </summary>
    private bool wasPinned = false;
    private bool wasInSubmission = false;
    private bool wasInLadderState = false;
    private bool was5match = false;
    private bool wasCountDownGemTriggered = false;
    private bool ClearPinnedGemCountWhenTurnStart = false;
#endregion Member Variables

#region Logging methods
    public static int currentAIvsAIMatchIndex { get; set; }
    public static int currentAIvsAIMatchRunCount { get; set; }

    public AIvsAILogInfo aivsaiLogInfo = new AIvsAILogInfo();

#endregion Logging methods

#region Match Log Methods
    public OutcomeTrigger outcomeTrigger
    {
        get { return _outcomeTrigger; }
        // The setter ignores every write once isMatchOver is true. While the match is still
        // running, it refuses any new trigger over a stored finisher, except none. For example,
        // finisher followed by a write of another trigger keeps finisher, but finisher followed by
        // none stores none.
        set
        {
            if (!this.isMatchOver)
            {
                // finishers are once and for all, can't undo them
                if (!(_outcomeTrigger == OutcomeTrigger.finisher && value != OutcomeTrigger.none))
                {
                    _outcomeTrigger = value;
                }
            }
        }
    }

    public bool takingExtraTurn { get; private set; }

    public AbilityState currentAbilityState
    {
        get { return _currentAbilityState; }
        // Setting the state also derives its owner and target, so all three stay in step; null
        // clears both derived properties.
        set
        {
            _currentAbilityState = value;
            // The owner's IntValue is used directly as an index into Players, so Players must
            // already be filled with at least that many entries.
            currentAbilityOwner = currentAbilityState != null ? Players[currentAbilityState.Owner.IntValue] : null;
            // The target is Players[0] whenever the owner is not the user, and Players[1] when it
            // is.
            currentAbilityTarget = currentAbilityState != null
                ? currentAbilityState.Owner != PlayerType.User ? Players[0] : Players[1]
                : null;
        }
    }

    public PlayerState currentAbilityOwner { get; set; }

    public PlayerState currentAbilityTarget { get; set; }

    public SurvivalMatchData CurrentMatchSurvivalMatchData { get; set; }

    public AlternateGemWeightData CurrentMatchAlternateGemRateData { get; set; }

    public GemModSpawnData CurrentMatchGemModSpawnData { get; set; }

    public bool isSurvivalMatch { get; private set; }

    public bool hasAlterGemWeightMode { get; private set; }

    public bool hasGenModSpawnMode { get; private set; }
#endregion Match Log Methods
    #region Convenient PlayerState Properties

    public PlayerState CurrentPlayer
    {
        get { return currentPlayer; }
    }
    public PlayerState OpponentPlayer
    {
        // Assumes exactly two active players: any current player other than Players[0], including
        // null, yields Players[0], otherwise Players[1].
        get { return currentPlayer != Players[0] ? Players[0] : Players[1]; }
    }

    public int ExtraTurnCount
    {
        get { return extraTurnCount; }
        // Stored as given with no bounds check, so callers are responsible for keeping it
        // non-negative.
        set { extraTurnCount = value; }
    }

    #endregion Convenient PlayerState Properties
#region MatchLog Methods
    public List<GemMatch> MatchList
    {
        get { return matchList; }
        // Replaces the list reference itself, so a caller holding the old list will no longer see
        // updates.
        set { matchList = value; }
    }

    public bool Did5Match()
    {
        return was5match;
    }
#endregion MatchLog Methods
    #region Match Log Properties
    public bool isMatchOver { get; private set; }

    public bool isInHealthCountdown { get; private set; }
    public bool matchOverPauseLock { get; private set; }

    #endregion Match Log Properties

    #region Special Match Properties
    public int currentOpponentIndex { get; private set; }
    public int opponentSwitchCounter { get; set; }
    public int tagCooldown { get; set; }
    public int currentPlayerIndex { get; private set; }
    public int playerSwitchCounter { get; set; }

    // Tag Overcharge
    public int playerTagOverchargeInactive { get; private set; }
    public int playerTagOverchargeActive { get; private set; }
    public int playerTagOverchargeTurnsLeft { get; private set; } // cpu Overcharges

    public int opponentTagOverchargeInactive { get; private set; }
    public int opponentTagOverchargeActive { get; private set; }
    public int opponentTagOverchargeTurnsLeft { get; private set; } // cpu Overcharges

    // TWP Rotation
    public int nextPlayerIndex
    {
        // Wraps around the user roster. For example, with three user players and index 2, the
        // result is (2 + 1) % 3 = 0. An empty array makes the modulo throw DivideByZeroException.
        get { return (currentPlayerIndex + 1) % UserPlayers.Length; }
    }
    public int nextOpponentIndex
    {
        // Same wrap-around as nextPlayerIndex, applied to OpponentPlayers.
        get { return (currentOpponentIndex + 1) % OpponentPlayers.Length; }
    }

    // Ladder
    public bool inLadderState { get; private set; }
    public bool ladderWin { get; private set; }

    // Iron Man
    public int ironManTurnsLeft { get; private set; }
    public int[] ironManScores { get; private set; }
    public bool ironManSuddenDeath { get; private set; }
    public bool ironManMatchOver { get; private set; }

    //survival
    public bool survivalMatchOver { get; private set; }
    public int survivalTurnsLeft { get; private set; }

    //Cage Match
    public int cageMatchState { get; private set; }
    public int[] cageMatchWins { get; private set; }

    //Hardcore
    public GemType hardcoreWeaponGemType { get; private set; }
    #endregion Special Match Properties

    #region Pin Powerup Properties
    /// <summary>
    /// Exposes the private inPinEvent flag as read-only; it starts false.
    /// </summary>
    public bool InPinEvent { get { return inPinEvent; } }
    #endregion Pin Powerup Properties

    #region Special Ability Properties
    public bool usingAbility { get; private set; }
    #endregion Special Ability Properties

    #region Damage and Overdamage Properties
    public double OrigCalculatedDamage
    {
        // Converts the obscured stored value back to a plain double on each read.
        get { return origCalculatedDamage; }
    }
    public int overDamage { get; private set; }
    #endregion Damage and Overdamage Properties
    #endregion Fields

    #region Public Properties

    public bool fightCardMode = false;
    public bool factionFeudMode = false;

    public bool forceP2UsePinAbility { get; set; }

    public SpecialMatchType TestSpecialMatch;

    public bool enableAIvsAILogging { get; set; }
    public bool useAIvsAISettings { get; set; }

    public bool disableUserInput { get; set; }

    //for simulation
    public bool disableBattleCamera = false;
    public bool disableFX = false;
    public string matchIdForAIvsAI;

    #endregion Public Properties

#region Logic

    /// <summary>
    /// Sorts in descending priority: a higher priority returns -1 and so comes first, and equal
    /// priorities return 0. List.Sort is not stable, so the order of ties is not guaranteed.
    /// </summary>
    private static int CompareSortItems(SortItem i1, SortItem i2)
    {
        var f1 = i1.priority;
        var f2 = i2.priority;

        if (f1 > f2)
        {
            return -1;
        }
        if (f1 < f2)
        {
            return 1;
        }
        return 0;
    }

    protected override void Awake()
    {
        // base.Awake runs first, before anything here touches the singleton's fields.
        base.Awake();

        // FixPrefab's result is cast with "as", so a returned object that is not a GameObject
        // leaves the field null instead of throwing.
        noMatchPopupPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(noMatchPopupPrefab, false) as GameObject;

        // Each array slot is overwritten in place with the prefab manager's result; the vertical
        // array below is handled the same way.
        for (int i = 0; i < horizontalLineClearPrefabs.Length; i++)
        {
            horizontalLineClearPrefabs[i] =
                LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(horizontalLineClearPrefabs[i], false) as GameObject;
        }

        for (int i = 0; i < verticalLineClearPrefabs.Length; i++)
        {
            verticalLineClearPrefabs[i] =
                LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(verticalLineClearPrefabs[i], false) as GameObject;
        }

        // The cooldown starts full at TagCooldown, which is five tile switches.
        tagCooldown = TagCooldown;

        // The popup is optional; when it is assigned, it is hidden at startup.
        if (TEMP_gameOverPopup != null)
        {
            TEMP_gameOverPopup.SetActive(false);
        }

        StartCoroutine(OnWPGameAwake());
    }

    /// <summary>
    /// Polls SessionManager once per frame and returns only after it is ready, so IsAwakeDone never
    /// becomes true before the session does.
    /// </summary>
    private IEnumerator OnWPGameAwake()
    {
        while (!SessionManager.Instance.IsReady())
        {
            yield return null;
        }

        IsAwakeDone = true;
    }
#endregion

    private bool IsAwakeDone = false;

    public UnityEngine.GameObject[] horizontalLineClearPrefabs;
    public UnityEngine.GameObject[] verticalLineClearPrefabs;

    private bool pause_check;

    public GameObject TEMP_gameOverPopup;
    public Text TEMP_gameOverLabel;

    private int mTEMPComboCount;

#region Pins
    /// <summary>
    /// These hold the arguments of a damage calculation as fields, so work spread over several
    /// frames or callbacks can read the same player and flags.
    /// </summary>
    private PlayerState CalculateDamage_player;
    private bool CalculateDamage_endOfTurn;
    private bool CalculateDamage_wasPinned;

    private int calculatedPinnedGemCount;

    private int pinnedAccumulatedDamage;

#endregion Pins

#region Game state data
    /// <summary>
    /// Running damage and healing totals are kept as ObscuredDouble, which holds them encoded in
    /// memory and converts implicitly to and from double. The fractional-part fields keep the
    /// remainder left over when whole points are applied.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble damageRemaining = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble damageRemainingFractionalPart = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble origCalculatedDamage = 0;

    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble healingRemaining = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble healingRemainingFractionalPart = 0;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble origCalculatedHealing = 0;
#endregion Game state data

#region UI Fields
    private GameObject noMatchPopup;
    private UITweenController noMatchTween;
#endregion UI Fields

#region Health Countdown Fields
    private float gameStateStartTime;

    /// <summary>
    /// Both arrays have one slot per side, index 0 and 1, in line with the two-player layout used
    /// elsewhere.
    /// </summary>
    private int[] origHPBeforeDamage = new int[2];
    private int[] accumulatedDamage = new int[2];

    private bool forcePartnerSave;

    private AIvsAISettings.AbilitySetting[] lastAbilities;
    private AIvsAISettings.TrainerSetting[] lastTrainers;

    private float healthCountdownProgress;
    private int[] healthCountdownMaxLoot;
    private float healthCountdownDelay;
    private int healthCountdownFlyFXCount;
    private bool healthCountdownPulsedLoot;

    /// <summary>
    /// Starts as an empty list, so it can be appended to or checked for entries without a null
    /// test.
    /// </summary>
    private List<int> forcedAIMoves = new List<int>();

#endregion Health Countdown Fields

#region Ability Fields
    private AbilityState usingAbilityState;
#endregion Ability Fields

    private int damageFlyFXCount;

    private int notchCountOverride;

    private bool updatingStatusDisplay;

    private bool appliedInitialMP;

#region Tag Fields
    private int mTagType;

    private bool mTagOppoentToAI;
    private bool mTagPlayerToAI;

    private int mPartnerSaveIndex;
    private EventDelegate.Callback mPartnerSaveCallback;

    private bool inPinEvent = false;
#endregion Tag Fields

    /// <summary>
    /// Stores a callback to run when the countdown gems finish, together with a parameter for it;
    /// both stay null until they are set.
    /// </summary>
    private Action<Action> countdownGemsDoneCallback;
    private object countdownGemsDoneCallbackParam;

    private UnityEngine.RuntimeAnimatorController wrestler_animator;
    private PZGameGridCell PlayerAI_SelectGridCellForChooseAndModify_selectedGridcell;
    public UnityEngine.GameObject BattleTextureObject;
    private UnityEngine.GameObject ArenaObject;
}
