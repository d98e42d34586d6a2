/*
 * Levels up a wrestler's ability by spending posters as training points (TP). Populate loads the
 * ability, the wrestler, the TP cost table and the bonus modifiers, then fills the move tile and
 * texts. RefreshPoster then expands the player's sorted posters into one scroller cell per copy.
 * Toggling a cell (OnClickPoster) recomputes preview XP in RefreshUpgradeParameters and animates
 * the preview bar through PreviewFillAnimationCoroutine, whose handle in mPreviewAnimation lets
 * later calls stop it. OnClickConsume stops that animation and runs UpgradeMoveCardCoroutine,
 * which animates the real bar, saves level and XP, removes the selected posters, grants tracker
 * rewards and calls Populate again.
 */
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class MoveUpgradeController : Singleton<MoveUpgradeController>
{
    /// <summary>
    /// Per-frame cap on how far the upgrade bar's fill (level plus fraction) may move; a one-level
    /// gain takes at least 25 frames at 0.04.
    /// </summary>
    private const float UPGRADE_FILL_UPDATE_AMOUNT_MAX = 0.04f;
    /// <summary>
    /// Per-frame cap for the preview bar; at 0.2 a one-level gain takes at least 5 frames.
    /// </summary>
    private const float PREVIEW_FILL_UPDATE_AMOUNT_MAX = 0.2f;
    /// <summary>
    /// Seconds the banner color tween lasts; ColorBannerTweenCoroutine divides mTimer by it to get
    /// a 0 to 1 rate.
    /// </summary>
    public const float COLOR_TWEEN_TIME = 0.5f;
    /// <summary>
    /// One cell per owned copy, so a poster owned three times gives three cells that are selected
    /// independently.
    /// </summary>
    private List<PosterTileCell> mPosterList = new List<PosterTileCell>();
    private GemType mCurrentAbilitGemType = GemType.Black;
    private string mWrestlerGroupID = string.Empty;
    private string mAbilityID = string.Empty;
    /// <summary>
    /// Maps each poster to its owned count as the save data returns it; iteration order becomes the
    /// cell order.
    /// </summary>
    private Dictionary<PosterData, int> mSortedPosterList = new Dictionary<PosterData, int>();
    /// <summary>
    /// The TP multipliers default to 1 until Populate loads them from TPModifierDataManager.
    /// </summary>
    private int mColorModifier = 1;
    private int mWrestlerModifier = 1;
    private int mColorWrestlerModifier = 1;
    /// <summary>
    /// Start and end colors of the banner tween; mColor2 is also applied to a previously tweened
    /// image when a new tween targets a different one.
    /// </summary>
    private Color mColor1 = Color.black;
    private Color mColor2 = Color.black;

    public UITweenController ShowTween;
    public UITweenController HideTween;
    public UITweenController UpgradeTween;
    public UITweenController ShowNoPosterPanelTween;

    public AbilityItem Ability;

    private WrestlerItem mWrestler;

    public GameObject MoveTilePrefab;
    public Transform CardSpawnNode;
    public Text MoveCardDescription;
    [SerializeField]
    private Text MoveLevel;
    [SerializeField]
    private Text CurrentMoveLevel;
    public Text MoveCardName;
    public Text MoveTPProgress;
    [SerializeField]
    private Text Cost;
    [SerializeField]
    private Image FrameBanner;
    [SerializeField]
    private ScrollerController mScrollers;
    public GameObject NoPosterPanelParent;
    public GameObject NoPosterPanel;

    private GameObject mSpawnedCardObj;
    private MoveTileScript mSpawnedMoveTile;

    // POSTER IMAGE
    private GameObject mPosterTile;
    public Transform PosterSpawnNode;
    public Text PosterStackCount;
    public GameObject PosterStackHolder;

    public AudioClip FillSound;

    [SerializeField]
    private Image mFadeBackGround;
    [SerializeField]
    private Image mFadForeGround;
    //TP Fill
    [SerializeField]
    private Image mTPBackGround;
    public Image CurrentTP;
    public Image PreviewTP;
    public Button BtnConsume;
    public Image GemImage;
    public Sprite[] GemSprites;
    // Preview status

    private int mCurrentLevel;
    private int mCurrentXP;
    /// <summary>
    /// Saved XP plus the TP of every selected cell; rebuilt by RefreshUpgradeParameters and reset
    /// to mCurrentXP by Populate.
    /// </summary>
    private int mPreviewXP;
    /// <summary>
    /// Level the preview bar currently shows; the preview coroutine starts from it so repeated
    /// toggles animate from where the bar stopped.
    /// </summary>
    private int mPreviewLevel;
    /// <summary>
    /// Cost of the current level step; stays 9999 when no TP table matches the rarity.
    /// </summary>
    private int mXPToNext;
    private int mWrestlerRarity;
    /// <summary>
    /// Wrestler set by SetUpgradeInformation; when null, Populate falls back to the player's
    /// current wrestler, and OnClickBack clears it.
    /// </summary>
    private WrestlerItem WrestlerToUpgradeAbility;
    /// <summary>
    /// Poster that OnClickTrain checks for an owned count and that OnClickSwap hands to the swap
    /// panel.
    /// </summary>
    private PosterData mFoundPoster;

    // Preview XP bar
    private float mPreviewXPBar;
    private float mPreviewCurrentFill;
    private float mPreviewTargetFill;
    private Coroutine mPreviewAnimation;

    #region Color tween
    /// <summary>
    /// Elapsed seconds of the banner tween, reset by StartColorBannerTween and advanced each frame
    /// by ColorBannerTweenCoroutine.
    /// </summary>
    private float mTimer;
    private Image mImage;
    #endregion

    /// <summary>
    /// A null argument keeps the previously set Ability so the panel can reopen on the same move;
    /// Populate returns early if none was ever set.
    /// </summary>
    public void ShowCardUpgradePanel(AbilityItem ability)
    {
        if (ability != null)
        {
            Ability = ability;
        }

        ShowTween.Play();

        Populate();
    }

    /// <summary>
    /// Rebuilds all panel state from saved data: preview XP goes back to the saved XP, and the
    /// rebuilt poster cells start unselected.
    /// </summary>
    public void Populate()
    {
        if (Ability == null)
        {
            return;
        }

        mFadeBackGround.color = Ability.Form.GetGemColor();
        mFadForeGround.color = Ability.Form.GetGemColor();
        BtnConsume.interactable = false;

        // The modifiers are read before RefreshPoster because both the poster sort and
        // GetTechPoint multiply TP by them.
        TPModifierData color_modifier_data = TPModifierDataManager.Instance.GetData("TPColorBonus");
        TPModifierData wrestler_modifier_data = TPModifierDataManager.Instance.GetData("TPWrestlerBonus");
        TPModifierData colorandwrestler_modifier_data = TPModifierDataManager.Instance.GetData("TPColorAndWrestler");

        mColorModifier = color_modifier_data.MODIFIER;
        mWrestlerModifier = wrestler_modifier_data.MODIFIER;
        mColorWrestlerModifier = colorandwrestler_modifier_data.MODIFIER;

        mWrestler = WrestlerToUpgradeAbility;
        if (mWrestler == null)
        {
            mWrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        }

        // The move tile is created once and reused across Populate calls; only its data is
        // refreshed.
        if (mSpawnedCardObj == null)
        {
            mSpawnedCardObj = CardSpawnNode.InstantiateAsChild(MoveTilePrefab);
        }

        mSpawnedMoveTile = mSpawnedCardObj.GetComponent<MoveTileScript>();
        mSpawnedMoveTile.CardType = MoveCardType.DisplayOnly;
        // The tile is display-only and ignores raycasts, so taps pass through to the panel.
        mSpawnedMoveTile.GetComponent<CanvasGroup>().blocksRaycasts = false;
        mSpawnedMoveTile.Wrestler = mWrestler;
        mSpawnedMoveTile.Populate(Ability, -1);

        mAbilityID = Ability.Form.ID;

        mCurrentLevel = mWrestler.GetAbilityLevel(mAbilityID);
        mCurrentXP = mWrestler.GetAbilityXP(mAbilityID);
        mPreviewLevel = mCurrentLevel;
        string description = Ability.GetParsedDescription();
        MoveCardDescription.text = description;
        description = Ability.Form.Name;
        MoveCardName.text = description;
        mTPBackGround.fillAmount = 0;

        mWrestlerRarity = 5;

        if (mWrestler != null)
        {
            mWrestlerRarity = mWrestler.Form.Rarity;
        }

        mXPToNext = 9999;

        // The rarity picks the cost table by its string key, e.g. rarity 3 looks up "3".
        TPTableData tp_table_data = TPTableDataManager.Instance.GetData(mWrestlerRarity.ToString());
        if (tp_table_data != null)
        {
            mXPToNext = tp_table_data.GetCost(mCurrentLevel - 1);
        }

        AbilityData ad = AbilityDataManager.Instance.GetData(mAbilityID);

        int ability_maxlevel_cap = Ability.GetAbilityLevelCap(mWrestler.Form.Tier);

        // At the cap there is no next step, so XP and target are both set to the last step's cost
        // (index cap - 2), making the bar read full; with cap 5 it shows GetCost(3) / GetCost(3).
        if (mCurrentLevel == ability_maxlevel_cap)
        {
            this.mCurrentXP = (this.mXPToNext = tp_table_data.GetCost(ability_maxlevel_cap - 2));
        }

        mWrestlerGroupID = mWrestler.Form.WrestlerGroup;
        mCurrentAbilitGemType = GemType.Black;

        if (ad != null)
        {
            mCurrentAbilitGemType = ad.CType;
        }


        // The gem type and wrestler group must be set first, because the sort and each cell's TP
        // depend on them.
        RefreshPoster();


        MoveTPProgress.text = string.Format("{0} / {1}", mCurrentXP, mXPToNext);

        UpdateLevelText(mCurrentLevel, mCurrentLevel >= ability_maxlevel_cap);
        UpdateCurrentLevelText(mCurrentLevel);

        Cost.text = Singleton<BoostController>.Instance.ApplyAbilityCostReduce(mWrestler.Form,Ability.Cost1).ToString();

        Color col = Ability.Form.GetGemColor();

        col.a = 0.39215687f;

        CurrentTP.gameObject.SetActive(true);
        // E.g. 30 / 120 gives 0.25; PreviewTP starts at the same value, so the preview only shows
        // growth beyond it.
        CurrentTP.fillAmount = (float)mCurrentXP / (float)mXPToNext;
        PreviewTP.fillAmount = CurrentTP.fillAmount;

        mPreviewXP = this.mCurrentXP;

        // GemSprites must be ordered to match the index SharedSpritesHolder returns for a gem
        // type.
        GemImage.sprite = GemSprites[Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(mCurrentAbilitGemType)];
    }

    /// <summary>
    /// The rebuilt list holds new cells, so every selection is cleared; Reset redraws the scroller
    /// from the new data.
    /// </summary>
    public void RefreshPoster()
    {
        PopulatePosterList();
        mScrollers.SetData(mPosterList.ToArray());
        mScrollers.Reset(false);
    }


    private void PopulatePosterList()
    {
        // The save data returns posters with counts, ordered by their TP under the current
        // modifiers, gem type, group and ability.
        mSortedPosterList = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetSortedPosterListBasedonActiveTP(mColorModifier, mWrestlerModifier, mColorWrestlerModifier, mCurrentAbilitGemType, mWrestlerGroupID, mAbilityID);
        mPosterList.Clear();
        foreach (var item in mSortedPosterList)
        {
            PosterData poster = item.Key;
            for (int i = 0; i < item.Value; i++)
            {
                PosterTileCell posterTileCell = new PosterTileCell();
                posterTileCell.poster = poster;
                posterTileCell.DataPopulateCallback = PopulatePosterTile;
                mPosterList.Add(posterTileCell);
            }
        }

        // The empty panel is hidden first and shown with its tween only when no cell was created.
        NoPosterPanelParent.SetActive(false);
        if (mPosterList.Count < 1)
        {
            NoPosterPanelParent.SetActive(true);
            ShowNoPosterPanelTween.Play();
        }
    }


    /// <summary>
    /// Runs when the scroller binds a view to a cell; because EnhancedScroller recycles views, it
    /// reapplies poster, TP, selection and scale each time.
    /// </summary>
    private void PopulatePosterTile(EnhancedScrollerCellView _cell, ScrollerDataBase _data, GameObject _go)
    {
        PosterTileCell posterTileCell = _data as PosterTileCell;
        if (_go != null)
        {
            PosterTileScript cardView = _go.GetComponent<PosterTileScript>();

            if (cardView != null)
            {
                int tp = 0;
                // is_bonus is true when the group or the color matched, so the tile can mark
                // boosted TP.
                bool is_bonus = GetTechPoint(posterTileCell.poster, out tp);

                cardView.TileMode = PosterTileMode.MoveUpgrade;
                cardView.Populate(posterTileCell.poster, 1);
                cardView.OnClickCallback = (new PosterTileScript.CallbackDelegate(this.OnClickPoster));
                cardView.SetTechPoint(tp, is_bonus);
                // Selection is stored on the cell data, not the view, so it survives view
                // recycling.
                cardView.SetSelectStatus(posterTileCell.Selected);
                cardView.PosterTileCellData = posterTileCell;
                cardView.transform.localScale = new Vector3(0.33f, 0.33f, 1);



            }
        }
    }

    /// <summary>
    /// GetPreviewLevel returns a level on the same level - 1 scale as its input (the preview
    /// coroutine shows it as preview_level + 1), so comparing with cap - 1 asks whether the preview
    /// reaches the cap.
    /// </summary>
    public bool IsPreviewLevelMaxout()
    {
        TPTableData tp_table_data = TPTableDataManager.Instance.GetData(mWrestlerRarity.ToString());
        int level = 1;
        int xp = 0;

        int max_level = Ability.GetAbilityLevelCap(mWrestler.Form.Tier) - 1;

        tp_table_data.GetPreviewLevel(mCurrentLevel - 1, mPreviewXP, out level, out xp);

        return level >= max_level;
    }


    /// <summary>
    /// Copies the tile's toggle state onto its cell, then recomputes the preview from all cells.
    /// </summary>
    private void OnClickPoster(PosterTileScript _tile)
    {

        PosterTileCell cell = _tile.PosterTileCellData;
        cell.Selected = _tile.IsSelected();
        RefreshUpgradeParameters();
    }



    private void RefreshMoveDescription(int _level)
    {
        MoveCardDescription.text = Ability.GetParsedDescription(_level);
    }

    /// <summary>
    /// Clears the wrestler override so the next Populate uses the current wrestler, refreshes move
    /// management and roster move info, then goes back one menu layer.
    /// </summary>
    public void OnClickBack()
    {
        WrestlerToUpgradeAbility = null;
        Singleton<MoveManagementController>.Instance.Populate(false);
        Singleton<RosterCustomizeController>.Instance.UpdateMoveInfo();

        Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
    }

    /// <summary>
    /// Requires a found poster owned at least once; if the ability is already at its tier cap, a
    /// popup replaces UpgradeTween.
    /// </summary>
    public void OnClickTrain()
    {
        int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterCount(mFoundPoster);
        if (mFoundPoster != null && count > 0)
        {
            if (Ability.IsAtMaxLevel(mWrestler.Form.Tier))
            {
                ShowAlreadyMaxPopup();
            }
            else
            {
                UpgradeTween.Play();
            }
        }
        else
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// Input stays locked until after the save and Populate, so no selection change can alter
    /// mPreviewXP during the upgrade.
    /// </summary>
    IEnumerator UpgradeMoveCardCoroutine()
    {
        InputLock.Lock();

        GetComponent<AudioSource>().PlayOneShot(FillSound);

        // progress bar
        mTPBackGround.fillAmount = 0;
        PreviewTP.fillAmount = 0;

        CurrentTP.gameObject.SetActive(true);

        mCurrentLevel = mWrestler.GetAbilityLevel(mAbilityID);
        this.mCurrentXP = mWrestler.GetAbilityXP(mAbilityID);
        AbilityData ad = AbilityDataManager.Instance.GetData(mAbilityID);
        TPTableData td = TPTableDataManager.Instance.GetData(mWrestlerRarity.ToString());
        AbilityItem ability = mWrestler.GetAbility(mAbilityID);
        // The analytics XP delta is taken before mCurrentXP is overwritten with the preview total.
        Singleton<WPAnalyticsManager>.Instance.SetParametersForAbilitySkillUpDataTrack(mWrestler, ability, mPreviewXP - mCurrentXP);
        this.mCurrentXP = mPreviewXP;
        int ability_maxlevel_cap = Ability.GetAbilityLevelCap(mWrestler.Form.Tier);

        UpdateLevelText(mCurrentLevel, mCurrentLevel >= ability_maxlevel_cap);


        // Fill is tracked as level plus fraction so one float spans level-ups, e.g. level 3 at
        // 0.25 is 3.25.
        float current_fill = mCurrentLevel + CurrentTP.fillAmount;
        float target_fill = current_fill;
        int level = mCurrentLevel;

        if (ad != null)
        {
            // Carries overflow across levels: with mXPToNext 100, a next cost of 150 and 180 XP,
            // the level goes up one and XP becomes 80 toward 150. At the cap, XP becomes 0 and
            // mXPToNext 1, which ends the loop with a fraction of 0.
            while (mCurrentXP >= mXPToNext)
            {
                ++level;

                if (level >= ability_maxlevel_cap)
                {
                    level = ability_maxlevel_cap;
                    mCurrentXP = 0;
                    mXPToNext = 1;
                }
                else
                {
                    mCurrentXP -= mXPToNext;
                    mXPToNext = td.GetCost(level - 1);
                }
            }

            // E.g. level 4 with 80 / 150 gives a target of about 4.53.
            target_fill = level + (float)mCurrentXP / (float)mXPToNext;
        }

        // level goes back to the start so the loop below sees each whole-number crossing.
        level = mCurrentLevel;

        bool maxlevel = false;
        float diff = 0;
        // Moves 10% of the remaining gap per frame, capped at 0.04, and snaps once within 0.01 so
        // the exact comparison can end the loop.
        while (current_fill != target_fill)
        {
            diff = target_fill - current_fill;

            if (Mathf.Abs(diff) < 0.01f)
            {
                current_fill = target_fill;
            }
            else
            {
                float amount = diff * 0.1f;
                if (amount > UPGRADE_FILL_UPDATE_AMOUNT_MAX)
                {
                    amount = UPGRADE_FILL_UPDATE_AMOUNT_MAX;
                }

                current_fill += amount;
            }

            // Truncating the fill gives the shown level; each integer crossing plays the level-up
            // effect and updates both level texts once.
            int l = (int)current_fill;
            if (l != level)
            {
                level = l;
                PreviewTP.fillAmount = 0;
                maxlevel = level >= ability_maxlevel_cap;
                mSpawnedMoveTile.StartLevelupVfx(level,maxlevel);
                UpdateLevelText(level, maxlevel);
                UpdateCurrentLevelText(level);
            }

            CurrentTP.fillAmount = current_fill - l;
            if (maxlevel)
            {
                CurrentTP.fillAmount = 1;
            }

            // The counter shows the bar fraction times that level's step cost, so it climbs with
            // the bar.
            int nextxp = GetXPToNext(this.mWrestler.Form, l, this.mAbilityID);
            int tmp_xp = (int)(nextxp * CurrentTP.fillAmount);
            UpdateXPPoint(tmp_xp, nextxp);

            yield return null;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["context"] = mAbilityID;
        Singleton<WPAnalyticsManager>.Instance.SetGameTransactionParameters("progression", "Ability Skill Up", parameters);

        // Level and XP are saved only after the animation: the last level reached and the overflow
        // XP from the carry loop.
        mWrestler.SetAbilityLevel(mAbilityID, level);
        mWrestler.SetAbilityXP(mAbilityID, mCurrentXP);

        int consumed_count = 0;
        string ids = "[";
        // Removes one copy per selected cell and builds a bracketed list of quoted IDs; the
        // trailing comma is trimmed and the closing bracket added only when at least one ID was
        // appended.
        foreach (var item in mPosterList)
        {
            if (item.Selected)
            {
                consumed_count++;
                ids += $"\"{item.poster.ID}\",";
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RemovePoster(item.poster, 1, true);
            }
        }
        if (ids.Length > 1)
        {
            ids = ids.Remove(ids.Length - 1);
            ids += "]";
        }

        Singleton<WPAnalyticsManager>.Instance.SendAbilitySkillUpDataTrack(ability, ids);

        //PerFormancEventManager Tracker
        string tracker_key = "Consume5Posters";
        // AccumulateExperience returns the running total of consumed posters, and that total picks
        // the milestone.
        int total = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulateExperience("ConsumedPoster", consumed_count);
        // The milestone checks are chained: a later one is checked only when the earlier one did
        // not fire, so at most one consume reward is granted per upgrade.
        if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(tracker_key) && total >= 5)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(tracker_key);
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(tracker_key);
        }
        else
        {

            tracker_key = "Consume25Posters";
            if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(tracker_key) && total >= 25)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(tracker_key);
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(tracker_key);
            }
            else
            {

                tracker_key = "Consume100Posters";
                if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(tracker_key) && total >= 100)
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(tracker_key);
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(tracker_key);
                }
                else
                {
                    tracker_key = "Consume1000Posters";
                    if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(tracker_key) && total >= 1000)
                    {
                        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(tracker_key);
                        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(tracker_key);
                    }
                }
            }
        }

        // maxlevel is true only if the animation's last level crossing reached the cap.
        if (maxlevel)
        {
            tracker_key = "AbilityUpgradeToMax";
            if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced(tracker_key))
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddPlayerRankXP(tracker_key);
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience(tracker_key);
            }
        }

        // The wrestler is sent to the server before Populate re-reads the saved level and XP and
        // rebuilds the poster list.
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateWrestlerOnServer(mWrestler);

        Populate();

        InputLock.Unlock();

    }

    private void UpdateXPPoint(int _current, int _xp_next)
    {
        MoveTPProgress.text = string.Format("{0} / {1}", _current, _xp_next);
    }

    /// <summary>
    /// Writes either "LV n/cap" or the max label to MoveLevel, and always overwrites MoveCardName
    /// with the name plus level.
    /// </summary>
    private void UpdateLevelText(int _level, bool _max_level = false)
    {
        int ability_maxlevel_cap = Ability.GetAbilityLevelCap(mWrestler.Form.Tier);
        if (_max_level)
        {
            MoveLevel.text = LORNETIALocalization.Get("!!MAX");
        }
        else
        {
            MoveLevel.text = LORNETIALocalization.Get("!!LV") + _level.ToString() + "/" + ability_maxlevel_cap.ToString();
        }
        MoveCardName.text = Ability.Form.Name + " " + LORNETIALocalization.Get("!!LV") + _level.ToString();
    }

    /// <summary>
    /// The max label depends on mCurrentLevel, the saved level, not on _level, so during previews
    /// it follows the saved state.
    /// </summary>
    private void UpdateCurrentLevelText(int _level)
    {
        int ability_maxlevel_cap = Ability.GetAbilityLevelCap(mWrestler.Form.Tier);
        if (mCurrentLevel == ability_maxlevel_cap)
        {
            CurrentMoveLevel.text = LORNETIALocalization.Get("!!MAX");
        }
        else
        {
            CurrentMoveLevel.text = LORNETIALocalization.Get("!!LV") + _level.ToString();
        }
    }

    /// <summary>
    /// At or above the cap it returns the last step's cost (index cap - 2) so a full bar still has
    /// a divisor; e.g. cap 5 at level 5 gives GetCost(3). It returns 999999 when the rarity has no
    /// table.
    /// </summary>
    public static int GetXPToNext(WrestlerData _wrestler, int _level, string _ability_id)
    {
        TPTableData td = TPTableDataManager.Instance.GetData(_wrestler.Rarity.ToString());
        if (td != null)
        {
            AbilityData ad = AbilityDataManager.Instance.GetData(_ability_id);
            int ability_maxlevel_cap = AbilityItem.GetAbilityLevelCap(ad, _wrestler.Tier);

            if (_level >= ability_maxlevel_cap)
            {
                return td.GetCost(ability_maxlevel_cap - 2);
            }
            else
            {
                return td.GetCost(_level - 1);
            }
        }

        return 999999;
    }

    /// <summary>
    /// Sums the cost of each step below the item's level, then adds its XP; level 3 adds GetCost(1)
    /// + GetCost(0). A null item gives 0, and a missing table counts only XP.
    /// </summary>
    public static int GetTotalXP(int _rarity, AbilityItem _ab_item)
    {
        int ret = 0;

        if (_ab_item != null)
        {

            TPTableData td = TPTableDataManager.Instance.GetData(_rarity.ToString());
            if (td != null)
            {
                for (int i = _ab_item.AbilityLevel - 1; i > 0; --i)
                {
                    ret += td.GetCost(i - 1);
                }
            }

            ret += _ab_item.XP;
        }

        return ret;
    }


    /// <summary>
    /// Opens the swap panel only if the roster controller finds lower posters to swap for
    /// mFoundPoster; otherwise it plays the error sound.
    /// </summary>
    public void OnClickSwap()
    {
        List<PosterData> posters = Singleton<RosterCustomizeController>.Instance.FindLowPostersToSwap(mFoundPoster);
        if (posters.Count > 0)
        {
            Singleton<MoveSwapController>.Instance.ShowSwapPanel(mFoundPoster);
        }
        else
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
    }

    /// <summary>
    /// The cap check uses the shown wrestler's saved level, not the preview.
    /// </summary>
    public void OnClickConsume()
    {
        AbilityData ad = AbilityDataManager.Instance.GetData(mAbilityID);
        int ability_maxlevel_cap = AbilityItem.GetAbilityLevelCap(ad, mWrestler.Form.Tier);

        if (ad != null)
        {
            // The ability ID and saved level are re-read before the cap check.
            mAbilityID = Ability.Form.ID;
            mCurrentLevel = mWrestler.GetAbilityLevel(mAbilityID);
            if (mCurrentLevel >= ability_maxlevel_cap)
            {
                ShowAlreadyMaxPopup();
            }
            else
            {
                // The preview animation is stopped first because it writes the same fill images
                // and level texts as the upgrade.
                if (mPreviewAnimation != null)
                {
                    StopCoroutine(mPreviewAnimation);
                    mPreviewAnimation = null;
                }
                StartCoroutine(UpgradeMoveCardCoroutine());
                UpdateCurrentLevelText(mCurrentLevel);
            }
        }
    }

    /// <summary>
    /// Formats the ability name into the localized max-level message and plays the error sound.
    /// </summary>
    private void ShowAlreadyMaxPopup()
    {
        string title = LORNETIALocalization.Get("!!Err_Ability_Max_Level_Title");
        string message = string.Format(LORNETIALocalization.Get("!!ERR_CARD_MAX_LEVEL"), Ability.Form.Name);
        Singleton<SimplePopupController>.Instance.ShowMessage(title, message);
        Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
    }

    /// <summary>
    /// Multiplies base TP by exactly one modifier: the combined one when group and color both
    /// match, otherwise the wrestler or color one; with no match, base TP stays. E.g. TP 10 with
    /// both matching and a combined modifier of 5 gives 50. It returns whether any bonus applied.
    /// </summary>
    private bool GetTechPoint(PosterData _pdata, out int _tp)
    {
        _tp = _pdata.TrainingPoint;
        bool wrestler_match = false;
        // A poster with no recruit wrestler can only earn the color bonus.
        if (_pdata.WrestlerToRecruit != null && _pdata.WrestlerToRecruit.WrestlerGroup == mWrestlerGroupID)
        {
            wrestler_match = true;
        }

        bool color_match = false;
        if (_pdata.AbilityColor == mCurrentAbilitGemType)
        {
            color_match = true;
        }

        if (wrestler_match && color_match)
        {
            _tp *= mColorWrestlerModifier;
        }
        else if (wrestler_match)
        {
            _tp *= mWrestlerModifier;
        }
        else if (color_match)
        {
            _tp *= mColorModifier;
        }

        return wrestler_match || color_match;
    }

    /// <summary>
    /// Stops any running preview, resets mPreviewXP to saved XP, then adds each selected cell's TP,
    /// so repeated toggles never count a poster twice.
    /// </summary>
    public void RefreshUpgradeParameters()
    {
        if (mPreviewAnimation != null)
        {
            StopCoroutine(mPreviewAnimation);
            mPreviewAnimation = null;
        }

        int nCount = 0;
        mPreviewXP = mCurrentXP;
        foreach (var item in mPosterList)
        {
            if (item.Selected)
            {
                nCount++;
                int tp = 0;
                GetTechPoint(item.poster, out tp);
                mPreviewXP += tp;
            }
        }


        // Consume is enabled only while at least one cell is selected.
        BtnConsume.interactable = (nCount > 0);

        AbilityData ad = AbilityDataManager.Instance.GetData(mAbilityID);
        TPTableData td = TPTableDataManager.Instance.GetData(mWrestlerRarity.ToString());
        int level_cap = 1;

        int preview_level = 1;
        int preview_xp = 0;
        bool maxlevel = false;

        if (td != null)
        {
            // Turns the start index and the total preview XP into a level index and the XP left
            // over within it.
            td.GetPreviewLevel(mCurrentLevel - 1, mPreviewXP, out preview_level, out preview_xp);
        }

        int xp_next = td.GetCost(level_cap);

        if (preview_level < level_cap)
        {
            UpdateLevelText(preview_level + 1, maxlevel);
        }

        RefreshMoveDescription(preview_level + 1);

        UpdateXPPoint(preview_xp, xp_next);

        // Clamped to 1 so the fraction never overfills the bar.
        float target_fill = (float)preview_xp / (float)xp_next;

        if (target_fill >= 1)
        {
            target_fill = 1;
        }

        mPreviewCurrentFill = PreviewTP.fillAmount; ;
        mPreviewTargetFill = target_fill;

        maxlevel = (level_cap + 1) > mCurrentLevel;

        // The handle is kept so the next refresh or OnClickConsume can stop this animation.
        mPreviewAnimation = StartCoroutine(PreviewFillAnimationCoroutine());
    }


    /// <summary>
    /// Recomputes the preview level, clamps it at the cap, then either snaps down when the target
    /// is at or below the shown fill or eases upward frame by frame. While the preview is above the
    /// saved level, CurrentTP is hidden and the background bar is full.
    /// </summary>
    IEnumerator PreviewFillAnimationCoroutine()
    {
        AbilityData ad = AbilityDataManager.Instance.GetData(mAbilityID);
        TPTableData td = TPTableDataManager.Instance.GetData(mWrestlerRarity.ToString());
        int level_cap = Ability.GetAbilityLevelCap(mWrestler.Form.Tier);

        int preview_level = 1;
        int preview_xp = 0;

        td.GetPreviewLevel(mCurrentLevel - 1, mPreviewXP, out preview_level, out preview_xp);

        bool maxlevel = false;

        int xp_next = td.GetCost(preview_level);

        // Index cap - 1 means the preview reaches the cap; the index is held at cap - 2 with XP
        // equal to its cost so the bar reads full, e.g. cap 5 shows GetCost(3) / GetCost(3).
        if (preview_level >= (level_cap - 1))
        {
            preview_level = level_cap - 2;
            xp_next = td.GetCost(preview_level);
            preview_xp = xp_next;
            maxlevel = true;
        }

        // Starts from where the preview last stopped: mPreviewLevel plus the PreviewTP fraction.
        float current_fill = mPreviewLevel + PreviewTP.fillAmount;

        int level = mPreviewLevel;

        // Adding 1 turns the table index into a shown level, e.g. index 2 with 30 / 60 gives 3.5.
        float target_fill = preview_level + 1 + (float)preview_xp / (float)xp_next;

        // Deselecting lowers the target; this branch jumps straight to it instead of animating
        // down.
        if (current_fill >= target_fill)
        {
            level = preview_level;
            PreviewTP.fillAmount = (float)preview_xp / (float)xp_next;
            UpdateXPPoint(preview_xp, xp_next);
            level = level + 1;
            UpdateLevelText(level, maxlevel);
            UpdateCurrentLevelText(level);
            mPreviewLevel = level;

            // Above the saved level, the saved fraction no longer belongs to the shown level, so
            // the background fills and CurrentTP hides.
            if (level > mCurrentLevel)
            {
                mTPBackGround.fillAmount = 1;
                CurrentTP.gameObject.SetActive(false);
            }
            else
            {
                CurrentTP.gameObject.SetActive(true);
                mTPBackGround.fillAmount = CurrentTP.fillAmount;
            }
        }
        else
        {
            float diff = 0;
            maxlevel = false;
            // Moves 40% of the gap per frame, capped at 0.2, and snaps once within 0.005 so the
            // exact comparison can end the loop.
            while (current_fill != target_fill)
            {
                diff = target_fill - current_fill;

                if (Mathf.Abs(diff) < 0.005f)
                {
                    current_fill = target_fill;
                }
                else
                {
                    float amount = diff * 0.4f;
                    if (amount > PREVIEW_FILL_UPDATE_AMOUNT_MAX)
                    {
                        amount = PREVIEW_FILL_UPDATE_AMOUNT_MAX;
                    }

                    current_fill += amount;
                }

                int l = (int)current_fill;
                if (l != level)
                {
                    level = l;
                    PreviewTP.fillAmount = 0;
                    maxlevel = level >= level_cap;
                    UpdateCurrentLevelText(level);
                    UpdateLevelText(level, maxlevel);
                    mPreviewLevel = level;
                }

                PreviewTP.fillAmount = current_fill - l;
                if (maxlevel)
                {
                    PreviewTP.fillAmount = 1;
                }

                if (level > mCurrentLevel)
                {
                    mTPBackGround.fillAmount = 1;
                    CurrentTP.gameObject.SetActive(false);
                }
                else
                {
                    mTPBackGround.fillAmount = PreviewTP.fillAmount;
                    CurrentTP.gameObject.SetActive(true);
                }

                // At the cap the counter divides by the last step's cost (l - 2), matching the
                // clamped xp_next above.
                if (maxlevel)
                {
                    xp_next = td.GetCost(l - 2);
                }
                else
                {
                    xp_next = td.GetCost(l - 1);
                }

                int tmp_xp = (int)(xp_next * PreviewTP.fillAmount);
                UpdateXPPoint(tmp_xp, xp_next);

                yield return null;
            }

            // Sets the exact final counter, since the per-frame value is rounded down from the
            // fraction.
            UpdateXPPoint(preview_xp, xp_next);
        }

        // Cleared on normal finish so the stop checks see no running preview.
        mPreviewAnimation = null;
    }

    /// <summary>
    /// If a different image was mid-tween, it is set to its end color before the shared fields
    /// switch to the new image; each call starts a new coroutine.
    /// </summary>
    public void StartColorBannerTween(Image _image, Color _col1, Color _col2)
    {
        if (mImage != _image && mImage != null)
        {
            mImage.color = mColor2;
        }

        mTimer = 0;

        mImage = _image;
        mColor1 = _col1;
        mColor2 = _col2;

        StartCoroutine(ColorBannerTweenCoroutine());
    }

    /// <summary>
    /// A sine curve makes the color change fast at first and slow near the end; after
    /// COLOR_TWEEN_TIME the end color is set exactly.
    /// </summary>
    IEnumerator ColorBannerTweenCoroutine()
    {
        float rate = 0;
        while (mTimer < COLOR_TWEEN_TIME)
        {
            rate = mTimer / COLOR_TWEEN_TIME;

            rate = Mathf.Sin(rate * Mathf.PI * 0.5f);
            mImage.color = Color.Lerp(mColor1, mColor2, rate);

            mTimer += Time.deltaTime;
            yield return null;
        }

        mImage.color = mColor2;
    }

    /// <summary>
    /// Only stores the ability and optional wrestler for the next Populate; it does not refresh the
    /// panel.
    /// </summary>
    public void SetUpgradeInformation(AbilityItem ability, WrestlerItem _w = null)
    {
        Ability = ability;
        WrestlerToUpgradeAbility = _w;
    }
    public void MenuInitializeFunc()
    {

    }

    /// <summary>
    /// Menu hook that re-populates from current saved data each time the panel is shown.
    /// </summary>
    public void MenuShowFunc()
    {
        Populate();
    }

    public void MenuHideFunc()
    {

    }
}
