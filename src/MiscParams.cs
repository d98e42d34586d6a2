/*
 * Holds the game's miscellaneous tuning values, read from a table of Parameter/Value rows at the
 * path given to the lazily created singleton. ParseRows first puts every row into a name-to-value
 * dictionary, then copies each known row into a typed field or static property, using a coded
 * default when the row is missing. Most public accessors are static, so callers need no reference.
 * Some of them read instance fields through Instance, while others are static auto-properties that
 * keep whatever the latest load gave them. Helper methods build on the parsed tables: per-rarity
 * resurrection and injury costs, trainer-slot locks based on a combined rarity-and-tier value, and
 * whether a league's difficulty is open for its quest line.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The row type given to the generic manager is DummyData. This class reads its rows as raw
/// string-keyed dictionaries in the ParseRows override.
/// </summary>
public class MiscParams : DataManager<DummyData>
{
    #region Data Members

    /// <summary>
    /// ParseRows fills the wrestler inventory size and pricing values from rows of the same names,
    /// and each defaults to 1 when its row is missing.
    /// </summary>
    private int _StartingWrestlerInventorySpace;
    private int _MaxWrestlerInventorySpace;
    private int _InventorySpacePurchaseCost;
    private int _WrestlerInventorySpacePerPurchase;
    private int _WrestlerInventoryCostIncrement;

    /// <summary>
    /// The poster inventory values also default to 1 each. They are kept apart from the wrestler
    /// values, so changing one set leaves the other alone.
    /// </summary>
    private int _StartingPosterInventorySpace;
    private int _MaxPosterInventorySpace;
    private int _PosterInventorySpacePerPurchase;
    private int _PosterInventoryCostIncrement;

    /// <summary>
    /// Loadout, revive and stamina values default to 1 when their rows are missing. The quest
    /// preview and expiry hours default to 0, ForceDisableDebug to false and HealthBarMult to 1.
    /// </summary>
    private int _StartingLoadoutCount;
    private int _ReviveCost;
    private int _SecondsPerStaminaPVE;
    private int _StaminaRefillCostPVE;
    private int _StartingStaminaPointPVE;
    private int _SecondsPerStaminaPVP;
    private int _StaminaRefillCostPVP;
    private int _MaxPVPStamina;
    private int _PVPStaminaCostPerMatch;
    private bool _ForceDisableDebug;
    private float _HealthBarMult;
    private int _SpecialQuestPreviewDays;
    private int _SpecialQuestPreviewHours;
    private int _DailyPvEQuestPreviewHours;
    private int _SpecialQuestExpiredHours;
    
    /// <summary>
    /// Talent scaling defaults: the addition is 0, both multipliers are 1, and the injured-state
    /// recovery modifier is 3.
    /// </summary>
    private int _TalentStatsAbilityAddition;
    private float _TalentStatsAbilityMultiplier;
    private float _TalentBadgesModifier;
    private float _InjuredStateRecoveryModifier;
   
    private int _PVPCostToFindNewMatch;

    /// <summary>
    /// Health pack bank defaults are a replenish rate of 30, a max of 5, a min of 5, a cost of 1, 5
    /// per purchase and a ratio of 0.5.
    /// </summary>
    private int _HealthPackReplenishRate;
    private int _HealthPackBankMax;
    private int _HealthPackBankMin;
    private int _HealthPackBankCost;
    private int _HealthPackBankPerPurchase;
    private float _HealthPackBankRatio;

    /// <summary>
    /// Defaults to 12000 when the AllianceCreateCost row is missing.
    /// </summary>
    private int _AllianceCreateCost;

    /// <summary>
    /// All PVP fame values default to 0, so a table without these rows grants and removes no fame
    /// through them.
    /// </summary>
    private int _PVPFameForVictory;
    private int _PVPFameBonusWinStreak;
    private int _PVPFameForLostPerPin;
    private int _PVPStarCountThresholdForTurnCount;

    private int _PVE_OnboardingCarousel_DeleteLevel;

    private int _MissionRushCost;

    /// <summary>
    /// Each array has three entries. Index 0 comes from the One...PVP rows, index 1 from the Two...
    /// rows and index 2 from the Three... rows, and each defaults to 0.
    /// </summary>
    private int[] _PVPFameDropBonuses = new int[3];
    private int[] _PVPFameDropReq = new int[3];
    /// <summary>
    /// Each sell value is stored as the row's whole-number percent divided by 100, so a row value
    /// of 25 becomes 0.25 and a missing row becomes 0.
    /// </summary>
    private float _SellPercentageofXP;
    private float _SellPercentageofTP;
    private float _SellPercentageOfTP1Star;
    private float _SellPercentageOfTP2Star;
    private float _SellPercentageOfTP3Star;
    private float _SellPercentageOfTP4Star;
    private float _SellPercentageOfTP5Star;
    private int _TPSoftValue;
    
    /// <summary>
    /// The respawn minutes default to 0 and the currency names to an empty string.
    /// </summary>
    private int _DailyGachaRespawnMin;
    private string _DailyGachaCurrencyName;
    private int _DailyBagRespawnMin;
    private string _DailyBagCurrencyName;
    /// <summary>
    /// Defaults to 10 seconds when the row is missing.
    /// </summary>
    private int _InternetConnectionWaitSec;
    private string _SurveyURL;

    /// <summary>
    /// Both starting currency amounts default to 0.
    /// </summary>
    private int _StartingAmountHardCurrency;
    private int _StartingAmountSoftCurrency;

    /// <summary>
    /// All damage thresholds, damage multipliers and pin values default to 0 when their rows are
    /// missing.
    /// </summary>
    private float _LowHealthDamageMultiplierThreshold;
    private float _MedHealthDamageMultiplierThreshold;
    private float _HighHealthDamageMultiplierThreshold;
    private float _DamageMultiplierLowHealth;
    private float _DamageMultiplierMedHealth;
    private float _DamageMultiplierHighHealth;
    private int _PinBarMovementMultiplierNoHealth;
    private int _PinBlocks;

    /// <summary>
    /// Every Parameter/Value row of the table, for values read by name.
    /// </summary>
    private Dictionary<string, object> _Params = new Dictionary<string, object>();

    /// <summary>
    /// The named row's value as a whole number, or defaultValue when the table has no such row.
    /// </summary>
    public static int GetInt(string name, int defaultValue)
    {
        // Reads the dictionary built by the most recent non-empty ParseRows. Before any load this
        // is the empty dictionary set at construction, so every name gets its default.
        return TFUtils.LoadInt(Instance._Params, name, defaultValue);
    }

    // GemStore Related
    private int _WrestlerRarityMax;

    /// <summary>
    /// Loaded from the MoveRevealRarityMax row, with a default of 5. The row name differs from the
    /// field name, so renaming one does not rename the other.
    /// </summary>
    private int _AbilityRevealRarityMax;

    /// <summary>
    /// Defaults to 150 when the XPRatio row is missing.
    /// </summary>
    private int _XPRatio;

    private string _NoTP_SellItem_ID;
    private string _NoToken_SellItem_ID;
    /// <summary>
    /// Loaded from the HelpCount row, with a default of 0.
    /// </summary>
    private int _HealRequestSlotCount;
    
    /// <summary>
    /// Per-rarity tables that ParseRows sizes to WrestlerRarityMax. Entry i belongs to rarity i +
    /// 1, so rarity 3 reads index 2. A missing cost row holds int.MaxValue, and a missing
    /// injury-time row holds 10000.
    /// </summary>
    private int[] _ResurrectCost;
    private int[] _ResurrectCostIncrease;
    private int[] _InjuryRecoveryCost;
    private int[] _InjuryMinute;
    /// <summary>
    /// Both default to 10 when their rows are missing.
    /// </summary>
    private int _SpecialPVEUnlockPlayerLevel;
    private int _TPTransferPercentage;
    
    /// <summary>
    /// Thirty entries are allocated, and ParseRows fills indices 0 to 14 with three per star count
    /// in Bronze, Silver, Gold order. The index is (stars - 1) * 3 + tier position, so 4-star
    /// Silver is index 10. The other entries stay 0.
    /// </summary>
    private int[] _AbilityLevelCapByTier = new int[30];

    /// <summary>
    /// The asset URL and the carousel ID both default to an empty string.
    /// </summary>
    private string _OTAAssetbaseURL;
    private string _PVE_OnboardingCarousel_CarouselID;

    // GrabBags
    private string _GrabBagID_TP_Upsell_Default;
    private string _GrabBagID_Token_Upsell_Default;
    /// <summary>
    /// One entry per GemType member. Entries are written at the index that
    /// SharedSpritesHolder.GetGemTypeIndex gives for each colour, and any entry not written stays
    /// null.
    /// </summary>
    private string[] _GrabBagID_TP_Upsell;
    private string[] _GrabBagID_Token_Upsell;

    /// <summary>
    /// Defaults to Consumables_Bag_High.
    /// </summary>
    private string _GrabBagUpSell_Consumable;

    /// <summary>
    /// Set once per load from the TicketRestoreDate row. The public getter moves it forward a week
    /// when it has passed, but it never writes the moved date back here.
    /// </summary>
    private DateTime _FightCardTicketRestoreDate;

    /// <summary>
    /// The join block defaults to 1440 minutes. DurationAsOnline comes from the
    /// PlayerHeartbeatDurationAsOnline row with a default of 300, and the share block defaults to
    /// 10 minutes.
    /// </summary>
    private int _FactionJoinRequestBlockMin;
    private int _DurationAsOnline;
    private int _TrainerBuildShareBlockMin;
    private int _MaxLevelUpCap;

    /// <summary>
    /// Filled from the comma-separated TBoost_ID_List row, with spaces trimmed from each entry.
    /// </summary>
    private string[] _LT_Boost_ID_List_In_Roster;

    /// <summary>
    /// Loaded from the FW_AILevel row, with a default of 0.
    /// </summary>
    private int _FactionFeudAILevel;
    
    /// <summary>
    /// Three entries loaded from FW_LootBoxHealBonus_1 to _3, with defaults of 2, 3 and 5.
    /// </summary>
    private int[] _LootBoxHealBonus = new int[3];

    /// <summary>
    /// Parallel static arrays sized to TrainerSlotsMax. Index i holds the minimum rarity and tier
    /// parsed from the TrainerSlot{i+1} row. Every load replaces both arrays together, so their
    /// lengths always match TrainerSlotsMax.
    /// </summary>
    private static int[] TrainerSlotRarity;
    private static WrestlerTier[] TrainerSlotTier;
    #endregion
    #region Static Properties
    /// <summary>
    /// ParseRows sets these static auto-properties. The auto charge-up pair is assigned only when
    /// its feature version is at least 1. Otherwise it keeps its earlier values, which are 0 and
    /// false before any load.
    /// </summary>
    public static int AutoAbilityChargeUpAmount
    {
        get; private set;
    }
    public static bool AutoAbilityChargeUpFinisherOnly
    {
        get; private set;
    }
    /// <summary>
    /// Like the charge-up pair, the health countdown pair is assigned only when its feature version
    /// is at least 1. When assigned, the defaults are 0 percent and 10 gems.
    /// </summary>
    public static int HealthCountdownPercentage
    {
        get;private set;
    }
    public static int HealthCountdownMaxLootGems
    {
        get; private set;
    }
    public static float BattlePrepTalentWarning
    {
        get; private set;
    }
    public static float BattlePrepHealthWarning
    {
        get; private set;
    }
    /// <summary>
    /// Loaded from rows whose names start with a digit (1StarHPReq, 2StarHPReq, 3StarHPReq), each
    /// with a default of 0.
    /// </summary>
    public static int OneStarHPReq
    {
        get; private set;
    }
    public static int TwoStarHPReq
    {
        get; private set;
    }
    public static int ThreeStarHPReq
    {
        get; private set;
    }
    /// <summary>
    /// Defaults to 4000, and HealthPackRemoveInjuryCost defaults to 1.
    /// </summary>
    public static int HealthPackHealAmount
    {
        get; private set;
    }
    public static int HealthPackRemoveInjuryCost
    {
        get; private set;
    }
    public static string[] LT_Boost_ID_List_In_Roster
    {
        get
        {
            // Returns the stored array itself, so a change a caller makes to an entry is seen by
            // every later reader until the next load.
            return Instance._LT_Boost_ID_List_In_Roster;
        }
    }

    // Fight Card
    public static float FightCardLowestTalentMod
    {
        // Defaults to 0.9, and FightCardModifierAdjustment defaults to 0.05.
        get; private set;
    }

    public static float FightCardModifierAdjustment
    {
        get; private set;
    }

    public static DateTime FightCardTicketRestoreDate
    {
        get
        {
            // The check uses whole Unix seconds against TFUtils.ServerTimeUtc, not local device
            // time.
            DateTime restoreDateTime = Instance._FightCardTicketRestoreDate;

            uint now = TFUtils.ServerTimeUtc.UnixTimestamp();
            uint restoreTimeStamp = restoreDateTime.UnixTimestamp();

            // if the ticket restore date was passed, move the date to next week
            if(restoreTimeStamp <= now)
            {
                // Seven days are added once, and the moved value is returned without being stored.
                // Each read therefore starts again from the loaded date. Because the test is less
                // than or equal, a date exactly equal to now also moves forward.
                restoreDateTime = restoreDateTime.AddDays(7);
            }

            return restoreDateTime;
        }
        private set
        {
            // Writes through Instance, so the singleton is created here if it does not exist yet.
            // Only ParseRows calls this setter.
            Instance._FightCardTicketRestoreDate = value;
        }
    }

    /// <summary>
    /// Assigned only when the FightCardTicketMin row parses as an integer. Otherwise the earlier
    /// value stays, which is 0 before any load. FightCardTicketMax follows the same rule.
    /// </summary>
    public static int FightCardTicketMin
    {
        get; private set;
    }

    public static int FightCardTicketMax
    {
        get; private set;
    }

    // HP RECOVERY SCALING
    public static bool HPRecoveryScalingWithHP
    {
        // Defaults to false. ConsumableUsageLimitPerType defaults to 10, and
        // SidebarLinksAdsPreferred defaults to false.
        get; private set;
    }

    public static int ConsumableUsageLimitPerType
    {
        get; private set;
    }

    public static bool SidebarLinksAdsPreferred
    {
        get; private set;
    }
    /// <summary>
    /// Parsed from a GemModifier name, with Injured as the default. The two parameters below come
    /// from AbilityData.ParseValData applied to their rows' text.
    /// </summary>
    public static GemModifier GenericSubmissionDefaultReplacementGemModifier
    {
        get; private set;
    }
    public static object GenericSubmissionDefaultReplacementGemModifierParam1
    {
        get; private set;
    }
    public static object GenericSubmissionDefaultReplacementGemModifierParam2
    {
        get; private set;
    }

    /// <summary>
    /// Trainer Build - configurable number of Trainer Slot
    /// </summary>
    public static int TrainerSlotsMax
    {
        // Defaults to 0. It sets the length of the trainer-slot arrays and the bound for slot
        // indices.
        get; private set;
    }

    /// <summary>
    /// A slot is locked when the wrestler's combined rarity-tier value is below the slot's minimum.
    /// While the dev trainer flag is off, every slot reports unlocked. When at least one slot
    /// exists, a negative index is clamped to 0 and an index past the end to the last slot, so any
    /// index checks a real slot.
    /// </summary>
    public static bool IsTrainerSlotLockedForWrestler(int slotIndex, WrestlerData data)
    {
        if (!Singleton<UIManager>.Instance.DevTrainer_Active)
        {
            return false;
        }

        // checking whitelist
        if (slotIndex < 0)
        {
            slotIndex = 0;
        }
        else if (TrainerSlotsMax <= slotIndex)
        {
            slotIndex = TrainerSlotsMax - 1;
        }

        int minRarityTier = 0;

        if (slotIndex < TrainerSlotsMax)
        {
            minRarityTier = WrestlerDataManager.TierRarityToInt(TrainerSlotRarity[slotIndex], TrainerSlotTier[slotIndex]);
        }

        // The test is strictly below. A wrestler whose value equals the slot's minimum can use the
        // slot.
        return data.TierRarityToInt() < minRarityTier;
    }

    /// <summary>
    /// Counts how many of slot indices 0, 1 and 2 are unlocked, using the same lock test, so the
    /// result is 0 to 3. While the dev trainer flag is off it returns 0, even though the lock test
    /// reports every slot unlocked in that state.
    /// </summary>
    public static int GetTrainerSlotCountForWrestler(WrestlerData data)
    {
        if(!Singleton<UIManager>.Instance.DevTrainer_Active)
        {
            return 0;
        }

        int count = 0;

        if(!IsTrainerSlotLockedForWrestler(0, data))
        {
            count++;
        }

        if (!IsTrainerSlotLockedForWrestler(1, data))
        {
            count++;
        }

        if (!IsTrainerSlotLockedForWrestler(2, data))
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Finds the first rarity and tier in loop order that would unlock at least trainer_count
    /// slots. For rarity 1 to WrestlerRarityMax, and each tier from Bronze to Gold, it counts the
    /// slots whose minimum value is at or below that pair's value. It returns true with the first
    /// pair that reaches the count.
    /// </summary>
    public static bool GetRarityForRequiredTrainerCount(int trainer_count, out int _rarity, out WrestlerTier _tier)
    {
        // max value
        _rarity = WrestlerRarityMax;
        // If no pair reaches the count, for example when trainer_count is larger than the number
        // of slots, the method returns false and these maximum values stay in the outputs.
        _tier = WrestlerTier.Gold;

        // convert trainer count back to rarity and tier
        for (int i = 1; i <= WrestlerRarityMax; i++)
        {
            // Tiers are stepped through by their underlying enum values from Bronze up to Gold.
            for (int j = (int)WrestlerTier.Bronze; j <= (int)WrestlerTier.Gold; j++)
            {
                int trainercount = 0;
                for (int k = 0; k < TrainerSlotRarity.Length; k++)
                {
                    int wrestlerRarityTier = WrestlerDataManager.TierRarityToInt(TrainerSlotRarity[k], TrainerSlotTier[k]);
                    int checkingRarityTier = WrestlerDataManager.TierRarityToInt(i, (WrestlerTier)j);
                    if (wrestlerRarityTier <= checkingRarityTier)
                    {
                        trainercount++;
                    }
                }

                // With a trainer_count of 0, the first pair (rarity 1, Bronze) already passes, so
                // it is returned at once.
                if (trainercount >= trainer_count)
                {
                    _rarity = i;
                    _tier = (WrestlerTier)j;
                    return true;
                }
            }
        }

        return false;
    }

    // need blueprint to be loaded.
    public static void GetTrainerSlotRequirement(int slotIndex, out int rarity, out WrestlerTier tier)
    {
        // These outputs stay as they are while the dev trainer flag is off. Otherwise the clamped
        // slot's parsed rarity and tier replace them.
        rarity = 1;
        tier = WrestlerTier.Bronze;

        // dev preview is not enabled
        if (!Singleton<UIManager>.Instance.DevTrainer_Active)
        {
            return;
        }

        // checking whitelist
        if (slotIndex < 0)
        {
            slotIndex = 0;
        }
        else if (TrainerSlotsMax <= slotIndex)
        {
            slotIndex = TrainerSlotsMax - 1;
        }

        // This maximum is the fallback, and it is used only if the clamped index is not below
        // TrainerSlotsMax.
        rarity = WrestlerRarityMax;
        tier = WrestlerTier.Gold;
        if (slotIndex < TrainerSlotsMax)
        {
            rarity = TrainerSlotRarity[slotIndex];
            tier = TrainerSlotTier[slotIndex];
        }
        return;
    }
    /// <summary>
    /// Defaults to true when the AllowFacebookConnect row is missing.
    /// </summary>
    public static bool AllowFacebookConnect
    {
        get; private set;
    }

    public static int StartingWrestlerInventorySpace
    {
        get { return Instance._StartingWrestlerInventorySpace; }
    }
    public static int MaxWrestlerInventorySpace
    {
        get { return Instance._MaxWrestlerInventorySpace; }
    }

    public static int InventorySpacePurchaseCost { 
        get { return Instance._InventorySpacePurchaseCost; } 
    }

    /// <summary>
    /// Returns the wrestler per-purchase amount. Posters have their own value in
    /// PosterInventorySpacePerPurchase.
    /// </summary>
    public static int InventorySpacePerPurchase
    {
        get { return Instance._WrestlerInventorySpacePerPurchase; }
    }

    public static int WrestlerInventoryCostIncrement
    {
        get { return Instance._WrestlerInventoryCostIncrement; }
    }

    public static int StartingPosterInventorySpace
    {
        get { return Instance._StartingPosterInventorySpace; }
    }

    public static int MaxPosterInventorySpace
    {
        get { return Instance._MaxPosterInventorySpace; }
    }

    public static int PosterInventorySpacePerPurchase
    {
        get { return Instance._PosterInventorySpacePerPurchase; }
    }

    public static int PosterInventoryCostIncrement
    {
        get { return Instance._PosterInventoryCostIncrement; }
    }

    public static int StartingLoadoutCount
    {
        get { return Instance._StartingLoadoutCount; }
    }
    public static int ReviveCost
    {
        get { return Instance._ReviveCost; }
    }

    public static int SecondsPerStaminaPVE
    {
        get { return Instance._SecondsPerStaminaPVE; }
    }
    public static int StaminaRefillCostPVE
    {
        get { return Instance._StaminaRefillCostPVE; }
    }
    public static int StartingStaminaPointPVE
    {
        get { return Instance._StartingStaminaPointPVE; }
    }

    public static int SecondsPerStaminaPVP
    {
        get { return Instance._SecondsPerStaminaPVP; }
    }
    public static int StaminaRefillCostPVP
    {
        get { return Instance._StaminaRefillCostPVP; }
    }
    public static int MaxPVPStamina
    {
        get { return Instance._MaxPVPStamina; }
    }
    public static int PVPStaminaCostPerMatch
    {
        get { return Instance._PVPStaminaCostPerMatch; }
    }
    
    public static bool ForceDisableDebug
    {
        get { return Instance._ForceDisableDebug; }
    }
    public static float HealthBarMult
    {
        get { return Instance._HealthBarMult; }
    }
    
    /// <summary>
    /// The hour values are read as whole hours, and SpecialQuestPreviewDays below is derived from
    /// this one.
    /// </summary>
    public static int SpecialQuestPreviewHours
    {
        get { return Instance._SpecialQuestPreviewHours; }
    }

    public static int DailyPvEQuestPreviewHours
    {
        get { return Instance._DailyPvEQuestPreviewHours; }
    }

    public static int SpecialQuestExpiredHours
    {
        get { return Instance._SpecialQuestExpiredHours; }
    }

    public static int MissionRushCost
    {
        get { return Instance._MissionRushCost; }
    }

    public static int SpecialQuestPreviewDays
    {
        // This returns SpecialQuestPreviewHours divided by 24, not the _SpecialQuestPreviewDays
        // field, which ParseRows never assigns. With 48 preview hours it returns 2.
        get { return Instance._SpecialQuestPreviewHours/24; }
    }
    
    public static int TalentStatsAbilityAddition
    {
        get { return Instance._TalentStatsAbilityAddition; }
    }
    public static float TalentStatsAbilityMultiplier
    {
        get { return Instance._TalentStatsAbilityMultiplier; }
    }
    public static float TalentBadgesModifier
    {
        get { return Instance._TalentBadgesModifier; }
    }
    public static float InjuredStateRecoveryModifier
    {
        get { return Instance._InjuredStateRecoveryModifier; }
    }

    /// <summary>
    /// Defaults to 0, like PVPAILevel further down.
    /// </summary>
    public static int FiveMatchAIPriority
    {
        get;
        private set;
    }

    public static int PVPCostToFindNewMatch
    {
        get { return Instance._PVPCostToFindNewMatch; }
    }

    public static int PVPFameForVictory
    {
        get { return Instance._PVPFameForVictory; }
    }
    public static int PVPFameBonusWinStreak
    {
        get { return Instance._PVPFameBonusWinStreak; }
    }
    public static int PVPFameForLostPerPin
    {
        get { return Instance._PVPFameForLostPerPin; }
    }

    public static int PVPStarCountThresholdForTurnCount
    {
        get { return Instance._PVPStarCountThresholdForTurnCount; }
    }

	/// <summary>
	/// Loaded from the PVE_OnBoardingCarousel_DeleteLevel row, spelled with a capital B, with a
	/// default of 5.
	/// </summary>
	public static int PVE_OnboardingCarousel_DeleteLevel
	{
		get { return Instance._PVE_OnboardingCarousel_DeleteLevel; }
	}

    public static int PVPAILevel
    {
        get;
        private set;
    }
    
    public static float SellPercentageofXP
    {
        get { return Instance._SellPercentageofXP; }
    }
    public static float SellPercentageofTP
    {
        get { return Instance._SellPercentageofTP; }
    }
    public static float SellPercentageOfTP1Star
    {
        get { return Instance._SellPercentageOfTP1Star; }
    }
    public static float SellPercentageOfTP2Star
    {
        get { return Instance._SellPercentageOfTP2Star; }
    }
    public static float SellPercentageOfTP3Star
    {
        get { return Instance._SellPercentageOfTP3Star; }
    }
    public static float SellPercentageOfTP4Star
    {
        get { return Instance._SellPercentageOfTP4Star; }
    }
    public static float SellPercentageOfTP5Star
    {
        get { return Instance._SellPercentageOfTP5Star; }
    }
    public static int TPSoftValue
    {
        get { return Instance._TPSoftValue; }
    }

    public static int DailyGachaRespawnMin
    {
        get { return Instance._DailyGachaRespawnMin; }
    }
    public static string DailyGachaCurrencyName
    {
        get { return Instance._DailyGachaCurrencyName; }
    }
    public static int DailyBagRespawnMin
    {
        get { return Instance._DailyBagRespawnMin; }
    }
    public static string DailyBagCurrencyName
    {
        get { return Instance._DailyBagCurrencyName; }
    }
    public static string SurveyURL
    {
        get { return Instance._SurveyURL; }
    }
     
    public static int StartingAmountHardCurrency
    {
        get { return Instance._StartingAmountHardCurrency; }
    }
    public static int StartingAmountSoftCurrency
    {
        get { return Instance._StartingAmountSoftCurrency; }
    }

    public static float LowHealthDamageMultiplierThreshold
    {
        get { return Instance._LowHealthDamageMultiplierThreshold; }
    }
    public static float MedHealthDamageMultiplierThreshold
    {
        get { return Instance._MedHealthDamageMultiplierThreshold; }
    }
    public static float HighHealthDamageMultiplierThreshold
    {
        get { return Instance._HighHealthDamageMultiplierThreshold; }
    }
    public static float DamageMultiplierLowHealth
    {
        get { return Instance._DamageMultiplierLowHealth; }
    }
    public static float DamageMultiplierMedHealth
    {
        get { return Instance._DamageMultiplierMedHealth; }
    }
    public static float DamageMultiplierHighHealth
    {
        get { return Instance._DamageMultiplierHighHealth; }
    }
    public static int PinBlocks
    {
        get { return Instance._PinBlocks; }
    }
    public static int PinBarMovementMultiplierNoHealth
    {
        get { return Instance._PinBarMovementMultiplierNoHealth; }
    }
    /// <summary>
    /// Each loot drop requirement defaults to 0 when its row is missing.
    /// </summary>
    public static int OneLootDropReq
    {
        get;
        private set;
    }

    public static int TwoLootDropReq
    {
        get;
        private set;
    }

    public static int ThreeLootDropReq
    {
        get;
        private set;
    }

    /// <summary>
    /// Defaults to 4. DifficultyTypeCount comes from the DifficultyTypeMax row and
    /// QuestResultStarCount from QuestStarCountMax, both with a default of 3.
    /// </summary>
    public static int DailyPvEQuestCount
    {
        get;private set;
    }
    /// <summary>
    /// Besides being exposed, this count sizes the three difficulty availability arrays and is the
    /// upper bound CanLeagueUnlock checks.
    /// </summary>
    public static int DifficultyTypeCount
    {
        get;private set;
    }
    public static int QuestResultStarCount
    {
        get;private set;
    }
    public static string NoTP_SellItem_ID
    {
        get { return Instance._NoTP_SellItem_ID; }
    }
    public static string NoToken_SellItem_ID
    {
        get { return Instance._NoToken_SellItem_ID; }
    }

    /// <summary>
    /// Each availability array has DifficultyTypeCount entries. After a load, index 0 is always
    /// true. Higher indices come from the Difficulty_{i}_PVE_Regular, _Mission and _Daily rows and
    /// are false when a row is missing.
    /// </summary>
    public static bool[] DifficultyAvailabilityPVEMain
    {
        get; private set;
    }

    public static bool[] DifficultyAvailabilityPVEMission
    {
        get; private set;
    }

    public static bool[] DifficultyAvailabilityPVEDaily
    {
        get; private set;
    }

    /// <summary>
    /// Both fame arrays are returned by reference and always have three entries.
    /// </summary>
    public static int[] PVPFameDropBonuses
    {
        get { return Instance._PVPFameDropBonuses; }
    }
    public static int[] PVPFameDropReq
    {
        get { return Instance._PVPFameDropReq; }
    }

    /// <summary>
    /// The per-colour TP bags default to TPBag_Mid and the per-colour token bags to TokenBag_Low.
    /// </summary>
    public static string GrabBagID_TP_Upsell_Default
    {
        get { return Instance._GrabBagID_TP_Upsell_Default; }
    }

    public static string GrabBagID_Token_Upsell_Default
    {
        get { return Instance._GrabBagID_Token_Upsell_Default; }
    }

    public static string[] GrabBagID_TP_Upsell
    {
        get { return Instance._GrabBagID_TP_Upsell; }
    }
    
    public static string[] GrabBagID_Token_Upsell
    {
        get { return Instance._GrabBagID_Token_Upsell; }
    }

    public static string GrabBagUpSell_Consumable
    {
        get { return Instance._GrabBagUpSell_Consumable; }
    }
    
    public static int HealthPackReplenishRate
    {
        get { return Instance._HealthPackReplenishRate; }
    }
    public static int HealthPackBankMax
    {
        get { return Instance._HealthPackBankMax; }
    }
    public static int HealthPackBankMin
    {
        get { return Instance._HealthPackBankMin; }
    }
    public static int HealthPackBankCost
    {
        get { return Instance._HealthPackBankCost; }
    }
    public static int HealthPackBankPerPurchase
    {
        get { return Instance._HealthPackBankPerPurchase; }
    }
    public static float HealthPackBankRatio
    {
        get { return Instance._HealthPackBankRatio; }
    }
    public static int AllianceCreateCost
    {
        get { return Instance._AllianceCreateCost; }
    }
    public static int InternetConnectionWaitSec
    {
        get { return Instance._InternetConnectionWaitSec; }
    }

    /// <summary>
    /// Every Pubnub pull count defaults to 9 when its row is missing.
    /// </summary>
    public static int PubnubGlobalChannelInitialPull
    {
        get; private set;
    }
    public static int PubnubGlobalChannelSubsequentPull
    {
        get; private set;
    }
    public static int PubnubFactionChannelInitialPull
    {
        get; private set;
    }
    public static int PubnubFactionChannelSubsequentPull
    {
        get; private set;
    }
    public static int PubnubFactionFeudChannelInitialPull
    {
        get; private set;
    }
    public static int PubnubFactionFeudChannelSubsequentPull
    {
        get; private set;
    }

    /// <summary>
    /// The loaded ID gets _1Star_Bronze appended unless it already contains Star_.
    /// </summary>
    public static string PostMatchPVECompletionDialogueWrestlerID
    {
        get; private set;
    }
    public static string PostMatchPVECompletionDialogueLocID
    {
        get; private set;
    }
    /// <summary>
    /// Loaded from the OfferPriorityDropNumber row, with a default of 100.
    /// PlayerSideTrainerTalentMax defaults to 10000 and LeanPlumOfferUA_UpdateInterval to 5.
    /// </summary>
    public static int OfferPriorityDropCountWhenSeen
    {
        get; private set;
    }

    public static int PlayerSideTrainerTalentMax
    {
        get; private set;
    }

    public static int LeanPlumOfferUA_UpdateInterval
    {
        get; private set;
    }

    public static int DailyRewardLoopDate
    {
        get; private set;
    }

    /// <summary>
    /// Keeps its previous value when the row's text is not a valid HTML colour. Before any
    /// successful parse it is the default Color.
    /// </summary>
    public static Color SurvivalPathColor
    {
        get; private set;
    }

    /// <summary>
    /// Defaults to 10. It sizes the per-rarity cost tables at load time and bounds the rarity
    /// search for trainer counts.
    /// </summary>
    public static int WrestlerRarityMax
    {
        get { return Instance._WrestlerRarityMax; }
    }

    public static int AbilityRevealRarityMax
    {
        get { return Instance._AbilityRevealRarityMax; }
    }

    public static int SpecialPVEUnlockPlayerLevel
    {
        get { return Instance._SpecialPVEUnlockPlayerLevel; }
    }

    public static int TPTransferPercentage
    {
        get { return Instance._TPTransferPercentage; }
    }

    /// <summary>
    /// Returns the 30-entry cap array itself, so it is indexed as (stars - 1) * 3 + tier position.
    /// </summary>
    public static int[] AbilityLevelCapByTier
    {
        get { return Instance._AbilityLevelCapByTier; }
    }

    public static string OTAAssetbaseURL
    {
        get { return Instance._OTAAssetbaseURL; }
    }

    public static string PVE_OnboardingCarousel_CarouselID
    {
        get { return Instance._PVE_OnboardingCarousel_CarouselID; }
    }

    public static int XPRatio
    {
        get { return Instance._XPRatio; }
    }

    public static int HealRequestSlotCount
    {
        get
        {
            return Instance._HealRequestSlotCount;
        }
    }
    public static int FactionJoinRequestBlockMin
    {
        get { return Instance._FactionJoinRequestBlockMin; }
    }
    public static int DurationAsOnline
    {
        get { return Instance._DurationAsOnline; }
    }
    /// <summary>
    /// Returns the three-entry loot box bonus array by reference.
    /// </summary>
    public static int[] LootBoxHealBonus
    {
        get { return Instance._LootBoxHealBonus; }
    }
    public static int FactionFeudAILevel
    {
        get { return Instance._FactionFeudAILevel; }
    }
    public static int TrainerBuildShareBlockMin
    {
        get { return Instance._TrainerBuildShareBlockMin; }
    }

    public static int MaxLevelUpCap
    {
        get { return Instance._MaxLevelUpCap; }
    }
    #endregion
    #region Class Methods
    /// <summary>
    /// Only records where the table lives. No rows are read here.
    /// </summary>
    public MiscParams(string path)
    {
        FilePath = path;
    }
    /// <summary>
    /// Looks up the rarity's base cost and per-resurrection increase at index rarity - 1. A rarity
    /// past the end of either table returns int.MaxValue, so with the default rarity max of 10,
    /// rarity 11 returns int.MaxValue.
    /// </summary>
    public int GetResurrectionCost(int _rarity, int _ResurrectCount = 0)
    {
        int index = _rarity - 1;
        if (index >= _ResurrectCost.Length)
        {
            return int.MaxValue;
        }
        if (index >= _ResurrectCostIncrease.Length)
        {
            return int.MaxValue;
        }
        long cost = _ResurrectCost[index];
        // Cost grows linearly with prior resurrections. Base 100, increase 50 and count 2 give 100
        // + 2*50 = 200. When either table value is the int.MaxValue default and the count is
        // nonzero, the sum is capped at int.MaxValue.
        cost += ((long)_ResurrectCount * _ResurrectCostIncrease[index]);
        return (int)Math.Min(cost, (long)int.MaxValue);
    }
    /// <summary>
    /// Uses the same rarity - 1 index as the resurrection cost. A rarity past the table returns
    /// int.MaxValue, and a rarity whose row was missing also holds int.MaxValue.
    /// </summary>
    public int GetRecoveryFromInjuryCost(int _rarity)
    {
        int index = _rarity - 1;
        if (index >= _InjuryRecoveryCost.Length)
        {
            return int.MaxValue;
        }
        return _InjuryRecoveryCost[index];
    }
    /// <summary>
    /// Returns the injury duration in minutes for the rarity. A missing row gives 10000, and a
    /// rarity past the table gives int.MaxValue.
    /// </summary>
    public int GetInjuryMinute(int _rarity)
    {
        int index = _rarity - 1;
        if (index >= _InjuryMinute.Length)
        {
            return int.MaxValue;
        }
        return _InjuryMinute[index];
    }

    /// <summary>
    /// An empty row list returns at once and leaves every earlier value, including the old
    /// dictionary, in place. Otherwise each row's Parameter and Value go into a new dictionary,
    /// which becomes _Params before any typed value is read. Every known value is then loaded from
    /// that dictionary with its coded default. Counts that size later arrays are read before those
    /// arrays are built: WrestlerRarityMax, DifficultyTypeCount and TrainerSlotsMax.
    /// </summary>
    protected override void ParseRows(List<object> jlist)
    {
        if (jlist.Count == 0)
        {
            return;
        }

        Dictionary<string, object> fileJSON = new Dictionary<string, object>();
        _Params = fileJSON;

        foreach (object jrow in jlist)
        {
            // Each row is cast to a string-keyed dictionary, and a row of another type makes the
            // cast throw. A row with no Value key is stored with an empty string as its value.
            Dictionary<string, object> myRawOptions = (Dictionary<string, object>)jrow;
            string paramName = TFUtils.LoadString(myRawOptions, "Parameter", string.Empty);
            object paramValue = myRawOptions.ContainsKey("Value") ? myRawOptions["Value"] : string.Empty;
            // Dictionary.Add throws when a name repeats, so each Parameter name may appear only
            // once in the table.
            fileJSON.Add(paramName, paramValue);
        }

        // Read first because the loop further down sizes the resurrection and injury tables from
        // it.
        _WrestlerRarityMax = TFUtils.LoadInt(fileJSON, "WrestlerRarityMax", 10);

        _AbilityRevealRarityMax = TFUtils.LoadInt(fileJSON, "MoveRevealRarityMax", 5);
        _StartingWrestlerInventorySpace = TFUtils.LoadInt(fileJSON, "StartingWrestlerInventorySpace", 1);
        _MaxWrestlerInventorySpace = TFUtils.LoadInt(fileJSON, "MaxWrestlerInventorySpace", 1);
        _InventorySpacePurchaseCost = TFUtils.LoadInt(fileJSON, "InventorySpacePurchaseCost", 1);
        _WrestlerInventorySpacePerPurchase = TFUtils.LoadInt(fileJSON, "WrestlerInventorySpacePerPurchase", 1);
        _WrestlerInventoryCostIncrement = TFUtils.LoadInt(fileJSON, "WrestlerInventoryCostIncrement", 1);

        // The HelpCount row feeds HealRequestSlotCount, so the row and property names differ.
        _HealRequestSlotCount = TFUtils.LoadInt(fileJSON, "HelpCount", 0);

        _StartingPosterInventorySpace = TFUtils.LoadInt(fileJSON, "StartingPosterInventorySpace", 1);
        _MaxPosterInventorySpace = TFUtils.LoadInt(fileJSON, "MaxPosterInventorySpace", 1);
        _PosterInventorySpacePerPurchase = TFUtils.LoadInt(fileJSON, "PosterInventorySpacePerPurchase", 1);
        _PosterInventoryCostIncrement = TFUtils.LoadInt(fileJSON, "PosterInventoryCostIncrement", 1);

        _XPRatio = TFUtils.LoadInt(fileJSON, "XPRatio", 150);

        _StartingLoadoutCount = TFUtils.LoadInt(fileJSON, "StartingLoadoutCount", 1);
        _ReviveCost = TFUtils.LoadInt(fileJSON, "ReviveCost", 1);
        
        _SecondsPerStaminaPVE = TFUtils.LoadInt(fileJSON, "SecondsPerStaminaPVE", 1);
        _StaminaRefillCostPVE = TFUtils.LoadInt(fileJSON, "StaminaRefillCostPVE", 1);
        _StartingStaminaPointPVE = TFUtils.LoadInt(fileJSON, "StartingStaminaPointPVE", 1);

        _SecondsPerStaminaPVP = TFUtils.LoadInt(fileJSON, "SecondsPerStaminaPVP", 1);
        _StaminaRefillCostPVP = TFUtils.LoadInt(fileJSON, "StaminaRefillCostPVP", 1);
        _MaxPVPStamina = TFUtils.LoadInt(fileJSON, "MaxPVPStamina", 1);
        _PVPStaminaCostPerMatch = TFUtils.LoadInt(fileJSON, "PVPStaminaCostPerMatch", 1);
        
        _ForceDisableDebug = TFUtils.LoadBool(fileJSON, "ForceDisableDebug", false);
        _HealthBarMult = TFUtils.LoadFloat(fileJSON, "HealthBarMult", 1f);
        _SpecialQuestPreviewHours = TFUtils.LoadInt(fileJSON, "SpecialQuestPreviewHours", 0);
        _SpecialQuestExpiredHours = TFUtils.LoadInt(fileJSON, "SpecialQuestExpiredHours", 0);
        _DailyPvEQuestPreviewHours = TFUtils.LoadInt(fileJSON, "DailyPvEQuestPreviewHours", 0);

        _TalentStatsAbilityAddition = TFUtils.LoadInt(fileJSON, "TalentStatsAbilityAddition", 0);
        _TalentStatsAbilityMultiplier = TFUtils.LoadFloat(fileJSON, "TalentStatsAbilityMultiplier", 1f);
        _TalentBadgesModifier = TFUtils.LoadFloat(fileJSON, "TalentBadgesModifier", 1f);
        _InjuredStateRecoveryModifier = TFUtils.LoadFloat(fileJSON,"InjuredStateRecoveryModifier",3);

        // The default is 0, which PVPAILevel shares.
        FiveMatchAIPriority = TFUtils.LoadInt(fileJSON, "FiveMatchAIPriority", 0);
        
        _PVPCostToFindNewMatch = TFUtils.LoadInt(fileJSON, "PVPCostToFindNewMatch", 0);

        _PVPFameForVictory = TFUtils.LoadInt(fileJSON, "PVPFameForVictory", 0);
        _PVPFameBonusWinStreak = TFUtils.LoadInt(fileJSON, "PVPFameBonusWinStreak", 0);
        _PVPFameForLostPerPin = TFUtils.LoadInt(fileJSON, "PVPFameForLostPerPin", 0);
        _PVPStarCountThresholdForTurnCount = TFUtils.LoadInt(fileJSON, "PVPStarCountThresholdForTurnCount", 0);

		// The row name uses OnBoarding with a capital B, unlike the field name.
		_PVE_OnboardingCarousel_DeleteLevel = TFUtils.LoadInt(fileJSON, "PVE_OnBoardingCarousel_DeleteLevel", 5);

        _PVE_OnboardingCarousel_CarouselID = TFUtils.LoadString(fileJSON, "PVE_OnBoardingCarousel_EventCarousel_ID", string.Empty);

        _MissionRushCost = TFUtils.LoadInt(fileJSON, "MissionRushCost", 50);

        PVPAILevel = TFUtils.LoadInt(fileJSON, "PVPAILevel", 0);

        _DailyGachaRespawnMin = TFUtils.LoadInt(fileJSON, "DailyGachaRespawnMin", 0);
        _DailyGachaCurrencyName = TFUtils.LoadString(fileJSON, "DailyGachaCurrencyName", string.Empty);
        _DailyBagRespawnMin = TFUtils.LoadInt(fileJSON, "DailyBagRespawnMin", 0);
        _DailyBagCurrencyName = TFUtils.LoadString(fileJSON, "DailyBagCurrencyName", string.Empty);

		_InternetConnectionWaitSec = TFUtils.LoadInt(fileJSON, "InternetConnectionWaitSec", 10);
        
        _SurveyURL = TFUtils.LoadString(fileJSON, "SurveyURL", string.Empty);

        _StartingAmountHardCurrency = TFUtils.LoadInt(fileJSON, "StartingAmountHardCurrency", 0);
        _StartingAmountSoftCurrency = TFUtils.LoadInt(fileJSON, "StartingAmountSoftCurrency", 0);

        _LowHealthDamageMultiplierThreshold = TFUtils.LoadFloat(fileJSON, "LowHealthDamageMultiplierThreshold", 0f);
        _MedHealthDamageMultiplierThreshold = TFUtils.LoadFloat(fileJSON, "MedHealthDamageMultiplierThreshold", 0f);
        _HighHealthDamageMultiplierThreshold = TFUtils.LoadFloat(fileJSON, "HighHealthDamageMultiplierThreshold", 0f);
        _DamageMultiplierLowHealth = TFUtils.LoadFloat(fileJSON, "DamageMultiplierLowHealth", 0f);
        _DamageMultiplierMedHealth = TFUtils.LoadFloat(fileJSON, "DamageMultiplierMedHealth", 0f);
        _DamageMultiplierHighHealth = TFUtils.LoadFloat(fileJSON, "DamageMultiplierHighHealth", 0f);
        _PinBarMovementMultiplierNoHealth = TFUtils.LoadInt(fileJSON, "PinBarMovementMultiplierNoHealth", 0);
        _PinBlocks = TFUtils.LoadInt(fileJSON, "PinBlocks", 0);
        OneLootDropReq = TFUtils.LoadInt(fileJSON, "OneLootDropReq", 0);
        TwoLootDropReq = TFUtils.LoadInt(fileJSON, "TwoLootDropReq", 0);
        ThreeLootDropReq = TFUtils.LoadInt(fileJSON, "ThreeLootDropReq", 0);
        DailyPvEQuestCount = TFUtils.LoadInt(fileJSON, "DailyPvEQuestCount", 4);
        DifficultyTypeCount = TFUtils.LoadInt(fileJSON, "DifficultyTypeMax", 3);
        QuestResultStarCount = TFUtils.LoadInt(fileJSON, "QuestStarCountMax", 3);
        _OTAAssetbaseURL = TFUtils.LoadString(fileJSON, "OTAAssetBaseURL", string.Empty);

        BattlePrepHealthWarning = TFUtils.LoadFloat(fileJSON, "BattlePrepHealthWarning");
        BattlePrepTalentWarning = TFUtils.LoadFloat(fileJSON, "BattlePrepTalentWarning");
        _NoTP_SellItem_ID = TFUtils.LoadString(fileJSON, "NoTP_SellItem_ID", string.Empty);
        _NoToken_SellItem_ID = TFUtils.LoadString(fileJSON, "NoToken_SellItem_ID", string.Empty);

        // These two feature checks decide whether their values are reloaded at all. With a version
        // below 1, the properties keep their previous values.
        if (WPGame.Feature_AutoAbilityChargeUp_Version >= 1)
        {
            AutoAbilityChargeUpAmount = TFUtils.LoadInt(fileJSON, "AutoAbilityChargeUpAmount", 1);
            AutoAbilityChargeUpFinisherOnly = TFUtils.LoadBool(fileJSON, "AutoAbilityChargeUpFinisherOnly", false);
        }
        if (WPGame.Feature_HealthCountdown_Version >= 1)
        {
            HealthCountdownPercentage = TFUtils.LoadInt(fileJSON, "HealthCountdownPercentage", 0);
            HealthCountdownMaxLootGems = TFUtils.LoadInt(fileJSON, "HealthCountdownMaxLootGems", 10);
        }
        // The row names begin with the star count as a digit.
        OneStarHPReq = TFUtils.LoadInt(fileJSON, "1StarHPReq", 0);
        TwoStarHPReq = TFUtils.LoadInt(fileJSON, "2StarHPReq", 0);
        ThreeStarHPReq = TFUtils.LoadInt(fileJSON, "3StarHPReq", 0);
        
        FightCardLowestTalentMod = TFUtils.LoadFloat(fileJSON, "FightCardLowestTalentMod", 0.9f);
        FightCardModifierAdjustment= TFUtils.LoadFloat(fileJSON, "FightCardModifierAdjustment", 0.05f);

        // this should only get called once all the time as opposed to multiple times in the properties to
        //  possibly avoid DateTime changes irrationally
        string dt = TFUtils.TryLoadString(fileJSON, "TicketRestoreDate");
        // ParseTicketDate always returns a date, falling back to the next Sunday at midnight. The
        // public getter then moves that date a week forward if it has already passed.
        FightCardTicketRestoreDate = ParseTicketDate(dt);


        // TryLoadInt gives null when the row is absent or does not parse as an integer, so the
        // property is left unchanged.
        int? temp = TFUtils.TryLoadInt(fileJSON, "FightCardTicketMin");
        if (temp != null)
        {
            FightCardTicketMin = temp.Value;
        }

        temp = TFUtils.TryLoadInt(fileJSON, "FightCardTicketMax");
        if (temp != null)
        {
            FightCardTicketMax = temp.Value;
        }

        // One temporary is reused for each whole-number percent before it is divided by 100.
        int value = 0;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageofXP", 0);
        _SellPercentageofXP = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageofTP", 0);
        _SellPercentageofTP = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageOfTP1Star", 0);
        _SellPercentageOfTP1Star = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageOfTP2Star", 0);
        _SellPercentageOfTP2Star = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageOfTP3Star", 0);
        _SellPercentageOfTP3Star = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageOfTP4Star", 0);
        _SellPercentageOfTP4Star = (float)value / 100f;

        value = TFUtils.LoadInt(fileJSON, "SellPercentageOfTP5Star", 0);
        _SellPercentageOfTP5Star = (float)value / 100f;

        _TPSoftValue = TFUtils.LoadInt(fileJSON, "TPSoftValue", 0);

        // Defaults used when health pack rows are missing are 30, 5, 5, 1 and 5, in the order the
        // fields are loaded.
        _HealthPackReplenishRate = TFUtils.LoadInt(fileJSON, "HealthPackReplenishRate", 30);
        _HealthPackBankMax = TFUtils.LoadInt(fileJSON, "HealthPackBankMax", 5);
        _HealthPackBankMin = TFUtils.LoadInt(fileJSON, "HealthPackBankMin", 5);
        _HealthPackBankCost = TFUtils.LoadInt(fileJSON, "HealthPackBankCost", 1);
        _HealthPackBankPerPurchase = TFUtils.LoadInt(fileJSON, "HealthPackBankPerPurchase", 5);

        _AllianceCreateCost = TFUtils.LoadInt(fileJSON, "AllianceCreateCost", 12000);

        _HealthPackBankRatio = TFUtils.LoadFloat(fileJSON, "HealthPackBankRatio", 0.5f);

        // The join block defaults to 1440 minutes. Online duration is read from
        // PlayerHeartbeatDurationAsOnline with a default of 300.
        _FactionJoinRequestBlockMin = TFUtils.LoadInt(fileJSON, "FactionJoinRequestBlockMin", 1440);
        _DurationAsOnline = TFUtils.LoadInt(fileJSON, "PlayerHeartbeatDurationAsOnline", 300);

        _TrainerBuildShareBlockMin = TFUtils.LoadInt(fileJSON, "TrainerBuildShareBlockMin", 10);

        _MaxLevelUpCap = TFUtils.LoadInt(fileJSON, "MaxLevelUpCap", 9999);
        _MaxLevelUpCap = int.MaxValue;

        List<int> _tempResurrectCost = new List<int>();
        List<int> _tempResurrectCostIncrease = new List<int>();
        List<int> _tempInjuryCost = new List<int>();
        List<int> _tempInjuryMinute = new List<int>();
        // Builds keys such as ResurrectCost_1Star up to ResurrectCost_10Star for the default
        // rarity max of 10, adding one entry per rarity in order. That keeps index i tied to
        // rarity i + 1 for the cost getters.
        for (int i = 0; i < _WrestlerRarityMax; ++i)
        {
            string keyString = string.Empty;
            keyString = string.Format("ResurrectCost_{0}Star", i + 1);
            _tempResurrectCost.Add(TFUtils.LoadInt(fileJSON, keyString, int.MaxValue));

            keyString = string.Format("ResurrectCostIncrease_{0}Star", i + 1);
            _tempResurrectCostIncrease.Add(TFUtils.LoadInt(fileJSON, keyString, int.MaxValue));

            keyString = string.Format("InjuryCost_{0}Star", i + 1);
            _tempInjuryCost.Add(TFUtils.LoadInt(fileJSON, keyString, int.MaxValue));

            keyString = string.Format("InjuryTimeInMin_{0}Star", i + 1);
            _tempInjuryMinute.Add(TFUtils.LoadInt(fileJSON, keyString, 10000));
        }
        _ResurrectCost = _tempResurrectCost.ToArray();
        _ResurrectCostIncrease = _tempResurrectCostIncrease.ToArray();
        _InjuryRecoveryCost = _tempInjuryCost.ToArray();
        _InjuryMinute = _tempInjuryMinute.ToArray();

        // The three PVP drop requirements and bonuses fill indices 0 to 2 from the One, Two and
        // Three rows.
        _PVPFameDropReq[0] = TFUtils.LoadInt(fileJSON, "OnePVPDropReq", 0);
        _PVPFameDropReq[1] = TFUtils.LoadInt(fileJSON, "TwoPVPDropReq", 0);
        _PVPFameDropReq[2] = TFUtils.LoadInt(fileJSON, "ThreePVPDropReq", 0);
        _PVPFameDropBonuses[0] = TFUtils.LoadInt(fileJSON, "OnePVPFameDropBonus", 0);
        _PVPFameDropBonuses[1] = TFUtils.LoadInt(fileJSON, "TwoPVPFameDropBonus", 0);
        _PVPFameDropBonuses[2] = TFUtils.LoadInt(fileJSON, "ThreePVPFameDropBonus", 0);

        _SpecialPVEUnlockPlayerLevel = TFUtils.LoadInt(fileJSON, "SpecialPVEUnlockPlayerLevel", 10);
        _TPTransferPercentage = TFUtils.LoadInt(fileJSON, "TPTransferPercentage", 10);

        //Ability cap settings;
        _AbilityLevelCapByTier[0] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor1StarBronze", 2);
        _AbilityLevelCapByTier[1] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor1StarSilver", 2);
        _AbilityLevelCapByTier[2] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor1StarGold", 2);

        _AbilityLevelCapByTier[3] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor2StarBronze", 2);
        _AbilityLevelCapByTier[4] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor2StarSilver", 2);
        _AbilityLevelCapByTier[5] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor2StarGold", 2);

        _AbilityLevelCapByTier[6] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor3StarBronze", 2);
        _AbilityLevelCapByTier[7] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor3StarSilver", 2);
        _AbilityLevelCapByTier[8] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor3StarGold", 2);

        // Caps for four and five stars default to 10, while caps for one to three stars default to
        // 2.
        _AbilityLevelCapByTier[9] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor4StarBronze", 10);
        _AbilityLevelCapByTier[10] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor4StarSilver", 10);
        _AbilityLevelCapByTier[11] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor4StarGold", 10);

        _AbilityLevelCapByTier[12] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor5StarBronze", 10);
        _AbilityLevelCapByTier[13] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor5StarSilver", 10);
        _AbilityLevelCapByTier[14] = TFUtils.LoadInt(fileJSON, "AbilityLevelCapFor5StarGold", 10);

        // The three loot box heal bonuses default to 2, 3 and 5.
        _LootBoxHealBonus[0] = TFUtils.LoadInt(fileJSON, "FW_LootBoxHealBonus_1", 2);
        _LootBoxHealBonus[1] = TFUtils.LoadInt(fileJSON, "FW_LootBoxHealBonus_2", 3);
        _LootBoxHealBonus[2] = TFUtils.LoadInt(fileJSON, "FW_LootBoxHealBonus_3", 5);

        _FactionFeudAILevel = TFUtils.LoadInt(fileJSON, "FW_AILevel", 0);

        // New arrays replace the old ones on every load, so their length always matches the
        // DifficultyTypeCount just read.
        DifficultyAvailabilityPVEMain = new bool[DifficultyTypeCount];
        DifficultyAvailabilityPVEMission = new bool[DifficultyTypeCount];
        DifficultyAvailabilityPVEDaily = new bool[DifficultyTypeCount];
        // Difficulty 0 is always open for every quest line group and has no row of its own.
        DifficultyAvailabilityPVEMain[0] = true;
        DifficultyAvailabilityPVEMission[0] = true;
        DifficultyAvailabilityPVEDaily[0] = true;

        // With DifficultyTypeCount 3, i takes the values 1 and 2. It reads
        // Difficulty_1_PVE_Regular and Difficulty_2_PVE_Regular, and likewise the Mission and
        // Daily rows.
        for (int i = 1; i < DifficultyTypeCount; i++)
        {
            string str = string.Format("Difficulty_{0}_PVE_Regular", i);
            DifficultyAvailabilityPVEMain[i] = TFUtils.LoadBool(fileJSON, str, false);
            str = string.Format("Difficulty_{0}_PVE_Mission", i);
            DifficultyAvailabilityPVEMission[i] = TFUtils.LoadBool(fileJSON, str, false);
            str = string.Format("Difficulty_{0}_PVE_Daily", i);
            DifficultyAvailabilityPVEDaily[i] = TFUtils.LoadBool(fileJSON, str, false);
        }


        HealthPackHealAmount = TFUtils.LoadInt(fileJSON, "HealthPackHealAmount", 4000);
        HealthPackRemoveInjuryCost = TFUtils.LoadInt(fileJSON, "HealthPackRemoveInjuryCost", 1);

        HPRecoveryScalingWithHP = TFUtils.LoadBool(fileJSON, "HPRecoveryScalingWithHP", false);

        ConsumableUsageLimitPerType = TFUtils.LoadInt(fileJSON, "ConsumableUsageLimitPerType", 10);

        SidebarLinksAdsPreferred = TFUtils.LoadBool(fileJSON, "SidebarLinksAdsPreferred", false);

        {
            // The arrays get one entry per GemType member. They are written below through
            // GetGemTypeIndex, so their order follows that mapping.
            int GemTypeNum = System.Enum.GetValues(typeof(GemType)).Length;
            _GrabBagID_TP_Upsell = new string[GemTypeNum];
            _GrabBagID_Token_Upsell = new string[GemTypeNum];

            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Black)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Black", "TPBag_Mid");
            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Blue)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Blue", "TPBag_Mid");
            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Green)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Green", "TPBag_Mid");
            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Purple)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Purple", "TPBag_Mid");
            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Red)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Red", "TPBag_Mid");
            _GrabBagID_TP_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Yellow)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Yellow", "TPBag_Mid");

            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Black)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Black", "TokenBag_Low");
            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Blue)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Blue", "TokenBag_Low");
            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Green)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Green", "TokenBag_Low");
            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Purple)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Purple", "TokenBag_Low");
            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Red)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Red", "TokenBag_Low");
            _GrabBagID_Token_Upsell[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(GemType.Yellow)]
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Yellow", "TokenBag_Low");

            _GrabBagID_TP_Upsell_Default
                = TFUtils.LoadString(fileJSON, "GrabBagUpSell_TP_Default", "TokenBag_Low");

            _GrabBagID_Token_Upsell_Default =
                TFUtils.LoadString(fileJSON, "GrabBagUpSell_Token_Default", "TokenBag_Low");

            _GrabBagUpSell_Consumable = TFUtils.LoadString(fileJSON, "GrabBagUpSell_Consumable", "Consumables_Bag_High");

            {
                // Enum.Parse throws when the row's text is neither a GemModifier name nor a
                // number, and the exception leaves ParseRows. The default text is the name of
                // GemModifier.Injured.
                GenericSubmissionDefaultReplacementGemModifier = (GemModifier)System.Enum.Parse(typeof(GemModifier), TFUtils.LoadString(fileJSON, "GenericSubmissionDefaultReplacementGemModifier", GemModifier.Injured.ToString()));
                bool ignore;
                // The second output of ParseValData is discarded, and only the parsed value is
                // kept for each parameter.
                GenericSubmissionDefaultReplacementGemModifierParam1 = AbilityData.ParseValData(TFUtils.LoadString(fileJSON, "GenericSubmissionDefaultReplacementGemModifierParam1", string.Empty), out ignore);
                GenericSubmissionDefaultReplacementGemModifierParam2 = AbilityData.ParseValData(TFUtils.LoadString(fileJSON, "GenericSubmissionDefaultReplacementGemModifierParam2", string.Empty), out ignore);
            }

            #region TrainerSlots
            // Each TrainerSlotN row holds a rarity and tier as text such as 3_Silver, and a
            // missing row uses 2_Bronze. With a TrainerSlotsMax of 0, both arrays are empty.
            TrainerSlotsMax = TFUtils.LoadInt(fileJSON, "TrainerSlotsMax", 0);
            TrainerSlotRarity = new int[TrainerSlotsMax];
            TrainerSlotTier = new WrestlerTier[TrainerSlotsMax];
            for (int i = 0; i < TrainerSlotsMax; i++)
            {
                int slotNumber = i + 1;
                ParseRarityTier(TFUtils.LoadString(fileJSON, "TrainerSlot" + slotNumber.ToString(),
                    "2_Bronze"), out TrainerSlotRarity[i], out TrainerSlotTier[i]);
            }
            #endregion
            AllowFacebookConnect = TFUtils.LoadBool(fileJSON, "AllowFacebookConnect", true);

            {
                // Splits on commas and trims each part, so the text A, B gives the two IDs A and
                // B.
                string _LT_Boost_IDs = TFUtils.LoadString(fileJSON, "TBoost_ID_List", "Boost_Champion_Major,Boost_Challenger_Minor");
                _LT_Boost_ID_List_In_Roster = _LT_Boost_IDs.Split(',');
                for (int i = 0; i < _LT_Boost_ID_List_In_Roster.Length; ++i)
                {
                    _LT_Boost_ID_List_In_Roster[i] = _LT_Boost_ID_List_In_Roster[i].Trim();
                }
            }

            PubnubGlobalChannelInitialPull = TFUtils.LoadInt(fileJSON, "PubnubGlobalChannel_InitialPull", 9);
            PubnubGlobalChannelSubsequentPull = TFUtils.LoadInt(fileJSON, "PubnubGlobalChannel_SubsequentPull", 9);
            PubnubFactionChannelInitialPull = TFUtils.LoadInt(fileJSON, "PubnubFactionChannel_InitialPull", 9);
            PubnubFactionChannelSubsequentPull = TFUtils.LoadInt(fileJSON, "PubnubFactionChannel_SubsequentPull", 9);
            PubnubFactionFeudChannelInitialPull = TFUtils.LoadInt(fileJSON, "PubnubFactionFeudChannel_InitialPull", 9);
            PubnubFactionFeudChannelSubsequentPull = TFUtils.LoadInt(fileJSON, "PubnubFactionFeudChannel_SubsequentPull", 9);

            PostMatchPVECompletionDialogueWrestlerID = TFUtils.LoadString(fileJSON, "PostMatchPVECompletionDialogue_WrestlerID", "SS_ChairmanHost_Suit");
            // With the default ID, the stored value becomes SS_ChairmanHost_Suit_1Star_Bronze. An
            // ID that already has a star suffix is kept as it is.
            if (!PostMatchPVECompletionDialogueWrestlerID.Contains("Star_"))
            {
                PostMatchPVECompletionDialogueWrestlerID += "_1Star_Bronze";
            }
            PostMatchPVECompletionDialogueLocID = TFUtils.LoadString(fileJSON, "PostMatchPVECompletionDialogue_LocID", "!!DIALOGUE_COMPLETE_CHAIRMANHOST");

            OfferPriorityDropCountWhenSeen = TFUtils.LoadInt(fileJSON, "OfferPriorityDropNumber", 100);
            PlayerSideTrainerTalentMax = TFUtils.LoadInt(fileJSON, "PlayerSideTrainerTalentMax", 10000);

            LeanPlumOfferUA_UpdateInterval = TFUtils.LoadInt(fileJSON, "LeanPlumOfferUAUpdateInterval", 5);

            DailyRewardLoopDate = TFUtils.LoadInt(fileJSON, "DailyRewardLoopDate", 0);

            {
                // The default #000000FF is parsed with ColorUtility, giving opaque black.
                string colorString = TFUtils.LoadString(fileJSON, "SurvivalPathColor", "#000000FF");
                UnityEngine.Color outputColor;
                if (UnityEngine.ColorUtility.TryParseHtmlString(colorString, out outputColor))
                {
                    SurvivalPathColor = outputColor;
                }
            }
        }
    }

    /// <summary>
    /// Splits the text on underscores. Anything without exactly two parts, such as 3_Silver_X,
    /// leaves rarity 2 and Bronze. Otherwise int.Parse and Enum.Parse read the two parts, and they
    /// throw on text that is not a number or a WrestlerTier name.
    /// </summary>
    void ParseRarityTier(string rarityTier, out int rarity, out WrestlerTier tier)
    {
        rarity = 2;
        tier = WrestlerTier.Bronze;
        string[] rarityTierList = rarityTier.Split('_');
        if(rarityTierList.Length != 2)
        {
            return;
        }
        rarity = int.Parse(rarityTierList[0]);
        tier = (WrestlerTier)System.Enum.Parse(typeof(WrestlerTier), rarityTierList[1]);
    }

    /// <summary>
    /// Accepts either a full date that DateTime.TryParse reads, or a weekday with a time, and falls
    /// back to the next Sunday at midnight.
    /// </summary>
    DateTime ParseTicketDate(string ticketDate)
    {
        DateTime dt;
        if (DateTime.TryParse(ticketDate, out dt))
        {
            // Marks the parsed value as UTC without converting it, so its clock time is taken as
            // UTC as written.
            return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }
        else
        {
            try
            {
                // The second form is a weekday name and a time joined by a comma, for example
                // Sunday,18:30, which gives the next Sunday at 18:30 through ServerTimeNextDate.
                // Seconds in the time are dropped. Null input, a missing comma or an unknown day
                // name is caught, and the method falls through to the default below.
                string[] info = ticketDate.Split(',');
                DayOfWeek day = (DayOfWeek)System.Enum.Parse(typeof(DayOfWeek), info[0]);
                TimeSpan time = TimeSpan.Parse(info[1]);
                return TFUtils.ServerTimeNextDate(day, time.Hours, time.Minutes);
            }
            catch (Exception)
            {
            }
        }

        // if no specific or generic ticket date is specified, next sunday 12AM will be the default
        DateTime defaultDT = TFUtils.ServerTimeNextDate(DayOfWeek.Sunday, 0, 0);
        return defaultDT;       
    }

    /// <summary>
    /// Returns true if the difficulty can be unlocked or played
    /// The result depends on the difficulty and league itself as well as game mode flags
    /// </summary>
    public bool CanLeagueUnlock(int _difficulty, string _league_id)
    {
        // Resolves the league by ID and passes it to the LeagueData overload. If the lookup gives
        // null, that overload returns false.
        LeagueData l_league = LeagueDataManager.Instance.GetData(_league_id, true);

        return CanLeagueUnlock(_difficulty, l_league);
    }

    /// <summary>
    /// Returns true if the difficulty can be unlocked or played
    /// The result depends on the difficulty and league itself as well as game mode flags
    /// </summary>
    public bool CanLeagueUnlock(int _difficulty, LeagueData _league)
    {
        if (null == _league)
        {
            return false;
        }

        // Rejects any difficulty at or above the count. IsDifficultyOpen depends on this upper
        // bound when it indexes the availability arrays.
        if (_difficulty >= DifficultyTypeCount)
        {
            return false;
        }

        // A league without a map template for this difficulty cannot unlock, whatever the
        // availability flags say.
        string l_tempTemplate = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateID(_league.ID,_difficulty);
        if (string.IsNullOrEmpty(l_tempTemplate))
        {
            return false;
        }

        // Runs only after the null, range and template checks have all passed.
        return IsDifficultyOpen(_difficulty, _league);
    }

    public bool IsDifficultyOpen(int _difficulty, LeagueData _league)
    {
        // Makes no null or range checks of its own and relies on CanLeagueUnlock for them. Main
        // and Tutorial read the regular table, and Daily reads its own table. Event, Recurrent and
        // Special share the mission table, and any other quest line is closed.
        switch (_league.QuestLine)
        {
            case QuestLineEnum.Main:
                return DifficultyAvailabilityPVEMain[_difficulty];
            case QuestLineEnum.Daily:
                return DifficultyAvailabilityPVEDaily[_difficulty];
            case QuestLineEnum.Event:
                return DifficultyAvailabilityPVEMission[_difficulty];
            case QuestLineEnum.Recurrent:
                return DifficultyAvailabilityPVEMission[_difficulty];
            case QuestLineEnum.Special:
                return DifficultyAvailabilityPVEMission[_difficulty];
            case QuestLineEnum.Tutorial:
                return DifficultyAvailabilityPVEMain[_difficulty];
            default:
                return false;
        }
    }
    #endregion
    private static MiscParams _instance;
    public static MiscParams Instance
    {
        get
        {
            // Created on first access with only its path set. Path.Combine joins the folder and
            // file name with the platform's separator.
            if (_instance == null)
            {
                string filePath = System.IO.Path.Combine("Blueprints", "db_MiscParams.json");
                _instance = new MiscParams(filePath);
            }
            return _instance;
        }
    }
}
