/*
 * Drives a roster tab that shows one wrestler's stats, trainer buffs, evolution tokens and
 * unlockable features, along with level-up and evolve/awaken controls. Setup must run first,
 * because it builds the stat tiles, titles and icons that every later step indexes by StatType.
 * Populate receives a wrestler through screen info. Assigning the wrestler property moves the
 * current tier, stats and buffs into the previous slots, so repopulating the same superstar group
 * animates from old to new values, while a different superstar fills the tiles directly. The
 * level-up mode toggles recompute the target level and cost, which GetNextStats uses to show the
 * deltas. Level-up and evolve requests go to the server, and their callbacks hide the banner and
 * then either repopulate or hand off to the evo sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RosterSuperstarDetailsController : UITabScreen
{
    /// <summary>
    /// The values index statTiles, statTitles, statIcons and every stat array, so their order fixes
    /// the row order. Trainer buff rows come after the nine fixed rows, at index StatTypeCount + j.
    /// </summary>
    enum StatType
    {
        Talent = 0,
        MaxHealth = 1,
        GemRed = 2,
        GemBlue = 3,
        GemBlack = 4,
        GemGreen = 5,
        GemYellow = 6,
        GemPurple = 7,
        Moves = 8
    }
  
    [Header("Roster Superstar Details")]

    [SerializeField]
    private Transform statTileGroup;

    [SerializeField]
    private ScrollRect statTileScroller;

    [SerializeField]
    private GameObject StatTilePrefab;

    [SerializeField]
    private UIToolTipController.Config statToolTipConfig;

    [SerializeField]
    private GameObject movesToolTipPrefab;

    [SerializeField]
    private Transform tokenGroup;

    [SerializeField]
    private GameObject tokenPrefab;

    [Space]

    [SerializeField]
    private GameObject levelUpGroup;

    [SerializeField]
    private GameObject levelUpToggleGroup;

    [SerializeField]
    private Text levelUpCostText;

    [SerializeField]
    private Text maxLevelUpText;

    [Space]

    [SerializeField]
    private GameObject enhanceButton;

    [SerializeField]
    private GameObject levelupButton;

    [SerializeField]
    private GameObject levelupTextObject;

    [SerializeField]
    private GameObject levelMaxObject;

    [SerializeField]
    private GameObject ssMaxObject;

    [SerializeField]
    private Text levelupTextPt1;

    [SerializeField]
    private Text levelupTextPt2;

    [SerializeField]
    private Text enhanceCostText;

    [SerializeField]
    private Image enhanceButtonImage;

    [SerializeField]
    private Text enhanceButtonLabel;

    [SerializeField]
    private Sprite enhanceAvailableSprite;

    [SerializeField]
    private Sprite enhanceUnavailableSprite;

    [Space]

    [SerializeField]
    private GameObject UnlockIcon_Prefab = null;

    [SerializeField]
    private GameObject UnlockIcon_Root = null;

    [Space]

    [SerializeField]
    private LORNETIAText TrainerText = null;

    [Header("Bottom Info Tweens")]

    [SerializeField]
    private UITweenController ShowBottomTween;

    [SerializeField]
    private UITweenController HideBottomTween;

    /// <summary>
    /// Keys read from UIScreen.ScreenInfo in Populate, and also used to pass the wrestler to the
    /// moves tooltip.
    /// </summary>
    public const string INFO_WRESTLER = "wrestler";
    public const string INFO_AUTO_LEVELUP = "autoLevelup";

    /// <summary>
    /// Backing field only. Assign through the wrestler property so the previous and current
    /// snapshots shift in step.
    /// </summary>
    private WrestlerItem _Wrestler;
    private bool autoLevelUp = false;
    private List<EnhanceInfo> UnlockFeatureList;
    
    private RosterSuperstarDetailStatTileController[] statTiles;
    private string[] statTitles;
    private Sprite[] statIcons;
    private int maxLevel;

    private int levelUpLevel;
    private int levelUpCost;

    private List<InventoryTileScript> tokenTiles = new List<InventoryTileScript>();
    private List<int> tokenRequiredAmount = new List<int>();

    /// <summary>
    /// Tier rarity, stats and buffs from the assignment before the current one. Only AnimateStats
    /// reads them, to animate from old to new.
    /// </summary>
    private int prevTierRarity;

    /// <summary>
    /// Still null until a second assignment. AnimateStats only runs when a wrestler was already
    /// set, so by then these hold the prior currStats.
    /// </summary>
    private float[] prevStats;
    private float[] currStats;

    private int currTierRarity;

    private List<BuffData> prevBuffs;
    private List<BuffData> currBuffs;
    private List<RosterSuperstarDetailStatTileController> trainerStatTiles = new List<RosterSuperstarDetailStatTileController>();

    public AudioClip arrowSound;
    public AudioClip clickSound;

    /// <summary>
    /// Kept so that a new Populate can stop an animation that is still running before it starts
    /// another or draws directly.
    /// </summary>
    private Coroutine animateStatsRoutine;

    #region VFX

    [Header("Level Up VFX")]

    [SerializeField]
    private float oneLevelUpDuration = 1.5f;

    [SerializeField]
    private float maxLevelUpDuration = 1.5f;

    [SerializeField]
    private float levelUpPauseDuration = 0.5f;

    [SerializeField]
    private float levelUpMinSpeed = 1f;

    /// <summary>
    /// Stagger between starting successive tile animations in AnimateStats.
    /// </summary>
    [SerializeField]
    private float delayBetweenStatAnimation = 0.2f;

    #endregion

    #region Evo/Awaken
    /// <summary>
    /// Captured in EvoWrestler before the server call, then passed to the evo sequence once the
    /// call succeeds.
    /// </summary>
    private WrestlerItem mEvoPrevWrestler = null;
    /// <summary>
    /// Starts at int.MaxValue. OnClickEnhance refreshes it, and ShowEvoConfirm formats it into the
    /// prompt text.
    /// </summary>
    private int mEvoCostInSoftCurrency = int.MaxValue;
    /// <summary>
    /// Set by ShowEvoConfirm. EvoWrestler reads it to award the achievement, and
    /// StartEvoEnhanceSequence reads it to choose the sequence mode.
    /// </summary>
    private bool mAwakening = false;
    #endregion

    private WrestlerItem wrestler
    {
        get { return _Wrestler; }
        // The order matters here: previous values are copied before the current ones are
        // recomputed. Buffs are looked up with the new wrestler's talent as the trainer level,
        // then filtered to user-type trainers.
        set
        {
            _Wrestler = value;

            prevTierRarity = currTierRarity;
            prevStats = currStats;
            prevBuffs = currBuffs;

            currTierRarity = _Wrestler.Form.TierRarityToInt();
            currStats = GetStats(_Wrestler);
            currBuffs = TrainerDataManager.Instance.
                GetActiveBuffsAsTrainer(wrestler.Form.GroupID, (int)currStats[(int)StatType.Talent], true);
            currBuffs = TrainerDataManager.Instance.GetFilteredBuff(currBuffs, TrainerData.TrainerType.User);
        }
    }

    public List<InventoryTileScript> TokenTiles
    {
        get { return tokenTiles; }
    }

    private int StatTypeCount
    {
        // Derived from the enum's names, so adding a StatType value resizes every array built from
        // it. Currently this is 9.
        get { return System.Enum.GetNames(typeof(StatType)).Length; }
    }

    /// <summary>
    /// Creates trainer rows on demand under the same group as the fixed rows, so they always sit
    /// after them. Tiles are only ever hidden, never removed. Returns null when statTiles does not
    /// match the enum count.
    /// </summary>
    private RosterSuperstarDetailStatTileController GetTrainerStatTileAt(int index)
    {
        if (statTiles.Length != System.Enum.GetNames(typeof(StatType)).Length)
            return null;

        while (trainerStatTiles.Count <= index)
            trainerStatTiles.Add(statTileGroup.
                InstantiateAsChild(StatTilePrefab).GetComponent<RosterSuperstarDetailStatTileController>());

        return trainerStatTiles[index];
    }

    public override void Setup()
    {
        // The prefabs pass through FixPrefab before anything is instantiated from them.
        StatTilePrefab = LORNETIAPrefabManager.Instance.FixPrefab(StatTilePrefab) as GameObject;
        movesToolTipPrefab = LORNETIAPrefabManager.Instance.FixPrefab(movesToolTipPrefab) as GameObject;
        tokenPrefab = LORNETIAPrefabManager.Instance.FixPrefab(tokenPrefab) as GameObject;

        int statTypeCount = StatTypeCount;
        // Clears the group, then creates one tile per StatType in enum order, so tile index equals
        // the StatType value.
        statTileGroup.DestroyAllChildren();
        statTiles = new RosterSuperstarDetailStatTileController[statTypeCount];

        for (int i = 0; i < statTypeCount; i++)
        {
            statTiles[i] = statTileGroup.InstantiateAsChild(StatTilePrefab).GetComponent<RosterSuperstarDetailStatTileController>();
        }

        // Vertical scrolling is turned on only when the content, measured right after the tiles
        // are created, is taller than the viewport.
        if (statTileScroller.content.GetHeight() > statTileScroller.viewport.GetHeight())
        {
            statTileScroller.vertical = true;
        }
        else
        {
            statTileScroller.vertical = false;
        }

        statTitles = new string[statTypeCount];
        statTitles[(int)StatType.Talent] = LORNETIALocalization.Get("!!TALENT_TITLE");
        statTitles[(int)StatType.MaxHealth] = LORNETIALocalization.Get("!!MAX_HEALTH");
        statTitles[(int)StatType.GemRed] = LORNETIALocalization.Get("!!GEM_RED_NAME");
        statTitles[(int)StatType.GemBlue] = LORNETIALocalization.Get("!!GEM_BLUE_NAME");
        statTitles[(int)StatType.GemBlack] = LORNETIALocalization.Get("!!GEM_BLACK_NAME");
        statTitles[(int)StatType.GemGreen] = LORNETIALocalization.Get("!!GEM_GREEN_NAME");
        statTitles[(int)StatType.GemYellow] = LORNETIALocalization.Get("!!GEM_YELLOW_NAME");
        statTitles[(int)StatType.GemPurple] = LORNETIALocalization.Get("!!GEM_PURPLE_NAME");
        statTitles[(int)StatType.Moves] = LORNETIALocalization.Get("!!BUTTON_MOVES");

        statIcons = new Sprite[statTypeCount];
        statIcons[(int)StatType.Talent] = Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.UpTalent);
        statIcons[(int)StatType.MaxHealth] = Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.UpHealth);
        statIcons[(int)StatType.GemRed] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Red);
        statIcons[(int)StatType.GemBlue] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Blue);
        statIcons[(int)StatType.GemBlack] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Black);
        statIcons[(int)StatType.GemGreen] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Green);
        statIcons[(int)StatType.GemYellow] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Yellow);
        statIcons[(int)StatType.GemPurple] = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(GemType.Purple);
        statIcons[(int)StatType.Moves] = Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewMove);
    }

    /// <summary>
    /// Refreshes the hub's level label and hides the level-preview text (a delta of 0 hides it).
    /// Any open tooltip is closed before the base cleanup runs.
    /// </summary>
    public override void Cleanup()
    {
        RosterSuperstarHubController hubCtrl = Singleton<UIManager>.Instance.GetScreen<RosterSuperstarHubController>();
        if (hubCtrl != null)
        {
            hubCtrl.UpdateSimpleLevelText();
        }

        UpdateLevelUpText(0);
        CloseToolTip();
        base.Cleanup();
    }

    public void CloseToolTip()
    {
        if (Singleton<UIToolTipController>.HasInstance &&
            Singleton<UIToolTipController>.Instance.IsActive())
        {
            Singleton<UIToolTipController>.Instance.OnClickClose();
        }
    }

    /// <summary>
    /// When the screen was opened with the auto-level-up flag, this acts as if the level-up button
    /// was pressed as soon as the intro ends.
    /// </summary>
    public override void OnIntroFinished()
    {
        if (autoLevelUp)
        {
            OnClickLevelUp();
        }
        RosterSuperstarHubController hubCtrl = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();

        if (hubCtrl != null)
        {
            hubCtrl.Handle3DModelVisibility();
        }
    }

    /// <summary>
    /// autoLevelUp is updated even when the method returns early. Passing the same WrestlerItem
    /// reference again keeps the current display without recomputing anything.
    /// </summary>
    public override void Populate(UIScreen.ScreenInfo info)
    {
        WrestlerItem wrestler = info.Get<WrestlerItem>(INFO_WRESTLER);
        autoLevelUp = info.TryGet<bool>(INFO_AUTO_LEVELUP);

        if (this.wrestler == wrestler)
            return;

        Populate(wrestler);
    }

    /// <summary>
    /// OneLevel targets level + 1. MaxLevel targets the highest affordable level, capped as in
    /// RefreshLevelUpLevelAndCost.
    /// </summary>
    enum LevelUpMode
    {
        OneLevel = 0,
        MaxLevel
    }

    private LevelUpMode _LevelUpMode;

    private LevelUpMode levelUpMode
    {
        get { return _LevelUpMode; }
        // Changing the mode recomputes the target and cost and then redraws the tiles with fresh
        // deltas, without animation.
        set
        {
            _LevelUpMode = value;
            RefreshLevelUpLevelAndCost();
            PopulateStats();
        }
    }

    public void OnDisable()
    {
        CloseToolTip();
    }

    /// <summary>
    /// Moves is the count of unlocked abilities. All other slots copy wrestler stats, stored as
    /// floats so buff values can share the lists.
    /// </summary>
    private float[] GetStats(WrestlerItem wrestler)
    {
        float[] stats = new float[StatTypeCount];

        stats[(int)StatType.Talent] = wrestler.Talent;
        stats[(int)StatType.MaxHealth] = wrestler.HP;
        stats[(int)StatType.GemRed] = wrestler.PWR;
        stats[(int)StatType.GemBlue] = wrestler.AGI;
        stats[(int)StatType.GemBlack] = wrestler.ATK;
        stats[(int)StatType.GemGreen] = wrestler.TEC;
        stats[(int)StatType.GemYellow] = wrestler.RES;
        stats[(int)StatType.GemPurple] = wrestler.CHT;
        stats[(int)StatType.Moves] = wrestler.GetUnlockedAbilityCount();

        return stats;
    }

    private void Populate(WrestlerItem wrestler)
    {
        // This check is made before the assignment. It compares superstar group IDs, so a new item
        // for the same group (for example after a level-up or evolution) animates, while switching
        // to another superstar draws directly.
        bool hadWrestlerAlready = this.wrestler != null && this.wrestler.Form.SSGroup.ID == wrestler.Form.SSGroup.ID;
        this.wrestler = wrestler;
        
        // Must run before the stats are drawn, because GetNextStats adds levelUpCost to XP to
        // preview the next values.
        RefreshLevelUpLevelAndCost();
        PopulateLevelUpGroup();
        PopulateTokens();
        PopulateUnlockFeatures();

        // Stops any animation still in progress so that two coroutines never drive the same tiles.
        if (animateStatsRoutine != null)
        {
            StopCoroutine(animateStatsRoutine);
            animateStatsRoutine = null;
        }

        if (hadWrestlerAlready)
        {
            animateStatsRoutine = StartCoroutine(AnimateStats());
        }
        else
        {
            PopulateStats();
        }
    }

    /// <summary>
    /// Builds two parallel lists: the nine fixed stats followed by one entry per current buff.
    /// Percent buffs are multiplied by 100 for display, so a Value of 0.05 shows as 5, and a next
    /// Value of 0.08 gives a delta of 3.
    /// </summary>
    private void PopulateStats()
    {
        List<float> currentStatsList = new List<float>(currStats);
        List<float> nextStatList = new List<float>(GetNextStats(true));

        // The next buffs come from the talent value the wrestler would have at the next step.
        List<BuffData> nextBuffs = TrainerDataManager.Instance.GetActiveBuffsAsTrainer(wrestler.Form.GroupID, (int)nextStatList[(int)StatType.Talent], true);

        foreach(var buff in currBuffs)
        {
            currentStatsList.Add(buff.ParamType == BuffData.BuffParamType.Flat ? buff.Value : buff.Value * 100);

            BuffData nextBuff = nextBuffs.Find(m => m.BuffID == buff.BuffID);
            // When a buff is missing from the next set, its next value falls back to the current
            // value, so its delta is 0.
            nextStatList.Add(nextBuff!= null ? nextBuff.ParamType == BuffData.BuffParamType.Flat ? nextBuff.Value : nextBuff.Value * 100 : currentStatsList[currentStatsList.Count - 1]);
        }

        // i stays at StatTypeCount after this loop, which lets the buff rows below address their
        // entries at i + j.
        int i = 0;
        for (; i < StatTypeCount; ++i)
        {
            var statTile = statTiles[i];
            int stat = (int)currentStatsList[i];
            // The subtraction is done on floats and then truncated. For example, 12.7 − 10.2 = 2.5
            // is shown as a delta of 2.
            int delta = (int)(nextStatList[i] - currentStatsList[i]);

            if (i == (int)StatType.Moves)
                statTiles[i].Populate(statIcons[i], statTitles[i], stat, delta, false, () => OnClickMovesInfo(statTile));
            else
                statTiles[i].Populate(statIcons[i], statTitles[i], stat, delta, false);
        }

        int j = 0;
        for (; j < currBuffs.Count; ++j)
        {
            int statIndex = i + j;
            var buff = currBuffs[j];
            var statTile = GetTrainerStatTileAt(j);
            int stat = (int)currentStatsList[statIndex];
            int delta = (int)(nextStatList[statIndex] - currentStatsList[statIndex]);

            statTile.gameObject.SetActive(true);
            statTile.Populate(Singleton<SharedSpritesHolder>.Instance.
                GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewTrainerSkill),
                LORNETIALocalization.Get("!!TRAINER_SKILL"), stat, delta, buff.ParamType == BuffData.BuffParamType.Percent, () => OnClickTrainerSkillInfo(statTile, buff));
        }

        // Trainer tiles beyond the current buff count, created for an earlier wrestler, are hidden
        // rather than destroyed.
        for (; j < trainerStatTiles.Count; ++j)
        {
            trainerStatTiles[j].gameObject.SetActive(false);
        }

        RosterSuperstarHubController hubCtrl = Singleton<UIManager>.Instance.GetScreen<RosterSuperstarHubController>();
        if (hubCtrl != null)
        {
            hubCtrl.UpdateLevelUpStatus();
        }
    }

    /// <summary>
    /// Animates each row from its previous to its current value, staggered by
    /// delayBetweenStatAnimation. Once every tile has reported completion, it plays arrow tweens
    /// showing the delta to the next level. A tier or rarity change adds a pause, reveals the
    /// bottom section and pulses the hub's stars.
    /// </summary>
    private IEnumerator AnimateStats()
    {
        bool tierRarityChange = prevTierRarity != currTierRarity;

        List<float> fromStats = new List<float>(prevStats);
        List<float> toStats = new List<float>(currStats);
        List<float> nextStats = new List<float>(GetNextStats());

        List<BuffData> nextBuffs = TrainerDataManager.Instance.
                GetActiveBuffsAsTrainer(wrestler.Form.GroupID, (int)nextStats[(int)StatType.Talent], true);
        
        foreach (var buff in currBuffs)
        {
            // A buff that is new in the current set starts its animation from 0. Buffs that
            // existed only before are not shown, because the loop walks currBuffs.
            BuffData prevBuff = prevBuffs.Find(m => m.BuffID == buff.BuffID);
            fromStats.Add(prevBuff != null ? prevBuff.ParamType == BuffData.BuffParamType.Flat ? prevBuff.Value : prevBuff.Value * 100 : 0);
            toStats.Add(buff.ParamType == BuffData.BuffParamType.Flat ? buff.Value : buff.Value * 100);

            BuffData nextBuff = nextBuffs.Find(m => m.BuffID == buff.BuffID);
            nextStats.Add(nextBuff != null ? nextBuff.ParamType == BuffData.BuffParamType.Flat ? nextBuff.Value : nextBuff.Value * 100 : toStats[toStats.Count - 1]);
        }

        // The longer maxLevelUpDuration is used for max-level jumps and for any tier or rarity
        // change.
        float duration = (levelUpMode == LevelUpMode.OneLevel && !tierRarityChange) ? oneLevelUpDuration : maxLevelUpDuration;
        // Each tile's completion callback increments this. The wait below needs one callback from
        // each of the StatTypeCount + currBuffs.Count tiles.
        int isDone = 0;

        int i = 0;
        for (; i < StatTypeCount; ++i)
        {
            var statTile = statTiles[i];
            int fromStat = (int)fromStats[i];
            int toStat = (int)toStats[i];


            // Only the Moves row gets an info-button callback. The other fixed rows pass null.
            if (i == (int)StatType.Moves)
            {
                statTiles[i].AnimateOriginalValue(
                    statIcons[i],
                    statTitles[i],
                    fromStat, toStat, false,
                    () => OnClickMovesInfo(statTile), duration, () => { isDone += 1; });
            }
            else
            {
                statTiles[i].AnimateOriginalValue(
                    statIcons[i],
                    statTitles[i],
                    fromStat, toStat, false,
                    null, duration, () => { isDone += 1; });
            }

            yield return new WaitForSeconds(delayBetweenStatAnimation);
        }

        int j = 0;
        for (; j < currBuffs.Count; ++j)
        {
            int statIndex = i + j;
            var buff = currBuffs[j];
            var statTile = GetTrainerStatTileAt(j);
            int fromStat = (int)fromStats[statIndex];
            int toStat = (int)toStats[statIndex];

            statTile.gameObject.SetActive(true);

            statTile.AnimateOriginalValue(Singleton<SharedSpritesHolder>.Instance.
                GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewTrainerSkill),
                LORNETIALocalization.Get("!!TRAINER_SKILL"), fromStat, toStat, buff.ParamType == BuffData.BuffParamType.Percent,
                () => OnClickTrainerSkillInfo(statTile, buff), duration, () => { isDone += 1; });

            yield return new WaitForSeconds(delayBetweenStatAnimation);
        }

        for (; j < trainerStatTiles.Count; ++j)
        {
            trainerStatTiles[j].gameObject.SetActive(false);
        }
        
        // Polls once per frame until every started tile animation has completed.
        while (isDone < StatTypeCount + currBuffs.Count)
            yield return null;

        // Arrow tweens show the current value together with the delta to the next value.
        for (i = 0; i < StatTypeCount; ++i)
        {
            statTiles[i].PlayArrowTween((int)toStats[i], (int)(nextStats[i]- toStats[i]));
        }

        for (j = 0; j < currBuffs.Count; ++j)
        {
            // i equals StatTypeCount here, left over from the loop above, so i + j addresses the
            // buff entries.
            GetTrainerStatTileAt(j).PlayArrowTween((int)toStats[i+j], (int)(nextStats[i + j] - toStats[i + j]));
        }
        Singleton<LORNETIASoundPlayer>.Instance.Play(arrowSound, false);

        if (tierRarityChange)
        {
            yield return new WaitForSeconds(oneLevelUpDuration);

            ShowBottomSection(true);
        }

        RosterSuperstarHubController hubCtrl = Singleton<UIManager>.Instance.GetScreen<RosterSuperstarHubController>();
        if (hubCtrl != null)
        {
            hubCtrl.UpdateLevelUpStatus();
        }

        if (tierRarityChange)
        {
            StartCoroutine(hubCtrl.PulseStars(1f));
        }

        // Clearing the handle tells Populate that nothing is left to stop.
        animateStatsRoutine = null;
    }

    private void RefreshLevelUpLevelAndCost()
    {
        // At max level nothing is recalculated: the previous maxLevel, levelUpLevel and
        // levelUpCost remain, and RefreshLevelUpGroup is not called from here.
        if (wrestler.IsMaxLevel())
            return;

        // Highest level reachable with the current XP and soft currency. It is capped below at
        // current + 1 and above at MaxLevelUpCap levels. For example, at level 10 with cap 10: an
        // affordable level of 25 gives 20, and an affordable level of 10 gives 11.
        maxLevel = wrestler.Form.XpTable.GetMaxLevelWithCurrentInventory((int)wrestler.Xp, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency, wrestler.MaxLevel);
        int levelsRequired = maxLevel - wrestler.Level;
        
        if (levelsRequired > MiscParams.MaxLevelUpCap)
        {
            maxLevel = wrestler.Level + MiscParams.MaxLevelUpCap;
        }

        if (maxLevel == wrestler.Level)
        {
            maxLevel = wrestler.Level + 1;
        }

        switch (levelUpMode)
        {
            case LevelUpMode.OneLevel:
                levelUpLevel = wrestler.IsMaxLevel() ? wrestler.MaxLevel : wrestler.Level + 1;
                // The cost is the XP still needed for the next level. OnClickLevelUp compares it
                // directly with soft currency, and TutorialLevelUp spends that much currency and
                // adds that much XP.
                levelUpCost = wrestler.GetLevelData().mRemainingXPToLevelUp;
                break;
            case LevelUpMode.MaxLevel:
                levelUpLevel = maxLevel;
                // The cost is the XP gap from the current XP to the target level's total.
                levelUpCost = wrestler.Form.XpTable.GetXpToReachLevel(maxLevel) - (int)wrestler.Xp;
                break;
        }

        RefreshLevelUpGroup();
    }

    /// <summary>
    /// There are three cases. In Fuse mode, the saved wrestler matching the hub's current superstar
    /// group is used, and the local wrestler variable shadows the property. At max level, the stats
    /// come from the next form, or the same stats (zero deltas) when there is none. Otherwise the
    /// preview adds levelUpCost XP.
    /// </summary>
    private float[] GetNextStats(bool getStatsAfterFuse = false)
    {
        float[] stats;

        if (getStatsAfterFuse && Singleton<EvoSequenceController>.Instance.CurrentEvoMode == EvoSequenceMode.Fuse)
        {
            var hubCtrl = Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();

            var wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerBySSGroupID(hubCtrl.CURRENT_WRESTLER.Form.SSGroup.ID);
            stats = GetStats(wrestler);
        }
        else if (this.wrestler.IsMaxLevel())
        {
            WrestlerItem nextSS = wrestler.CreateNextSS();

            if (nextSS != null)
            {
                stats = GetStats(nextSS);
            }
            else
            {
                stats = GetStats(wrestler);
            }
        }
        else
        {
            // XP is raised only long enough to read the derived stats and is then restored. The
            // restore must follow GetStats, or the preview XP would stay on the item.
            int prevXP = wrestler.Xp;

            wrestler.Xp += levelUpCost;
            stats = GetStats(wrestler);
            wrestler.Xp = prevXP;
        }

        return stats;
    }

    /// <summary>
    /// A positive delta shows "Lv N" and the target N + delta. A delta of zero or below hides the
    /// text.
    /// </summary>
    private void UpdateLevelUpText(int delta = 0)
    {
        if (delta > 0)
        {
            levelupTextPt2.text = (wrestler.Level + delta).ToString();
            levelupTextObject.SetActive(true);
        }
        else
        {
            levelupTextObject.SetActive(false);
            return;
        }

        levelupTextPt1.text = LORNETIALocalization.Get("!!LV") + " " + wrestler.Level.ToString();
    }

    private void PopulateTokens()
    {
        // Requirements are read from the form's evo parameter. The tiles and the amount list are
        // rebuilt together, so index i in each refers to the same token.
        EvoRequiredTokenInfo info = EvoTableDataManager.Instance.GetEvoRequiredTokenInfo(wrestler.Form.EvoParameter);
        tokenGroup.DestroyAllChildren();
        tokenTiles.Clear();
        tokenRequiredAmount.Clear();
        bool canEvolveTier = true;

        // Gold-tier wrestlers show tokens only when CanEvolve allows it. All other tiers always
        // show them.
        if (wrestler.Form.Tier == WrestlerTier.Gold)
        {
            canEvolveTier = wrestler.CanEvolve();
        }

        if (canEvolveTier)
        {
            IEnumerable<TokenData> tokens = info.GetCombinedSortedTokens();
            var requiredToken = info.GetRequiredTokenAmounts();

            foreach (TokenData token in tokens)
            {
                var tile = tokenGroup.InstantiateAsChild(tokenPrefab).GetComponent<InventoryTileScript>();
                // A tile without an InventoryTileScript is skipped in both lists, which keeps the
                // indexes aligned.
                if (tile)
                {
                    tile.PopulateEvoTokens(token, requiredToken[token.ID], OnClickToken);
                    tokenTiles.Add(tile);
                    tokenRequiredAmount.Add(requiredToken[token.ID]);
                }
            }
        }

        if (TrainerText != null)
        {
            WrestlerTier nextTier = WrestlerTier.Bronze;
            int nextRarity = 1;

            wrestler.GetNextTierAndRarity(out nextTier, out nextRarity);

            // Fills the <rarity>, <tier> and <evo_type> placeholders. The enhance wording is used
            // when the next rarity equals the current one, and the evo wording otherwise. The text
            // is visible only when tokens are shown.
            string txt = string.Empty;
            txt = LORNETIALocalization.Get("!!ROSTER_TRAINER_REQUIRED");
            txt = txt.Replace("<rarity>", nextRarity.ToString());
            txt = txt.Replace("<tier>", nextTier.ToLocalizedString());
            if (wrestler.Form.Rarity != nextRarity)
            {
                txt = txt.Replace("<evo_type>", LORNETIALocalization.Get("!!ROSTER_ENHANCE_INFO_EVO"));
            }
            else
            {
                txt = txt.Replace("<evo_type>", LORNETIALocalization.Get("!!ROSTER_ENHANCE_INFO_ENHANCE"));
            }
            TrainerText.text = txt;
            TrainerText.gameObject.SetActive(canEvolveTier);
        }
    }

    /// <summary>
    /// Refreshes each tile against its required amount, then redraws the level-up group, since
    /// enhance availability depends on token counts.
    /// </summary>
    public void UpdateTokenAmounts()
    {
        for (int i = 0; i < tokenTiles.Count; i++)
        {
            if (tokenTiles[i] != null)
            {
                tokenTiles[i].UpdateEvoTokensAmount(tokenRequiredAmount[i]);
            }
        }

        PopulateLevelUpGroup();
    }

    /// <summary>
    /// Rebuilds the unlock icons from the features available at the next rarity, following the same
    /// Gold-tier CanEvolve rule as the tokens.
    /// </summary>
    private void PopulateUnlockFeatures()
    {
        if (UnlockIcon_Root.transform.childCount > 0)
        {
            UnlockIcon_Root.transform.DestroyAllChildren();
        }

        UnlockFeatureList = RosterSuperstarEnhancePopupController.GetSSEnhanceInfoAtNextRarity(wrestler);

        bool canEvolveTier = true;

        if (wrestler.Form.Tier == WrestlerTier.Gold)
        {
            canEvolveTier = wrestler.CanEvolve();
        }

        if (canEvolveTier)
        {
            // Entries are grouped by icon sprite, and the count becomes the badge number. For
            // example, two NewMove entries sharing one sprite give one icon with badge 2. For
            // NewTrainerSkill, the count is overwritten by the entry's BadgeCount.
            Dictionary<Sprite, int> iconList = new Dictionary<Sprite, int>();
            foreach (var x in UnlockFeatureList)
            {
                if (iconList.ContainsKey(x.IconSprite))
                {
                    iconList[x.IconSprite]++;
                }
                else
                {
                    iconList[x.IconSprite] = 1;
                }
                if (x.Type == EnhanceInfo.InfoType.NewTrainerSkill)
                {
                    iconList[x.IconSprite] = x.BadgeCount;
                }
            }

            foreach (var key in iconList)
            {
                var icon = UnlockIcon_Root.InstantiateAsChild(UnlockIcon_Prefab);
                var iconController = icon.GetComponent<UnlockFeatureTileController>();
                if (iconController != null)
                {
                    // Clicking any icon opens the enhance popup with the full feature list, not
                    // only that icon's group.
                    iconController.Populate(key.Key, key.Value, OnClickUnlockFeatureIcon);
                }
            }
        }
    }

    private void OnClickUnlockFeatureIcon()
    {
        RosterSuperstarEnhancePopupController.OpenEnhancePopup(wrestler, UnlockFeatureList);
    }

    /// <summary>
    /// Texts update only while the group is active. The local maxLevel flag shadows the field, so
    /// the "+N" label uses this.maxLevel. For example, at level 10 with maxLevel 20 the label shows
    /// "+10".
    /// </summary>
    private void RefreshLevelUpGroup()
    {
        if (levelUpGroup.activeSelf)
        {
            bool maxLevel = wrestler.IsMaxLevel();

            maxLevelUpText.text = "+" + (this.maxLevel - wrestler.Level);
            levelUpCostText.text = levelUpCost.ToString();

            levelMaxObject.SetActive(maxLevel);
        }

        // Always updates the level preview, even when the group is hidden.
        UpdateLevelUpText(levelUpLevel - wrestler.Level);
    }
    
    private void PopulateLevelUpGroup()
    {
        bool canEvolveTier = wrestler.CanEvolve();
        bool canAwaken = wrestler.CanAwakening();
        bool maxLevel = wrestler.IsMaxLevel();

        // The group is hidden only when the wrestler is at max level and can neither evolve nor
        // awaken. ssMaxObject is shown in exactly that case.
        levelUpGroup.SetActive(!(!(canEvolveTier || canAwaken) && maxLevel));
        ssMaxObject.SetActive(!levelUpGroup.activeSelf);

        levelUpToggleGroup.SetActive(!maxLevel);
        RefreshLevelUpGroup();

        var screen = Singleton<UIManager>.Instance.GetScreen<RosterSuperstarHubController>();
        if (screen != null)
        {
            screen.UpdateSimpleLevelText();
        }

        // At max level with evolve or awaken possible, the enhance button replaces the level-up
        // button.
        bool showEnhanceButton = (canEvolveTier || canAwaken) && maxLevel;
        enhanceButton.SetActive(showEnhanceButton);
        levelupButton.SetActive(!showEnhanceButton);
        if (enhanceButton.activeSelf)
        {
            // The cost is looked up with rarity − 1 and the tier's integer value, and compared
            // with soft currency below.
            long costEvoHC = EvoParams.Instance.EvoCostInSoftCurrency((wrestler.Form.Rarity - 1), (int)wrestler.Form.Tier);
            enhanceCostText.text = costEvoHC.ToString();

            // The available sprite needs all moves at max level, enough soft currency and every
            // required token.
            bool enhanceActive = wrestler.IsAllMovesAtMaxLevel() &&
                costEvoHC <= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency &&
                RosterTokenEvoController.IsEvoRequiredTokenMeet(wrestler.Form.ID);
            enhanceButtonImage.sprite = (!enhanceActive) ? enhanceUnavailableSprite : enhanceAvailableSprite;
            enhanceButtonLabel.text = canEvolveTier ? LORNETIALocalization.Get("!!BUTTON_EVO") : LORNETIALocalization.Get("!!BUTTON_AWAKENING");
        }
        // This runs after the block above, so a wrestler in a fight card or faction feud always
        // gets a non-interactable button with the unavailable sprite.
        enhanceButton.GetComponent<Button>().interactable = !wrestler.InFightCard && !wrestler.InFactionFeud;

		if (wrestler.InFightCard || wrestler.InFactionFeud) {
			enhanceButtonImage.sprite = enhanceUnavailableSprite;
		}
    }
    
    /// <summary>
    /// The wrestler is passed to the tooltip prefab under INFO_WRESTLER and anchored to the tile's
    /// info button.
    /// </summary>
    private void OnClickMovesInfo(RosterSuperstarDetailStatTileController tile)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add(INFO_WRESTLER, wrestler);
        Singleton<UIToolTipController>.Instance.
            Show(tile.InfoButton, statToolTipConfig, movesToolTipPrefab, info);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
    }

    /// <summary>
    /// Shows the buff's description text as the tooltip.
    /// </summary>
    private void OnClickTrainerSkillInfo(RosterSuperstarDetailStatTileController tile, BuffData buff)
    {
        Singleton<UIToolTipController>.Instance.
            Show(tile.InfoButton, statToolTipConfig, buff.Desc, -1);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
    }
    
    /// <summary>
    /// Pushes the token requirement screen for this wrestler and the token ID of the clicked tile.
    /// </summary>
    private void OnClickToken(InventoryTileScript tile)
    {
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("current_wrestler", wrestler);
        info.Add("current_token", ((TokenData)tile.data).ID);

        UIScreen screen = UIPrefabs.GetPrefab<UIScreen>("frontEnd_ss_token_requirement");
        Singleton<UIManager>.Instance.QueuePush(screen, info);
    }

    /// <summary>
    /// Only the "on" event changes the mode, so the paired "off" event from the other toggle does
    /// not recompute twice.
    /// </summary>
    public void OnToggleOneLevelUp(bool isOn)
    {
        if (isOn)
            levelUpMode = LevelUpMode.OneLevel;
    }

    public void OnToggleMaxLevelUp(bool isOn)
    {
        if (isOn)
            levelUpMode = LevelUpMode.MaxLevel;
    }
    
    /// <summary>
    /// The checks run in order: currency, then max level, then the level-up itself. While the
    /// tutorial is unfinished and the "Backstage2" block is incomplete, a shortfall returns
    /// silently instead of showing a popup.
    /// </summary>
    public void OnClickLevelUp()
    {
        if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency < levelUpCost)
        {
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete() && !Singleton<TutorialController>.Instance.IsBlockComplete("Backstage2"))
            {
                return;
            }

            Singleton<SimplePopupController>.Instance.
                    ShowNotEnoughSoftCurrency(LORNETIALocalization.Get("!!Err_Not_Enough_Coin_Levelup"), levelUpCost, true,
                    LORNETIALocalization.Get("!!Err_Not_Enough_Coin"));
        }
        else if (wrestler.Level >= wrestler.MaxLevel)
        {
            ShowAlreadyMaxPopup();
        }
        else
        {
            LevelUp();
        }
    }

    /// <summary>
    /// The checks run in order: moves at max level, soft currency, then tokens. If tokens are
    /// short, the requirement screen opens for the first tile whose owned count is below its
    /// requirement.
    /// </summary>
    public void OnClickEnhance()
    {
        mEvoCostInSoftCurrency = (int)EvoParams.Instance.EvoCostInSoftCurrency((wrestler.Form.Rarity - 1), (int)wrestler.Form.Tier);
        
        if (!wrestler.IsAllMovesAtMaxLevel())
        {
            ShowMovesNotAtMaxLevelPopup();
        }
        else if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency < mEvoCostInSoftCurrency)
        {
            Singleton<SimplePopupController>.Instance.
                    ShowNotEnoughSoftCurrency(LORNETIALocalization.Get("!!NEED_MONEY_DESCRIPTION"), mEvoCostInSoftCurrency, true,
                    LORNETIALocalization.Get("!!NEED_MONEY_TITLE"));
        }
        else if (!RosterTokenEvoController.IsEvoRequiredTokenMeet(wrestler.Form.ID))
        {
            var evoTokenInfo = EvoTableDataManager.Instance.GetEvoRequiredTokenInfo(wrestler.Form.EvoParameter);
            var requiredTokenList = evoTokenInfo.GetRequiredTokenAmounts();

            foreach (InventoryTileScript requiredTokenTile in tokenTiles)
            {
                TokenData data = requiredTokenTile.data as TokenData;
                if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(data) < requiredTokenList[data.ID])
                {
                    OnClickToken(requiredTokenTile);
                    break;
                }
            }
        }
        else
        {
            // With DevTrainer_Active set, a local confirm prompt is shown instead of pushing the
            // evo management screen.
            if (Singleton<UIManager>.Instance.DevTrainer_Active)
            {
                ShowEvoConfirm();
                return;
            }

            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("SS_Org", wrestler.Form.ID);

            UIScreen screen = UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_management_evo");
            Singleton<UIManager>.Instance.QueuePush(screen, info);
        }
    }

    public void ShowBottomSection(bool show)
    {
        if (show)
            ShowBottomTween.Play();
        else
            HideBottomTween.Play();
    }

    /// <summary>
    /// When CanEvolve is true, the prompt describes a rarity step (rarity to rarity + 1). Otherwise
    /// it describes an awakening to the tier whose integer is one higher. It also sets mAwakening,
    /// which the callbacks later read.
    /// </summary>
    public void ShowEvoConfirm()
    {
        int rarity = wrestler.Form.Rarity;
        int tier = (int)wrestler.Form.Tier;

		if (wrestler.CanEvolve())
		{
			string title = LORNETIALocalization.Get("!!EVO_TITLE");
			string msg = LORNETIALocalization.Get("!!EVO_DESC");
			msg = string.Format(msg, mEvoCostInSoftCurrency, LORNETIALocalization.Get("!!CURRENCY_SOFT"), wrestler.Form.Name, rarity, rarity + 1);

			mAwakening = false;
			Singleton<SimplePopupController>.Instance.ShowPrompt(title, msg, EvoWrestler, EvoCancel);
		}
		else
		{
			string title = LORNETIALocalization.Get("!!AWAKENING_TITLE");
			string msg = LORNETIALocalization.Get("!!AWAKENING_DESC");
			WrestlerTier nextTier = (WrestlerTier)((int)wrestler.Form.Tier + 1);
			msg = string.Format(msg, mEvoCostInSoftCurrency,
				LORNETIALocalization.Get("!!CURRENCY_SOFT"),
				wrestler.Form.Name,
				wrestler.Form.Tier.ToLocalizedString(),
				((WrestlerTier)((int)wrestler.Form.Tier + 1)).ToLocalizedString());

			mAwakening = true;
			Singleton<SimplePopupController>.Instance.ShowPrompt(title, msg, EvoWrestler, EvoCancel);
		}
	}

	#region Callback

	/// <summary>
	/// Captures the wrestler before the server call. BlockTillMessage is registered before Execute
	/// so the blocking wait covers the reply.
	/// </summary>
	private void EvoWrestler()
	{
		mEvoPrevWrestler = wrestler;

		// The banner mode comes from CanEvolve at the time of the click.
		EvoSequenceMode mode = wrestler.CanEvolve() ? EvoSequenceMode.Evolution : EvoSequenceMode.Awakening;
		Singleton<EvoSequenceController>.Instance.ShowLevelUpBanner(mode);

		if (mAwakening)
		{
			GameAchievementDataDataManager.Instance.
				SetAchievement(AchievementConditionType.AwakenWrestler, 1);
		}

		if (mEvoPrevWrestler != null)
		{
			TFServerOp op = Multiplayer.Multiplayer.EvoWrestler(Singleton<SessionManager>.Instance.theSession, mEvoPrevWrestler.Form.ID, EvoCallback);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.EVO_WRESTLER, null, op);
			op.Execute();
		}
	}

	/// <summary>
	/// The banner is hidden whether or not the call succeeded. Only success starts the enhance
	/// sequence.
	/// </summary>
	private void EvoCallback(bool success, Dictionary<string, object> dict)
	{
		Singleton<EvoSequenceController>.Instance.HideLevelUpBanner(() =>
		{
			if (success)
			{
				//Evo Enhance Update Sequence
				StartCoroutine(StartEvoEnhanceSequence());
			}
		});
	}

	/// <summary>
	/// Waits one frame, then passes the captured pre-evolution wrestler to EvoSequenceController in
	/// the mode chosen earlier.
	/// </summary>
	public IEnumerator StartEvoEnhanceSequence()
	{
		yield return null;
		EvoSequenceMode mode = mAwakening ? EvoSequenceMode.Awakening : EvoSequenceMode.Evolution;
        Singleton<EvoSequenceController>.Instance.StartEvoEnhanceSequence(mEvoPrevWrestler, null, mode);
    }

    private void EvoCancel()
    {
    }

    /// <summary>
    /// Reads WrestlerStat values 0 to 8 by integer cast.
    /// </summary>
    private int[] GetPlayerStats(WrestlerItem _w)
    {
        int[] stats = new int[9];

        for (int i = 0; i < stats.Length; i++)
        {
            stats[i] = _w.GetStat((WrestlerStat)i);
        }

        return stats;
    }

    #endregion

    #region Error Popup

    /// <summary>
    /// Shows the missing-tokens message. When the popup has a cell panel, it adds an upsell bag
    /// chosen by the wrestler's main gem index, falling back to NoToken_SellItem_ID when the index
    /// is past the array. The panel is built at once if the bag is already cached, and after a
    /// request otherwise.
    /// </summary>
    private void DontHaveAllEvoTokens()
    {
        string title = LORNETIALocalization.Get("!!NEED_TOKENS_TITLE");
        string subtitleTextID = wrestler.CanEvolve() ?
            "!!NEED_EVO_TOKENS_DESCRIPTION"
            : "!!NEED_AWAKEN_TOKENS_DESCRIPTION";
        string subtitle = string.Format(LORNETIALocalization.Get(subtitleTextID), wrestler.Form.Name);
        Singleton<SimplePopupController>.Instance.ShowMessage(title, subtitle);

        if (Singleton<SimplePopupController>.Instance.CellPanel_Root != null)
        {
            int gemIndex = Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(wrestler.GetMainGemType());
            string bagID = MiscParams.NoToken_SellItem_ID;
            if (gemIndex < MiscParams.GrabBagID_Token_Upsell.Length)
            {
                bagID = MiscParams.GrabBagID_Token_Upsell[gemIndex];
            }
            
            if (Singleton<GrabBagManager>.Instance.purchaseableGrabBags.ContainsKey(bagID))
            {
                RequestPurchasableBagsCallback(true);
            }
            else
            {
                Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Currency, RequestPurchasableBagsCallback, false);
            }
        }

        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    /// <summary>
    /// Clears and shows the cell panel, repeats the caller's bag choice, and adds a sell panel for
    /// that bag.
    /// </summary>
    private void RequestPurchasableBagsCallback(bool success)
    {
        Singleton<SimplePopupController>.Instance.CellPanel_Root.transform.DestroyAllChildren();
        Singleton<SimplePopupController>.Instance.CellPanel_Root.SetActive(true);

        GameObject tileObj = null;
        int gemIndex = Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(wrestler.GetMainGemType());
        string bagID = MiscParams.NoToken_SellItem_ID;
        if (gemIndex < MiscParams.GrabBagID_Token_Upsell.Length)
        {
            bagID = MiscParams.GrabBagID_Token_Upsell[gemIndex];
        }
        tileObj = Singleton<GrabBagManager>.Instance.AddGrabBagSellPanel(OnProcessGrabBagTile,
                                                                            Singleton<SimplePopupController>.Instance.CellPanel_Root,
                                                                            Singleton<StoreMain>.Instance.GrabBagPrefab,
                                                                            bagID);
    }

    /// <summary>
    /// Closes the popup first. Only offer tiles then open the grab bag screen with their bag info.
    /// </summary>
    public void OnProcessGrabBagTile(StoreTile tile)
    {
        Singleton<SimplePopupController>.Instance.OnClickClose();

        var offerTile = tile as StoreOfferTile;
        if (offerTile)
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("grabbag", offerTile.grabBagInfo);

            Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);
        }
    }

    private void ShowAlreadyMaxPopup()
    {
        string title = LORNETIALocalization.Get("!!Err_Wrestler_Max_Level_Title");
        string subtitleTextID = "!!Err_Already_MaxLevelup";
        string subtitle = string.Format(LORNETIALocalization.Get(subtitleTextID), wrestler.Form.Name);
        Singleton<SimplePopupController>.Instance.ShowMessage(title, subtitle);

        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    /// <summary>
    /// Collects the names of innate abilities below their max level, skipping empty slots, and
    /// appends them one per line after the message.
    /// </summary>
    private void ShowMovesNotAtMaxLevelPopup()
    {
        List<string> nonMaxAbilityNameList = new List<string>();
        for (int i = 0; i < wrestler.InnateCards.Length; ++i)
        {
            var ability = wrestler.InnateCards[i];

            if (ability == null || ability.AbilityLevel == ability.AbilityMaxLevel(wrestler))
                continue;

            nonMaxAbilityNameList.Add(ability.Form.Name);
        }

        string title = LORNETIALocalization.Get("!!ERR_NOT_ALL_MOVES_MAX");
        string msg = wrestler.CanEvolve() ?
            LORNETIALocalization.Get("!!ERR_NOT_ALL_MOVES_MAX_EVO") :
            LORNETIALocalization.Get("!!ERR_NOT_ALL_MOVES_MAX_AWAKENING");
        msg = string.Format("{0}\n{1}", msg, string.Join("\n", nonMaxAbilityNameList.ToArray()));
        Singleton<SimplePopupController>.Instance.ShowMessage(title, msg);

        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }
    #endregion

    #region Level Up

    private void LevelUp()
    {
        // After the tutorial, the server op gets a multi-level flag that is true when the target
        // is more than one level above the current level, plus the number of levels to gain.
        if (Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            Singleton<EvoSequenceController>.Instance.ShowLevelUpBanner(EvoSequenceMode.LevelUp);
            int levelRequired = levelUpLevel - wrestler.Level;
            TFServerOp op = Multiplayer.Multiplayer.LevelUpWrestler(Singleton<SessionManager>.Instance.theSession, wrestler.Form.ID, levelUpLevel > wrestler.Level + 1, levelRequired, LevelUpCallback);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.LEVEL_UP_WRESTLER, null, op);
            op.Execute();
        }
        else
        {
            TutorialLevelUp();
        }
    }

    /// <summary>
    /// Tutorial path, with no server op: spends levelUpCost soft currency locally under an
    /// analytics transaction, adds the same amount of XP, refills health and calls the callback
    /// with success.
    /// </summary>
    private void TutorialLevelUp()
    {
        var ctx = new Dictionary<string, object>();
        ctx["context"] = wrestler.Form.ID;
        WPAnalyticsTransaction transaction = new WPAnalyticsTransaction("progression", "Superstar Level Up", ctx);
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ConsumeCurrencyFromInventoryLocal("SoftCurrency", levelUpCost, transaction);

        wrestler.Xp += levelUpCost;
        SetBonusHealthRecovery(1);
        LevelUpCallback(true, null);
    }

    /// <summary>
    /// The rate scales max HP into the current HP. For example, rate 1 with HP 200 sets 200, and
    /// 0.5 would set 100. Injured wrestlers are left unchanged.
    /// </summary>
    private void SetBonusHealthRecovery(float rate)
    {
        if (!wrestler.IsInjured())
        {
            int maxHP = wrestler.HP;
            int newBonusHP = (int)(rate * maxHP);
            wrestler.SetCurrentHP(newBonusHP);
        }
    }

    /// <summary>
    /// On success, the same wrestler is repopulated through the private overload, which skips the
    /// same-reference check. Because the group ID matches, AnimateStats runs.
    /// </summary>
    private void LevelUpCallback(bool success, Dictionary<string, object> dict)
    {
        Singleton<EvoSequenceController>.Instance.HideLevelUpBanner(() =>
        {
            if (success)
            {
                Populate(wrestler);
                Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumTotalTalent(success);
            }
        });
    }
    #endregion

    #region Public
    /// <summary>
    /// Makes one new, unparented and inactive object per token tile, placed at the tile's world
    /// position and copying its image. The returned objects are not tracked by this class.
    /// </summary>
    public List<GameObject> GetDuplicatedTokenObj()
    {
        List<GameObject> duplicatedTokens = new List<GameObject>();

        foreach (InventoryTileScript tile in tokenTiles)
        {
            var duplicatedObj = new GameObject();
            tile.ItemImage.gameObject.CopyComponentInChildren<Image>(duplicatedObj);
            duplicatedObj.transform.parent = null;
            duplicatedObj.transform.position = tile.transform.position;
            duplicatedTokens.Add(duplicatedObj);
            duplicatedObj.SetActive(false);
        }
        return duplicatedTokens;
    }
    #endregion
}
