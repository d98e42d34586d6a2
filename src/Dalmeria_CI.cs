/*
 * Declares the shared vocabulary the rest of the program uses: enums for network message codes,
 * menus, sorting, inventory, match setup and wrestling animations; small interfaces for loaders,
 * notices, tab controllers and guide text; callback delegates; and one value struct. There is no
 * logic or shared state here, and every type stands on its own. The enums mostly take the
 * compiler's default numbering from zero. A few set explicit values instead, so numbers stored,
 * sent or compared against them stay fixed whatever order the members are declared in.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every member has an explicit value, so casting an int from a message yields a named member only
/// for listed codes. For example, Enum.IsDefined(typeof(ICMPMessageType), 211) is true, while 244
/// (between 243 and 249) is false. default(ICMPMessageType) is 0, which no member uses; NONE is
/// 2000, not zero.
/// </summary>
public enum ICMPMessageType
{
    UNIQUE_PLAYERNAME_CHECK = 17,
    SERVER_MESSAGE = 21,
    GET_PLAYER_PROFILE = 48,
    CLIENT_NEEDS_UPDATE = 53,
    CHECK_SESSION_TOKEN = 90,
    GRANT_VIDEO_REWARD = 97,
    VERIFY_AND_AWARD_PURCHASE = 98,
    /// <summary>
    /// Alliance-related codes mostly sit in the 200 range, and each *_SENT code is followed by its
    /// *_RECEIVED partner one higher, such as 210 and 211.
    /// </summary>
    ALLIANCE_CREATED = 200,
    GET_PLAYER_ALLIANCE = 201,
    GET_ALLIANCE = 202,
    UPDATE_PLAYER_ALLIANCE_DATA = 203,
    TRANSFER_LEADERSHIP = 204,
    SET_MEMBER_RANK = 205,
    GET_OPEN_ALLIANCES = 206,
    JOIN_ALLIANCE = 207,
    GET_OPEN_ALLIANCES_BY_NAME = 208,
    LEAVE_ALLIANCE = 209,
    APPLY_TO_ALLIANCE_SENT = 210,
    APPLY_TO_ALLIANCE_RECEIVED = 211,
    INVITE_TO_ALLIANCE_SENT = 212,
    INVITE_TO_ALLIANCE_RECEIVED = 213,
    REVOKE_APPLICATION_TO_ALLIANCE_SENT = 214,
    REVOKE_APPLICATION_TO_ALLIANCE_RECEIVED = 215,
    ACCEPT_INVITE_TO_ALLIANCE = 216,
    APPROVE_INVITE_TO_ALLIANCE_SENT = 217,
    APPROVE_INVITE_TO_ALLIANCE_RECEIVED = 218,
    REJECT_INVITE_TO_ALLIANCE_SENT = 219,
    REJECT_INVITE_TO_ALLIANCE_RECEIVED = 220,
    KICK_ALLIANCE_MEMBER = 221,
    ADD_ALLIANCE_MEMBER = 222,
    REMOVE_ALLIANCE_MEMBER = 223,
    BLOCK_ALLIANCE_USER = 224,
    UNBLOCK_ALLIANCE_USER = 225,
    BLOCK_ALLIANCE = 226,
    UNBLOCK_ALLIANCE = 227,
    DECLINE_INVITE_TO_ALLIANCE_SENT = 228,
    DECLINE_INVITE_TO_ALLIANCE_RECEIVED = 229,
    UPDATE_ALLIANCE_DATA = 230,
    GET_OTHER_ALLIANCES = 231,
    UPDATE_FACTION_PARAMETER = 232,
    ADD_ALLIANCE_STORE_ITEM = 233,
    REMOVE_ALLIANCE_STORE_ITEM = 234,
    UP_VOTE_ALLIANCE_CATALOG_ITEM = 235,
    DOWN_VOTE_ALLIANCE_CATALOG_ITEM = 236,
    BUY_ALLIANCE_STORE_ITEM = 237,
    UPDATE_ALLIANCE_FUNDS = 238,
    GET_PLAYERS_MATCHING_NAME = 239,
    REVOKE_INVITE_TO_ALLIANCE_SENT = 240,
    REVOKE_INVITE_TO_ALLIANCE_RECEIVED = 241,
    DISBAND_ALLIANCE = 242,
    APPLICANT_USER_DATA = 243,
    BUY_ALLIANCE_COLOR = 249,
    DOES_ALLIANCE_EXIST = 250,
    MIGRATE_ALLIANCE_DATA = 255,
    GET_ALL_ALLIANCES_BY_NAME = 260,
    GET_CLOSED_ALLIANCES_BY_NAME = 265,
    GET_HEAL_REQUEST_DATA = 266,
    SYNDICATE_SEND_MESSAGE = 267,
    SYNDICATE_PURCHASE_LOGO = 268,
    NEW_MAIL = 300,
    GET_MAIL = 301,
    GET_MAIL_HEADER = 302,
    GET_MAIL_BODY = 303,
    GET_MAIL_UNREAD = 304,
    CLAIM_MAIL_REWARDS = 310,
    /// <summary>
    /// From here on, codes are grouped by thousands: tournaments and leaderboards in the 2000s,
    /// currency and resources in the 3000s, heal requests in the 4000s, debug in the 5000s, gacha
    /// in the 6000s, wrestlers in the 7000s and so on.
    /// </summary>
    CALLBACK_DATA = 1000,
    NONE = 2000,
    GET_TOURNAMENTS = 2001,
    JOIN_TOURNAMENT = 2003,
    REQUEST_OPPONENTS = 2005,
    MATCH_START = 2007,
    MATCH_CANCEL = 2008,
    MATCH_REVENGE = 2009,
    MATCH_RESULT = 2010,
    TOURNAMENT_LEADERBOARD = 2020,
    USER_LEADERBOARD = 2030,
    GLOBAL_LEADERBOARD = 2031,
    FACTION_LEADERBOARD = 2032,
    SET_PVP = 2040,
    GET_PVP = 2050,
    GET_NOTIFICATIONS = 2060,
    ACKNOWLEDGE_NOTIFICATION = 2070,
    GET_BATTLE_LOG = 2080,
    GET_USER_RESOURCES = 2090,
    CREATE_USER_RESOURCES = 3000,
    ADD_CURRENCY = 3010,
    SET_CURRENCY = 3011,
    CONVERT_CURRENCY = 3012,
    GET_CURRENCY = 3015,
    GET_ALL_CURRENCY = 3016,
    ADD_POSTERS = 3020,
    GET_POSTERS = 3025,
    GET_ALL_POSTERS = 3026,
    GET_ALL_COLOR_TP = 3028,
    ADD_XP_RANK_EVENT = 3030,
    ADD_TO_XP = 3035,
    SET_XP = 3040,
    GET_XP = 3050,
    ADD_TOKENS = 3060,
    GET_ALL_TOKENS = 3070,
    GET_DAILY_REWARDS = 3080,
    GET_DAILY_GACHA_TOKEN = 3081,
    RESET_USER = 3082,
    GET_CURRENCY_REGEN_TIMERS = 3083,
    GET_ALL_CURRENCY_REGEN_TIMERS = 3084,
    PURCHASE_ITEM = 3085,
    GET_DAILY_BAG_TOKEN = 3086,
    PLAYER_LAST_ONLINE = 3090,
    GET_PLAYER_NAME = 3100,
    GET_BAN_STATUS = 3110,
    GET_PVE_PROGRESS = 3150,
    GET_MAP_TEMPLATE = 3154,
    JOIN_FIGHT_CARD = 3155,
    EXIT_FIGHT_CARD = 3156,
    USE_CONSUMABLE = 3200,
    GET_PLAYER_CASH_CONTRACT_INFO = 3300,
    START_CASH_CONTRACT = 3301,
    CLAIM_CASH_CONTRACT_REWARDS = 3302,
    EXPEDITE_CASH_CONTRACT_TIME = 3303,
    DELETE_CASH_CONTRACTS = 3304,
    FINISH_CASH_CONTRACTS = 3305,
    GET_RULES_BASED_EVENTS = 3400,
    GET_RULES_BASED_EVENTS_PROGRESS = 3401,
    GET_RULES_BASED_EVENT_LEADERBOARD = 3402,
    CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD = 3403,
    GET_RULES_BASED_EVENT_PROGRESS = 3404,
    GIVE_RULES_BASED_EVENTS_PROGRESS = 3410,
    CLEAR_RULES_BASED_EVENTS_PROGRESS = 3411,
    ATTAIN_RULES_BASED_EVENTS_PROGRESS = 3412,
    SET_SKIN = 3500,
    ADD_SKINS = 3510,
    REMOVE_SKINS = 3520,
    GET_HEAL_REQUEST = 4000,
    GET_ACCEPT_HEAL = 4001,
    GET_PIP_COUNT = 4002,
    HEAL_REQUEST_SENT = 4003,
    ACCEPT_HEAL_SENT = 4004,
    REMOVE_HEAL_REQUEST = 4005,
    DEBUGCONSOLE = 5000,
    DEBUG_REQUEST_OPPONENTS = 5010,
    DEBUG_UNLOCK = 5020,
    DEBUG_MISSION_PROGRESS = 5030,
    DEBUG_REVENGE_OPPONENTS = 5040,
    OPEN_GACHA = 6000,
    GET_GACHA_DETAILS = 6005,
    GRABBAG_OPEN = 6500,
    GRABBAG_PURCHASABLE = 6505,
    LEVEL_UP_WRESTLER = 7000,
    ADD_WRESTLER = 7001,
    UPDATE_WRESTLER = 7002,
    REMOVE_WRESTLER = 7003,
    GET_ALL_WRESTLERS = 7004,
    EVO_WRESTLER = 7005,
    HEAL_WRESTLER = 7006,
    RECRUIT_WRESTLER = 7007,
    UPGRADE_MOVE = 7008,
    ASSIGN_MOVES = 7009,
    MIGRATE_WRESTLER_DATA = 7010,
    FUSE_WRESTLER = 7011,
    HEAL_WRESTLER_BATCH = 7012,
    GET_OFFERS = 7050,
    STORE_OFFER_STATE = 7051,
    RESET_OFFER_STATE = 7052,
    START_MATCH = 8000,
    END_MATCH = 8001,
    RESURRECT = 8002,
    INVENTORY_UPDATE_PARTIAL = 9000,
    INVENTORY_UPDATE_FULL = 9001,
    UPDATE_HEALTHPACK_TIMESTAMP = 9002,
    UPDATE_TICKET_TIMESTAMP = 9003,
    MISSION_PROGRESS = 10000,
    GET_MISSIONS = 10010,
    DUMP_MISSION = 10020,
    RUSH_MISSION = 10030,
    CLAIM_MISSION = 10040,
    CLAIM_MISSION_GRAB_BAG = 10050,
    GET_FACTION_FEUD = 11000,
    SAVE_FEUD_ROSTER = 11010,
    DELETE_FEUD_ROSTER = 11020,
    GET_FEUD_ROSTERS = 11030,
    JOIN_FEUD_MATCHMAKER = 11040,
    FEUD_MATCH_FOUND = 11050,
    NO_FEUD_MATCH_FOUND = 11060,
    GET_FEUD_LEADERBOARD = 11070,
    JOIN_TEAM = 11080,
    LEAVE_TEAM = 11090,
    UPDATE_TEAM = 11100,
    GET_CURRENT_TEAM = 11110,
    FF_CLAIM_OPPONENT = 11120,
    FF_CLAIM_OPPONENT_BROADCAST = 11130,
    FF_MATCH_RESULT_BROADCAST = 11131,
    FF_RELEASE_OPPONENT = 11140,
    FF_RELEASE_OPPONENT_BROADCAST = 11150,
    FF_GET_TEAM_DATA = 11160,
    GET_BRAWL_PROGRESS = 11170,
    FF_GET_INDIVIDUAL_ROSTER = 11180,
    FF_GET_PENDING_TEAM_DATA = 11190,
    FF_GET_USER_LEADERBOARD = 11200,
    TEAM_JOINED_MATCHMAKER = 11210,
    FF_END_BRAWL = 11220,
    FF_END_BRAWL_BROADCAST = 11230,
    FF_GET_FEUD_STATE = 11240,
    FF_END_MATCH_BROADCAST = 11250,
    /// <summary>
    /// Declared last but valued 7020, between MIGRATE_WRESTLER_DATA and FUSE_WRESTLER; only the
    /// number matters for comparisons and casts.
    /// </summary>
    UPDATE_TRAINERS = 7020,
    GET_USER_DATA = 20000
}

/// <summary>
/// Load and LoadLocalJson return IEnumerator, so calling them only creates the iterator; nothing
/// runs until the caller steps it with MoveNext, directly or through a coroutine runner.
/// </summary>
public interface IDataManager
{
    /// <summary>
    /// Has a setter as well as a getter, so code outside an implementation can change this flag.
    /// </summary>
    bool IsLoaded { get; set; }
    IEnumerator Load();
    IEnumerator LoadLocalJson();
    void Unload();
    float GetLoadProgress();
}

/// <summary>
/// Serialize writes the notice into a dictionary the caller supplies, and Deserialize reads one
/// back; ID is settable so it can be restored that way.
/// </summary>
public interface IGameNotice
{
    string ID { get; set; }
    void PopulateAndStart();
    void GiveReward();
    void Serialize(Dictionary<string, object> dict);
    void Deserialize(Dictionary<string, object> dict);
}

/// <summary>
/// Unlike IGameNotice, ID here has no setter, so it can only come from the implementation, for
/// example while Populate reads the dictionary.
/// </summary>
public interface ILoadableData
{
    string ID { get; }
    void Populate(Dictionary<string, object> dict);
}

public interface ITimeOutDelegate
{
    void InitGuideText();
    void OnShowGuideText(bool firstTime, bool isRevealSuperStar);
    void OnHideGuideText();
}

/// <summary>
/// Every query is keyed by a tab screen prefab name string; CanTabBeOpened and CanTabBeClosed
/// return bools for the caller to act on.
/// </summary>
public interface IUITabController
{
    UIScreen.ScreenInfo GetScreenInfo(string tabScreenPrefabName);
    bool CanTabBeOpened(string tabScreenPrefabName);
    bool CanTabBeClosed(string tabScreenPrefabName);
    /// <summary>
    /// OnTabChangeStart and OnTabChanged form a start/finish pair around a tab switch.
    /// </summary>
    void OnTabChangeStart();
    void OnTabChanged();
}

public enum InputAllowDirection
{
    both,
    y_plus,
    y_minus
}

/// <summary>
/// Empty is 0, so default(InventoryItemType) is Empty, while None is the separate value 8.
/// </summary>
public enum InventoryItemType
{
    Empty,
    Poster,
    Badge,
    Token,
    Currency,
    XP,
    LootGem,
    Skin,
    None
}

public enum InventoryType
{
    Loot,
    Posters,
    Tokens,
    Consumables
}

public enum LeaderboardTileMode
{
    Leaderboard,
    TopPlayers,
    FeudFaction,
    FeudMember
}

/// <summary>
/// Values are Ghosting 0, Anamorphic 1, Combined 2.
/// </summary>
public enum LensflareStyle34
{
    Ghosting,
    Anamorphic,
    Combined
}

public enum Link_Bonus_Types
{
    Damage,
    Health,
    ColorDamage,
    ChanceToRegainHealth,
    ExtraMP,
    AbilityCostReduce,
    TagCounterReduce,
    PinBarMovementModifier
}

public enum Link_Category
{
    TimedEvent,
    Historic,
    TagTeam,
    Allies,
    Family,
    Country,
    Stables,
    Brand,
    Era,
    Feuds,
    Boost
}

public enum MapNodeType
{
    Reward,
    Quest,
    None
}

public enum MapPathType
{
    Main,
    Sub1,
    Sub2,
    Sub3,
    Sub4,
    Sub5
}

/// <summary>
/// Values follow declaration order: Locked 0, Unlocked 1, UnlockedCantPlay 2, Completed 3.
/// </summary>
public enum MapProgression
{
    Locked,
    Unlocked,
    UnlockedCantPlay,
    Completed
}

public enum MatchMakeTileMode
{
    OffensiveSSPlayer,
    MatchMakingPlayer,
    MatchMakingOpponent
}

/// <summary>
/// Members number from None = 0 up to FightCardHub = 99, so Menu_Count is 100, the number of
/// members before it. Inserting a member above it shifts every later value and the count.
/// </summary>
public enum MenuType
{
    None,
    Home,
    FightModal,
    Roster,
    Poster,
    Gacha,
    Alliance,
    More,
    Stats,
    Moves,
    Train,
    Move_Upgrade,
    QuestLevelMenu,
    QuestMap,
    Prep,
    Chat,
    Store,
    News,
    Main,
    Poster_Info,
    PVPHub,
    PVPOffensiveSS,
    PVPMultiplayerMatchMaking,
    PVPLeaderboardReward,
    PVPLeaderboard,
    PVPTopPlayers,
    PVPMilestoneReward,
    PVPBattleLog,
    PVPDefensiveSS,
    PVELeague,
    PVEMap,
    PVEVSScreen,
    Wrestler_Evo,
    RosterTile,
    No_Alliance,
    Alliance_Search,
    Alliance_Create,
    Alliance_Main,
    Alliance_ChooseLogo,
    Alliance_ChooseBoost,
    Alliance_BottomMenu,
    Alliance_Roster,
    Alliance_BattleLog,
    Alliance_Chat,
    Alliance_Settings,
    Alliance_Top,
    WrestlerSelectBanner,
    Move_Upgrade_PvE,
    Move_Upgrade_PvP,
    PVPVSScreen,
    Roster_View,
    Poster_Detail,
    Sort_RosterInFullView,
    Sort_Poster,
    Sort_RosterInBanner,
    Facebook_Connect,
    Move_Upgrade_OffensiveSS,
    Move_Management,
    Move_Management_PvE,
    Move_Management_PvP,
    Move_Management_OffensiveSS,
    Move_Management_DefensiveSS,
    Move_Upgrade_DefensiveSS,
    Mailbox,
    Alliance_ChooseLogo_FromAllianceCreate,
    Alliance_Chat_InBottomMenu,
    Alliance_Chat_World_InBottomMenu,
    Alliance_Chat_Alliance_InBottomMenu,
    Alliance_Chat_Private_InBottomMenu,
    Alliance_Chat_Room_InBottomMenu,
    MailboxViewMessage,
    MailboxRewardEarned,
    PVECircuitSelect,
    PVECircuitSelect_Missions,
    PVETourSelect,
    PVETourSelect_Missions,
    PVECylinderMap,
    PVECylinderMap_Missions,
    Gacha_Result,
    PVEVSScreen_Mission,
    Move_Management_PvE_Mission,
    Move_Upgrade_PvE_Mission,
    Blocked_Users,
    PVECylinderMap_Mission_NoTour,
    PVEVSScreen_Mission_NoTour,
    Move_Management_PvE_Mission_NoTour,
    Move_Upgrade_PvE_Mission_NoTour,
    Roster_Default,
    Roster_SS,
    Roster_SS_Detail,
    Roster_Move_Default,
    Roster_Move_Equip,
    Roster_Move_Upgrade,
    Inventory,
    Missions,
    RBEEvent,
    RBEEvent_Detail,
    RBEEvent_Rewards,
    FightCard,
    FightCardHub,
    Menu_Count
}

/// <summary>
/// Receives a success flag plus a string-keyed dictionary payload.
/// </summary>
public delegate void MessageCallback(bool success, Dictionary<string, object> dict);

public enum MissionType
{
    Victory,
    SS_Levelup,
    Loot,
    UseItem,
    Enhance,
    Moves,
    Moves_Levelup,
    Posters,
    FactionJoin,
    FactionBeg,
    FactionHelp,
    Talent,
    Rarity
}

public enum MoveCardType
{
    Equip,
    Innate,
    DisplayOnly,
    BattleCard,
    Manage,
    PrepDisplay,
    Upgrade,
}

/// <summary>
/// Values follow declaration order from NORMAL = 0 to LEFT = 3.
/// </summary>
[Serializable]
public enum MovePointType
{
    NORMAL,
    CENTER,
    RIGHT,
    LEFT
}

/// <summary>
/// None is -1, so default(OfferTypeEnum) is Standard (0), not None.
/// </summary>
public enum OfferTypeEnum
{
    None = -1,
    Standard = 0,
    CashContract = 1,
    HardCurrency = 2
}

/// <summary>
/// OnCompleteCallback and ResponseCallback below have the same parameterless void shape but are
/// distinct delegate types, so one cannot be passed where the other is expected without wrapping.
/// </summary>
public delegate void OnCompleteCallback();

public enum OpenGachaMode
{
    X1,
    X2_TO_X9,
    X10_AND_MORE,
    STEP_UP_GACHA,
}

public interface OpenSingleGachaControllerDelegate
{
    void OnShowOKButton();
}

public enum PanelFromEnum
{
    None,
    PVE,
    PVP_OffensiveSS,
    PVP_DefensiveSS,
    FightCard
}

/// <summary>
/// The numbers in the names are not the values. Members count from 0, so
/// (int)PinMeterNotchCountType.Notches_21 is 2 and Notches_51 is 9; getting the notch count needs a
/// mapping, not a cast.
/// </summary>
public enum PinMeterNotchCountType
{
    Notches_9,
    Notches_11,
    Notches_21,
    Notches_23,
    Notches_25,
    Notches_27,
    Notches_29,
    Notches_31,
    Notches_41,
    Notches_51
}

public enum PlayerTypeEnum
{
    User,
    Opponent
}

public enum PortraitShowStatus
{
    Show,
    Hide,
    Stay,
    Selected
}

public enum PosterTileMode
{
    Recruit,
    DisplayOnly,
    Swap,
    PostMatch,
    MoveUpgrade,
    RecruitFromGachaList,
    PosterReveal
}

public enum PosterUsageType
{
    New,
    Fuse,
    TP,
    None
}

public enum PrepType
{
    Match_1v1,
    Match_1v1v1,
    Match_1v3,
    Match_2v2,
    Match_3v3
}

public enum ProtoGemEnum
{
    None,
    Attack,
    Heal,
    Red,
    Blue,
    Green,
    Yellow,
    Purple
}

public enum QuestAvailabilityType
{
    Always,
    Weekly,
    Monthly,
    Date,
    Unset
}

public enum QuestBonusType
{
    None,
    ReducedStamina,
    BonusXp,
    BonusSoftCurrencyQuantity,
    BonusCreatureDrop,
    BonusEvoMaterialDrop,
    BonusCardDrop,
    BonusSocialCurrencyDrop
}

/// <summary>
/// Count equals 7 because Main through FightCard take 0 to 6, so it can size arrays indexed by
/// quest line.
/// </summary>
public enum QuestLineEnum
{
    Main,
    Special,
    Event,
    Recurrent,
    Daily,
    Tutorial,
    FightCard,
    Count
}

/// <summary>
/// RBEBoardType and RBEPanelMode share numbering, Milestone 0 and Leaderboard 1, so an int cast
/// between them keeps the matching name.
/// </summary>
public enum RBEBoardType
{
    Milestone,
    Leaderboard
}

public enum RBEEventType
{
    Individual,
    Faction
}

public enum RBEPanelMode
{
    Milestone,
    Leaderboard
}

/// <summary>
/// A value type, so assigning or passing it copies both fields. Its default has TokenID null and
/// Amount 0.
/// </summary>
public struct RequiredTokenInfo
{
    public string TokenID;
    public int Amount;
}

public delegate void ResponseCallback();

public enum RewardTileMode
{
    Currency,
    Looted,
    PrepDisplay,
    LootGemCounter,
    PostMatchRankPoint,
    PostMatchFamePoint,
    BattleComplete,
}

public enum RopeAnimToCornerTrigger
{
    TbucklePBomb,
    StingerSplash,
    MultiCornerClotheslines,
    CornerRunHipAttack,
    CornerRunKneeStrike,
    SoupBones,
    BroncoBuster,
    HelluvaKick,
    StinkFace
}

public enum RopeAnimTrigger
{
    RunLegDrop,
    BigBoot,
    SitOutHipToss,
    HighKnee,
    Backflip,
    FlyingKnee,
    FlyingClothesline,
    LeapShoulderBlock,
    RbndClothesline,
    MultiClotheslines,
    RopeElevDDT,
    StunGun,
    SnakeEyes,
    VeryEuroUpper,
    LouTheszPress,
    DiamondMine,
    RunningClothesline,
    Flapjack,
    TrueBackBodyDrop,
    PopUpPowerbomb,
    ScissorKick,
    DivingCrossBody,
    DivingClothesline,
    SpringboardStunner,
    DivingDDT,
    Moonsault2DDT,
    HandspringBFTornDDT,
    RunningKneeLift,
    Throwback,
    Crossbody,
    ShoulderBlock,
    FlyingForearmSmash,
    MissileDropKick,
    LeapfrogGuillotine,
    DiamondDream,
    RunningDropkick,
    ScoopPowerslam,
    DoubleAxeHandle,
    ClashOfTheTitus,
    ETrain,
    Testify,
    BubbaCutter,
    DivingDoubleFootstomp,
    HandspringBackElbow,
    SpinningSpinebuster,
    RisingSun,
    SpringboardCrossbody,
    BackElbowSmash,
    DivingHammerFist,
    TiltAWhirlBackbreaker,
    VoodooDriver,
    SnapScoopPowerslam,
    Gen_SpringboardCrossbody,
    BigBossSlam,
    FlyingClothesline_IRS,
    JumpYakuzaKick,
    Washface,
    STJoe,
    CCSenzuigiri,
    CannonBall,
    RocketKick,
    SpinSpinebuster,
    Coast2Coast,
    BWyatt_Clothesline,
    CrossBodyForearm,
    ClotheslineFromHell,
    RoodeBomb,
    RopeKickThroat,
    AngledBlockbuster
}

public enum RosterControllerType
{
    SS,
    Cam,
    Rope
}

public enum SSLinkCategory
{
    TagTeam,
    Family,
    Country,
    Stable,
    Brand,
    Era,
    NoLink
}

public enum ScriptTriggerType
{
    None,
    Ability,
    PassiveAbility,
    Countdown,
    Trap,
    Consumable
}

/// <summary>
/// Values are single bits (1, 2, 4, 8), and All is 15, the bitwise OR of all four. A check such as
/// (location &amp; SidebarLinkLocation.Map) != 0 is therefore true for Map and for All, and false
/// for Home (1 &amp; 4 = 0).
/// </summary>
public enum SidebarLinkLocation
{
    Home = 1,
    Home2 = 2,
    Map = 4,
    Superstar = 8,
    All = 15
}

/// <summary>
/// None is -1, so default(SidebarLinkType) is Offer (0). All here is the ordinary value 4, not a
/// bit combination as in SidebarLinkLocation.
/// </summary>
public enum SidebarLinkType
{
    None = -1,
    Offer = 0,
    CashContract = 1,
    RewardedVideo = 2,
    NonOffer = 3,
    All = 4
}

/// <summary>
/// Starts at 1, so default(SkinRarity) is 0, which names no member; Rare (3) compares greater than
/// Common (1).
/// </summary>
public enum SkinRarity
{
    Common = 1,
    Uncommon = 2,
    Rare = 3
}

public enum SkinStackType
{
    Locked,
    New,
    None
}

public enum SortType
{
    Alphabetical,
    Amount
}

/// <summary>
/// Members run from Talent = 0 to SellValue = 28, so Count is 29.
/// </summary>
public enum SortTypeEnum
{
    Talent,
    Level,
    GemFocus,
    Rarity,
    Alphabetical,
    Era,
    Newest,
    MaxLevel,
    CollectionID,
    Trainer,
    Skin,
    WrestlerGroup,
    Favorites,
    InUse,
    HP,
    ATK,
    RCV,
    LCK,
    PWR,
    AGI,
    TEC,
    RES,
    CHT,
    SlotShape,
    WrestlerToRecruit,
    AbilityColor,
    TrainingPoint,
    TrainingPointForMoveUpgrade,
    SellValue,
    Count
}

/// <summary>
/// None is 0, so default(SpecialMatchType) is None, and match kinds start at Single = 1.
/// </summary>
public enum SpecialMatchType
{
    None,
    Single,
    TagTeam,
    TripleThreat,
    FatalFourWay,
    SixMenTagMatch,
    Ladder,
    IronMan,
    Gauntlet,
    IQuit,
    CageMatch,
    Hardcore,
    CPUAbilitiesOnly
}

/// <summary>
/// As in SpecialMatchType, None is 0 and is therefore the default.
/// </summary>
public enum SpecialSubMatchType
{
    None,
    Survival,
    AlternateGemRate,
    GemModSpawn
}
