/*
 * Shows the detail screen for one superstar poster, or for a reward. It fills the stats, rarity
 * stars, name, era and class labels, and the move, trainer skill, link and skin lists from a
 * WrestlerItem. PushRoutine reads the ScreenInfo keys, resolves a poster and a wrestler from each
 * other, then fills every panel and picks the tab. The list builders hand cell data to scrollers,
 * and each cell's fill callback fills its tile script. The go-to-loot banner is refreshed once
 * gacha details are known, either at once or after GachaManager replies, while wasCached and
 * isSkinLayoutRefreshed carry state between focus, push and Update.
 */
using UnityEngine;
using UnityEngine.UI;

using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class PosterManagementController : UIScreen
{
    /// <summary>
    /// The screen on the UI stack, else any live one, else the screen's prefab.
    /// </summary>
    public static PosterManagementController Instance
    {
        get
        {
            PosterManagementController screen = Singleton<UIManager>.HasInstance ? Singleton<UIManager>.Instance.TryGetScreen<PosterManagementController>() : null;
            screen = screen != null ? screen : FindObjectOfType<PosterManagementController>();
            // Falling back to the prefab means callers get an object whenever the prefab exists,
            // but it may not be a live, shown screen.
            return screen != null ? screen : UIPrefabs.GetPrefab<PosterManagementController>("frontEnd_poster_detail");
        }
    }

    /// <summary>
    /// Values are passed as ints to tabManager, so each must match the index of its tab in that
    /// manager.
    /// </summary>
    public enum Tab
    {
        Moves = 0,
        Trainer = 1,
        Links = 2,
        Skin = 3,
    };

    [Header("Poster Details")]
    [SerializeField]
    private GameObject DetailsRoot;
    [SerializeField]
    private GameObject DeepDetailsRoot;
	/// <summary>
	/// Played by PosterAutoFlipSequence half a second after a wrestler is shown.
	/// </summary>
	public UITweenController mPosterTransitionTween;
	public Text TextTalentRating;
    [SerializeField] private Text TextSSLevel;
	/// <summary>
	/// Indexed directly: entries 1 and 4 to 8 hold ATK, PWR, AGI, TEC, RES and CHT, and entry 0 is
	/// only written as a dash in the empty view, so the array needs at least nine entries.
	/// </summary>
	public Text[] mTextStats;
    public Image PosterImage;
    public Transform RarityStarGrid;

    [SerializeField] private MultiViewScrollerController MoveScroller;
    [SerializeField] private MultiViewScrollerController TrainerSkillScroller;
    [SerializeField] private MultiViewScrollerController LinkScroller;
    [SerializeField] private MultiViewScrollerController SkinScroller;
    public Text mTextBio;
    public GameObject InfoButtonRoot;
    /// <summary>
    /// Tinted with the first move's gem colour, or with the poster's own colour when the poster has
    /// no wrestler data; null entries are skipped.
    /// </summary>
    public Image[] FrameBanners;

	public Canvas MainCanvas;

	// Close button
	public Button CloseButton;
    public Button BackButton;

    public GameObject TrainersButton; // The "Trainers" label on the bottom menu.

	[SerializeField] private GameObject mWrestlerTilePrefab;
	[SerializeField] private Transform mWrestlerTileRoot;
	/// <summary>
	/// Replaced in Setup by the result of FixPrefab before it is instantiated under
	/// mPosterTileRoot.
	/// </summary>
	[SerializeField] private GameObject mPosterTilePrefab;
    [SerializeField] private Transform mPosterTileRoot;
	[SerializeField] private Image mHealthBarFill;
    [SerializeField] private LORNETIAText mHealthText;
    [SerializeField] private GameObject mHealthIcon;
    [SerializeField] private GameObject TrainerSkillTile_Prefab; // Prefab for the populated trainer skill tile.

    // Superstar name labels.
    [SerializeField] private LORNETIAText mSSName;
    [SerializeField] private LORNETIAText mSSSubName;

    [SerializeField] private LORNETIAText mTextClass;
    [SerializeField] private LORNETIAText mTextSubClass;
    [SerializeField] private LORNETIAText mTextEra;
    [SerializeField] private Image mImageClass;
    [SerializeField] private Image mImageEra;

    [SerializeField] private UIToolTipController.Config bioInfoConfig;
    [SerializeField] private GameObject bioInfoTarget; // Account for UIScreen scale.
    [SerializeField] private GameObject mRewardPanelRoot;
    [SerializeField] private GameObject mPosterPanelRoot;
    [SerializeField] private GameObject mMaxTag;
    [SerializeField] private UITabManager tabManager;

    [Header("Go To Loot")]
    [SerializeField] private GameObject GoToLootBannerObject;
    [SerializeField] private Text GoToLootPrompt;
    [SerializeField] private Text GoToLootPromptTarget;
    [SerializeField] private Button GoToLootButton;

    public int SortingOrderRegular = 20;
    public int SortingOrderGacha = 100;
    public int SortingOrderGachaDetail = 150;

    /// <summary>
    /// Reused cell buffers for the four scrollers; each is created on first use and cleared on
    /// every populate, so no cells from an earlier wrestler remain.
    /// </summary>
    private List<MultiViewScrollerData> mMoveList;
    private List<MultiViewScrollerData> mTrainerSkillList;
    private List<MultiViewScrollerData> mLinkList;
    private List<MultiViewScrollerData> mSkinList;

    private WrestlerTileScript mWrestlerTile;
	private PosterTileScript mPosterTile;

    /// <summary>
    /// Set from the "poster" key, or looked up from the wrestler's form ID when only a wrestler is
    /// passed.
    /// </summary>
    private PosterData currPoster;

    /// <summary>
    /// Buys one more block of wrestler slots at the current price, and saves.
    /// </summary>
    public void ExpandWrestlerInventory()
    {
        // Charges the cost reported before the slots are added, then persists both changes with a
        // single save.
        WPResourceData resources = PlayerInfoScript.Instance.SaveData.ResourcesData;
        resources.ConsumeHardCurrency(resources.GetWrestlerInventoryPurchaseCost());
        resources.AddWrestlerInventorySlots(MiscParams.InventorySpacePerPurchase);
        PlayerInfoScript.Instance.SaveWP();
    }
    /// <summary>
    /// Set from the "wrestler" key or rebuilt from the poster's WrestlerID; every panel and the
    /// tile callbacks read it.
    /// </summary>
    private WrestlerItem currWrestler;

    [Header("Skins")]
    [SerializeField] private CanvasGroup SkinTabCanvasGroup;
    [SerializeField] private GameObject SkinLayoutGroup;
    [SerializeField] private GameObject SkinPosterTile;
    [SerializeField] private GridLayoutGroup SkinPosterGrid;
    [SerializeField] private GameObject SkinBoostTile;
    [SerializeField] private VerticalLayoutGroup SkinBoostGrid;

    /// <summary>
    /// Reset to false by each PopulateSkinList and set to true once Update has toggled the skin
    /// layout, so the toggle runs once per population.
    /// </summary>
    private bool isSkinLayoutRefreshed;

    private void Update()
    {
        // Waits until the skin tab is really visible, active and faded in, before toggling, so the
        // layout is rebuilt with the grids' new children in place.
        if (UIManager.Instance.DevSkin_Active && !isSkinLayoutRefreshed && SkinLayoutGroup.activeInHierarchy && SkinTabCanvasGroup.alpha > 0)
        {
            SkinLayoutGroup.SetActive(false);
            SkinLayoutGroup.SetActive(true);
            isSkinLayoutRefreshed = true;
        }
    }

    /// <summary>
    /// Passes only the poster, so PushRoutine derives the wrestler from the poster's WrestlerID.
    /// </summary>
    public static void ShowPosterDetailsPopup(PosterData _p)
    {
        UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("poster", _p);
        UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_poster_detail"), screenInfo);
    }

    private void PopulateMoveList(WrestlerItem wrestler)
	{
        if (mMoveList == null)
        {
            mMoveList = new List<MultiViewScrollerData>();
        }

        mMoveList.Clear();
        // Abilities up to AbilityRevealRarityMax are listed, and the unlocked flag and unlock
        // rarity are copied so each tile can show its lock state.
        WrestlerItem.AbilityResult[] normalAbilityResult = wrestler.GetAllAbilities(MiscParams.AbilityRevealRarityMax);

        foreach (WrestlerItem.AbilityResult result in normalAbilityResult)
        {
            MoveTileCell data = new MoveTileCell();
            data.wrestler = result.wrestler;
            data.ability = result.ability;
            data.unlocked = result.unlocked;
            data.ability_unlock_level = result.unlock_rarity;

            // PopulatePosterMoveInfoTile is the callback that fills a tile from this cell.
            data.DataPopulateCallback = PopulatePosterMoveInfoTile;
            mMoveList.Add(data);
        }

        // Every list here follows the same order: the data is set first, then the scroller is
        // reset to show it.
        MoveScroller.SetData(mMoveList.ToArray());
        MoveScroller.Reset();

        // 3-move keystones will have default voltage scanline, else grab the gem color from the superstar the wrestler is build from.

        foreach (Image frame in FrameBanners)
        {
            // Every frame takes the gem colour of the first move in the list, so all banners share
            // one colour.
            if (frame != null)
                frame.color = ((MoveTileCell)mMoveList[0]).ability.Form.GetGemColorForText();
        }
                
    }

    private void PopulateTrainerSkillList(WrestlerItem wrestler)
    {
        if (mTrainerSkillList == null)
        {
            mTrainerSkillList = new List<MultiViewScrollerData>();
        }
        mTrainerSkillList.Clear();

        List<TrainerBuffs> trainerBuffs;
        // As this is called before the Echo portion of Jump, instead use whole trainer list instead of the slot 2 trainer list.
        trainerBuffs = TrainerDataManager.Instance.GetTrainerBuffList(wrestler, TrainerData.TrainerType.User);

        for (int i = 0; i < trainerBuffs.Count; i++)
        {
            TrainerSkillCell data = new TrainerSkillCell();
            data.buff = trainerBuffs[i];
            data.DataPopulateCallback = PopulateTrainerSkillTile;
            mTrainerSkillList.Add(data);
        }

        // Destroy prefabs as they are preserved on close.
        foreach (Transform child in TrainerSkillScroller.transform)
        {
            // Tiles under the scroller's own transform are destroyed before the new data is set,
            // since, as the note above says, tiles built earlier survive closing the screen.
            Destroy(child.gameObject);
        }

        TrainerSkillScroller.SetData(mTrainerSkillList.ToArray());
        TrainerSkillScroller.Reset();

    }

    private void PopulateLinkList(WrestlerItem wrestler)
    {
        if (mLinkList == null)
        {
            mLinkList = new List<MultiViewScrollerData>();
        }
        mLinkList.Clear();

        // Find all unlocked links and enhancement links of a superstar.
        // Enhancements will populate with their parent links.
        EraAndStableData[] ssLinks = WrestlerLinksDataManager.Instance.GetSSLinkList(wrestler.Form.GroupID);

        // A null result leaves the list empty, and the scroller is still reset so the old links
        // disappear.
        if (ssLinks != null)
        {
            foreach (EraAndStableData link in ssLinks)
            {
                LinkBonusItem linkitem = new LinkBonusItem();
                linkitem.RegisterData(link);
                BuffData linkBuffData = new BuffData(linkitem);

                LinksCell data = new LinksCell();
                data.linkName = link.Name;
                data.linkDesc = linkitem.link_description;
                if (linkBuffData != null)
                {
                    // The text shown is the buff's Desc, which overwrites the link_description set
                    // just above.
                    data.linkDesc = linkBuffData.Desc;
                }

                data.linkIconPath = link.LogoTexture;

                data.DataPopulateCallback = PopulateLinkTile;
                mLinkList.Add(data);
            }
        }

        LinkScroller.SetData(mLinkList.ToArray());
        LinkScroller.Reset();
    }
    private void PopulateSkinList(WrestlerItem wrestler)
    {
        if (mSkinList == null)
        {
            mSkinList = new List<MultiViewScrollerData>();
        }
        mSkinList.Clear();

        // Generate skin boosts tile grid
        foreach (Transform item in SkinBoostGrid.transform)
        {
            // The template tiles SkinBoostTile and SkinPosterTile live inside the grids and are
            // kept; every other child is a clone from an earlier population and is destroyed.
            if (item.gameObject != SkinBoostTile)
                Destroy(item.gameObject);
        }

        // Generate skin poster grid
        foreach (Transform item in SkinPosterGrid.transform)
        {
            if (item.gameObject != SkinPosterTile)
                Destroy(item.gameObject);
        }

        // The templates are switched on so each clone starts active, then switched off again at
        // the end so only the clones show.
        SkinBoostTile.SetActive(true);
        SkinPosterTile.SetActive(true);

        string boostGroup = wrestler.Form.SSGroup.SkinBoostGroupID;
        // A superstar group with no SkinBoostGroupID shows no boost rows.
        if (boostGroup != null)
        {
            List<SkinBoostsData> boostlist = SkinBoostsDataManager.Instance.GetBoostsOfGivenBoostGroupID(boostGroup);
            foreach (SkinBoostsData boostData in boostlist)
            {
                // Each boost row is a clone of the template, filled by PosterSkinBoostTileScript
                // with this wrestler and boost entry.
                GameObject skinboost_tile_go = SkinBoostGrid.gameObject.InstantiateAsChild(SkinBoostTile);
                PosterSkinBoostTileScript skinboost_script = skinboost_tile_go.GetComponent<PosterSkinBoostTileScript>();
                if (skinboost_script != null)
                {
                    skinboost_script.Populate(wrestler, boostData);
                }
            }
        }

        // Display Original Logo Design and all acquired skins
        List<string> skinIDs = new List<string>(wrestler.acquiredSkinIDs);
        List<SkinVisualData> skinVisuals = wrestler.Form.SSGroup.SkinVisuals;
        // Sort reorders, in place, the list object that SkinVisuals returns, and one tile is then
        // built for each visual in display order.
        skinVisuals.Sort(SkinDataManager.SortByDisplayOrder);
        foreach (SkinVisualData visualData in skinVisuals)
        {
            GameObject skin_tile_go = SkinPosterGrid.gameObject.InstantiateAsChild(SkinPosterTile);
            PosterSkinTileScript skin_script = skin_tile_go.GetComponent<PosterSkinTileScript>();
            if (skin_script != null)
            {
                skin_script.Populate(wrestler, visualData);
            }
        }

        // Clean up
        SkinBoostTile.SetActive(false);
        SkinPosterTile.SetActive(false);
        isSkinLayoutRefreshed = false;
    }

    public void BackToAboveLaterMenu()
    {
        BottomMenuController.Instance.BackToAboveLayerMenu();
    }

    private void StartPopupCheckSequence()
    {
        // Any earlier run is stopped first, so at most one check coroutine is active at a time.
        if (mPopupCheckSequence != null)
            StopCoroutine(mPopupCheckSequence);

        mPopupCheckSequence = StartCoroutine(PopupCheckSequence());
    }

    private IEnumerator PopupCheckSequence()
    {
        // Polls once per frame until the simple popup is no longer active, then ends.
        while (SimplePopupController.Instance.IsActive)
        {
            yield return null;
        }
    }

    //Will be called whenever we open UI bottom menu
    public override void Setup()
    {
        // The result of FixPrefab replaces the serialized reference, so later uses of
        // mPosterTilePrefab see the fixed object.
        mPosterTilePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(mPosterTilePrefab) as GameObject;

		// One poster tile is created per Setup call and kept in mPosterTile for PushRoutine to
		// fill.
		mPosterTile = mPosterTileRoot.InstantiateAsChild(mPosterTilePrefab).GetComponent<PosterTileScript>();

        // Check if the trainer dev tool is active, if not don't let the player see the Trainer tab.
        if (TrainersButton != null && !UIManager.Instance.DevTrainer_Active)
        {
            TrainersButton.SetActive(false);
        }
    }

    #region Callbacks

    /// <summary>
    /// Becomes true at the first OnFocus and is never reset here; PushRoutine uses it to tell the
    /// first push from later ones.
    /// </summary>
    bool wasCached = false;

    public override void OnFocus()
    {
        
        // Enacts the animation for the UIScreen entering into view.
        if (IntroTween != null)
        {
            IntroTween.Play();
        }

        wasCached = true;

        base.OnFocus();
    }

    /// <summary>
    /// Handle of the running PopupCheckSequence, kept so it can be stopped before a restart.
    /// </summary>
    Coroutine mPopupCheckSequence;

    #endregion

    /// <summary>
    /// Gacha event ID read from the "loot_id" key; an empty or missing ID hides the banner.
    /// </summary>
    private string currLootKeyID;

    /// <summary>
    /// Event shown in the banner; it is null when there is no ID or no event data, and then
    /// OnClickGoToLoot does nothing.
    /// </summary>
    private GachaEventData loot_jump_event;

    #region Updates / Transitions

    /// <summary>
    /// Has no yield, so the whole body runs at once when called, and its result is the base class's
    /// routine for the same info.
    /// </summary>
    public override IEnumerator PushRoutine( UIScreen.ScreenInfo info )
	{
        currPoster = info.TryGet<PosterData>("poster");
        currWrestler = info.TryGet<WrestlerItem>("wrestler");
        RewardEntry reward = info.TryGet<RewardEntry>("reward");
        bool details = info.TryGet<bool>("showDetails");
        Tab tab = info.TryGet<Tab>("tab");

        // showCurrent defaults to true; when the key is present its value is negated, so passing
        // true shows the live stats branch and passing false shows the maxed stats.
        bool showCurrent = true;
        if( info.KeyExists("showCurrent") )
        {
            showCurrent = !info.TryGet<bool>( "showCurrent" );
        }

        currLootKeyID = info.TryGet<string>(KEY_LOOT_ID);

        // If details for this ID are already known, the banner updates now; otherwise the details
        // are requested and OnGetGachaDetails updates the banner later, whether or not the request
        // succeeded.
        GachaDetailInfo gacha_detail = GachaManager.Instance.Exist(currLootKeyID);
        if (gacha_detail == null)
        {
            GachaManager.Instance.GetGachaDetails(OnGetGachaDetails);
        }
        else
        {
            UpdateGoToLootBanner();
        }
        
        // Only on pushes after the first focus is the view reset to the summary root with the deep
        // details hidden.
        if (wasCached)
        {
            if(DetailsRoot != null && DeepDetailsRoot != null)
            {
	            DetailsRoot.SetActive(true);
	            DeepDetailsRoot.SetActive(false);
            }
        }

        mPosterPanelRoot.SetActive(true);
        mRewardPanelRoot.SetActive(false);

        // Resolves the pair: a poster yields a fresh WrestlerItem from its WrestlerID, and a
        // wrestler yields the first poster whose WrestlerID equals its form ID.
        if ( currPoster != null )
        {
            WrestlerData wrestlerData = WrestlerDataManager.Instance.GetData( currPoster.WrestlerID );
            if ( wrestlerData != null )
            {
                currWrestler = new WrestlerItem( wrestlerData, 0 );
            }
            else
            {
                // With no wrestler data there is no move list to tint from, so the banners take
                // the poster's own colour.
                foreach (Image frame in FrameBanners)
                {
                    if (frame != null)
                        frame.color = currPoster.GetPosterColorForText();
                }

                if ( InfoButtonRoot != null ) { InfoButtonRoot.SetActive( false ); }
            }
        }
        else if ( currWrestler != null )
        {
            currPoster = PosterDataManager.Instance.GetDatabase()
            .Find( m => string.Equals( m.WrestlerID, currWrestler.Form.ID ) );
        }
        else if (reward != null)
        {

        }

        // The final visibility of the info button is set here from WrestlerToRecruit, after the
        // branches above have run.
        InfoButtonRoot.SetActive(currPoster != null && currPoster.WrestlerToRecruit != null);

        // The texture is loaded on demand into PosterImage; a poster with no texture leaves the
        // image as it was.
        if (currPoster != null && currPoster.PosterTexture != null)
        {
			// load poster
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage( currPoster.PosterTexture, PosterImage);
        }

        if (currWrestler != null)
        {
            if(mTextBio != null)
            mTextBio.text = LORNETIALocalization.Get(currWrestler.Form.Bio);

            mPosterTile.Populate(currPoster, 1);

            // era collects every Era-prefixed entry joined with " / ", so eras A and B give "A /
            // B", and mImageEra ends on the last era's logo; Rarity_ entries are skipped and
            // Stable entries add nothing.
            string era = string.Empty;
            string stable = string.Empty;
            // set stable name(s)
            foreach (EraAndStableData stat in currWrestler.Form.Stables)
            {
                if (stat != null)
                {
                    if (Regex.IsMatch(stat.ID, "^Rarity_"))
                    {//disabling Rarity as a stable for right now, as no text for it has been created. Putting this in stops BREAKING BUGS.
                        continue;
                    }
                    else if (Regex.IsMatch(stat.ID, "^Era"))
                    {//added this version to quickly display Era's since GetGroupName() doesn't work with it's current setting.
						EraAndStableData era_data = EraAndStableDataManager.Instance.GetData(stat.ID);
						if (era_data != null)
                        {
	                        if(era.Length <= 0)
	                            era = era_data.Name;
	                        else 
	                            era += " / " + era_data.Name;

	                        mImageEra.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(era_data.LogoTexture, typeof(Sprite)) as Sprite;
                        }
                    }
                    else if (Regex.IsMatch(stat.ID, "^Stable"))
                    {
                    }
                }
            }

            // The class gem sprite is chosen from the first gem focus entry together with the
            // superstar style code.
            int[] gems = currWrestler.GetGemFocusList();            
			string SScode = currWrestler.Form.SSGroup.SuperstarStyle;
			mImageClass.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassGemSprite(gems[0], SScode);

            mSSName.text = currWrestler.Form.Name;
            mSSSubName.text = currWrestler.Form.Title;
            if (currWrestler.InnateCards[0] != null) mSSSubName.color = currWrestler.InnateCards[0].Form.GetGemColorForText(); // HACK
            mTextClass.text = currWrestler.GetClassName();
            if (currWrestler.InnateCards[0] != null) mTextClass.color = currWrestler.InnateCards[0].Form.GetGemColorForText(); // HACK
            mTextSubClass.text = currWrestler.GetSubclassName();
            // The joined era text is passed through localization as a whole.
            mTextEra.text = LORNETIALocalization.Get(era);

            int ssRarity = currWrestler.Form.Rarity;
			// RARITY
			for ( int i = 0; i < RarityStarGrid.childCount; i++ )
			{
				Transform starChild = RarityStarGrid.GetChild( i );
				if ( starChild != null )
				{
                    starChild.gameObject.SetActive(i < ssRarity);

                    Image starImage = starChild.gameObject.GetComponent<Image>();
                    if (starImage != null)
                    {
                        starImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(currWrestler.Form.Tier);
                    }
                }
			}
            RarityStarGrid.gameObject.SetActive(true);

            // Maxed view: a fresh WrestlerItem built from the same form is maxed out to get the
            // talent rating, while the stats, level cap and full health come from the form's Max
            // values.
            if (showCurrent)
            {
                WrestlerItem qrr = new WrestlerItem(currWrestler.Form, 0);
                int maxTr = qrr.MaxOutWrestler();
                TextTalentRating.text = maxTr.ToString();
                TextSSLevel.text = LORNETIALocalization.Get("!!MAX_LV") + " " + currWrestler.MaxLevel.ToString();
                mTextStats[1].text = currWrestler.Form.MaxATK.ToString();
                mTextStats[4].text = currWrestler.Form.MaxPWR.ToString();
                mTextStats[5].text = currWrestler.Form.MaxAGI.ToString();
                mTextStats[6].text = currWrestler.Form.MaxTEC.ToString();
                mTextStats[7].text = currWrestler.Form.MaxRES.ToString();
                mTextStats[8].text = currWrestler.Form.MaxCHT.ToString();
                mHealthBarFill.fillAmount = 1F;
                mHealthText.text = currWrestler.Form.MaxHP.ToString();
                mHealthIcon.SetActive(true);
            }
            else
            {
                // Live view: current level over max level, the item's own stats, and a health bar
                // filled as current over max, so 150 of 200 HP fills 0.75.
                TextTalentRating.text = currWrestler != null ? currWrestler.Talent.ToString() : "0";
                TextSSLevel.text = LORNETIALocalization.Get("!!LV") + currWrestler.Level.ToString() + " / " + currWrestler.MaxLevel.ToString();
                mTextStats[1].text = currWrestler.ATK.ToString();
                mTextStats[4].text = currWrestler.PWR.ToString();
                mTextStats[5].text = currWrestler.AGI.ToString();
                mTextStats[6].text = currWrestler.TEC.ToString();
                mTextStats[7].text = currWrestler.RES.ToString();
                mTextStats[8].text = currWrestler.CHT.ToString();
                int maxHealth = currWrestler.HP;
                int currHealth = currWrestler.GetCurrentHP();
                mHealthBarFill.fillAmount = (float)currHealth / (float)maxHealth;
                mHealthText.text = currHealth.ToString() + " / " + maxHealth.ToString();
                mHealthIcon.SetActive(false);
            }

            // The lists are rebuilt on every push, and the skin list only while the dev skin flag
            // is on, which matches the check in Update.
            PopulateMoveList(currWrestler);
            PopulateTrainerSkillList(currWrestler);
            PopulateLinkList(currWrestler);

            if (UIManager.Instance.DevSkin_Active)
            {
                PopulateSkinList(currWrestler);
            }
        }
        else if (reward != null)
        {
            // The reward view swaps the panels and rebuilds the reward panel from scratch with
            // amounts shown.
            mPosterPanelRoot.SetActive(false);
            mRewardPanelRoot.SetActive(true);

            CurrencyTileScript.TileMode mode = CurrencyTileScript.TileMode.WithAmount;

            mRewardPanelRoot.transform.DestroyAllChildren();
			ItemManager.Instance.PopulateItemPanel( mRewardPanelRoot, reward, PosterTileMode.PostMatch, mode );
        }
        else
        {
            // Empty view: a dash goes into every stat text that exists, and the stars are hidden.
            TextTalentRating.text = "-";
            TextSSLevel.text = "-";
            if (mTextStats[0] != null)
            {
                mTextStats[0].text = "-";
            }
            if (mTextStats[1] != null)
            {
                mTextStats[1].text = "-";
            }
            if (mTextStats[4] != null)
            {
                mTextStats[4].text = "-";
            }
            if (mTextStats[5] != null)
            {
                mTextStats[5].text = "-";
            }
            if (mTextStats[6] != null)
            {
                mTextStats[6].text = "-";
            }
            if (mTextStats[7] != null)
            {
                mTextStats[7].text = "-";
            }
            if (mTextStats[8] != null)
            {
                mTextStats[8].text = "-";
            }
            RarityStarGrid.gameObject.SetActive(false);
        }


        // The flip tween runs only when a wrestler was shown.
        if (currWrestler != null)
            StartCoroutine(PosterAutoFlipSequence(0.5f));

        
        if (wasCached)
            tabManager.OnClickTab((int)tab); // Turn on appropriate Tab when Poster Management screen is open.
        else
            tabManager.SetDefaultOnTab((int)tab); // Turn on appropriate Tab when Poster Management screen is open.
                                            //Since OnClickTab doesn't do anything before Menu has been turned on once.

        return base.PushRoutine( info );
	}

    /// <summary>
    /// Waits the given number of seconds in scaled time, then plays the poster transition once.
    /// </summary>
    public IEnumerator PosterAutoFlipSequence(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        mPosterTransitionTween.Play();
    }

    /// <summary>
    /// The success flag and the reply are ignored, and the banner is rebuilt from whatever
    /// GachaManager now holds.
    /// </summary>
    private void OnGetGachaDetails(bool success, Dictionary<string, object> dict)
    {
        UpdateGoToLootBanner();
    }

    private void UpdateGoToLootBanner()
    {
        // Cleared first so that a screen reused for another poster does not keep the previous
        // event.
        loot_jump_event = null;

        if (!string.IsNullOrEmpty(currLootKeyID))
        {
            loot_jump_event = GachaEventDataManager.Instance.GetData(currLootKeyID);

            if (loot_jump_event != null)
            {
                if (currWrestler != null)
                {
                    // The wording of the prompt depends on whether a wrestler is shown.
                    GoToLootPrompt.text = LORNETIALocalization.Get("!!GACHA_UPSELL_CHANCE_TO_GET_TP");
                }
                else
                {
                    GoToLootPrompt.text = LORNETIALocalization.Get("!!GACHA_UPSELL_CHANCE_TO_GET");
                }

                // Victory Pack Gacha has a parameter for the banner, manually override this one to use Victory Pack Text.
                if (loot_jump_event.ID.Equals("VictoryGacha"))
                {
                    GoToLootPromptTarget.text = LORNETIALocalization.Get("!!TIPS_LOOT_TITLE");
                }
                else
                {
                    GoToLootPromptTarget.text = loot_jump_event.Name;
                }
            }

        }

        // The banner shows whenever event data exists, while the button below also needs the event
        // to be found in GachaManager.
        if (GoToLootBannerObject != null)
        {
            GoToLootBannerObject.SetActive(loot_jump_event != null);
        }

        bool is_active_gacha_event = false;
        if (loot_jump_event != null)
        {
            GachaDetailInfo gacha = GachaManager.Instance.Exist(loot_jump_event.ID);
            if (gacha != null)
            {
                is_active_gacha_event = true;
            }
        }

        GoToLootButton.gameObject.SetActive(is_active_gacha_event);
    }

    /// <summary>
    /// Key under which callers pass the gacha event ID in ScreenInfo; PushRoutine reads it and
    /// UpdateGoToLootBanner looks the event up by it.
    /// </summary>
    public const string KEY_LOOT_ID = "loot_id";

    public void OnClickGoToLoot()
    {
        // GachaManager is checked again at click time, so the click does nothing if the event is
        // no longer listed.
        if (loot_jump_event != null)
        {
            GachaDetailInfo gacha = GachaManager.Instance.Exist(loot_jump_event.ID);
            if (gacha != null)
            {
                if (gacha.ID.Equals("VictoryGacha"))
                {
                    // VictoryGacha opens the main gacha menu instead of a details screen.
                    BottomMenuController.Instance.OnClickButton(MenuType.Gacha);
                }
                else
                {
                    GachaEventStatus status = new GachaEventStatus();
                    status.Event = loot_jump_event;
                    status.Active = true;
                    status.LimitedTimeGacha = false; // loot jump should only occur on permanent gachas

                    // The outro plays before the gacha details screen is queued.
                    if (OutroTween != null)
                    {
                        OutroTween.Play();
                    }

                    UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
                    screenInfo.Add("eventStatus", status);
                    screenInfo.Add("eventInfo", gacha);
                    UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_gacha_details"), screenInfo);
                }
            }
        }
    }

    #endregion

    public void OnClickBioInfo()
    {
        // Shows the localized bio as a tooltip anchored to bioInfoTarget; nothing happens when no
        // wrestler is set.
        if (currWrestler != null)
        {
            string bioText = LORNETIALocalization.Get(currWrestler.Form.Bio);

            UIToolTipController.Instance.Show(bioInfoTarget, bioInfoConfig, bioText, (int)200);
        }
    }

    private void PopulatePosterMoveInfoTile(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
    {
        // The as cast gives null for any other cell type, and the tile is only filled when the
        // prefab carries a MoveInfoTileScript.
        MoveTileCell moveData = data as MoveTileCell;

        MoveInfoTileScript script = go.GetComponent<MoveInfoTileScript>();

        if (script != null)
        {
            script.Populate(moveData, false);

            // Turn off Tile scaling for poster 
            UIButtonScale scaler = go.GetComponent<UIButtonScale>();
            if (scaler != null)
            {
                scaler.enabled = false;
            }
        }
    }

    private void PopulateTrainerSkillTile(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
    {
        TrainerSkillCell skillData = data as TrainerSkillCell;

        TrainerSkillTileController script = go.GetComponent<TrainerSkillTileController>();

        if (script != null)
        {
            script.Populate(skillData.buff);
        }
    }

    private void PopulateLinkTile(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
    {
        LinksCell LinkData = data as LinksCell;

        LinkInfoTileScript script = go.GetComponent<LinkInfoTileScript>();
        
        if (script != null)
        {
            script.Populate(LinkData.linkName, LinkData.linkDesc, LinkData.linkIconPath);
        }
    }

    private void PopulateSkinTile(EnhancedScrollerCellView cellview, ScrollerDataBase data, GameObject go)
    {
        // Fills a RosterSkinSelectTileScript for the current wrestler from a SkinsCell, passing
        // null for the last two arguments.
        SkinsCell SkinData = data as SkinsCell;

        RosterSkinSelectTileScript script = go.GetComponent<RosterSkinSelectTileScript>();
        if (script != null)
        {
            script.Populate(currWrestler, SkinData.visualData, null, null);
        }
    }
}
