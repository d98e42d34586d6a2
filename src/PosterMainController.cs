/*
 * Drives the poster inventory screen. Every owned poster copy is listed in an EnhancedScroller,
 * one copy can be selected, and that poster's wrestler stats, rarity, logo and eras or stables are
 * shown. The selection is mCurrentSelection, a data index into mPosterList, with -1 meaning none.
 * Scroller cell callbacks and clicks feed RefreshSelection, which updates the buttons, the details
 * panel and the front-end wrestler preview. Recruiting turns the selected poster into a new
 * wrestler, with an inventory-space check and rank XP milestones. Selling turns it into soft
 * currency, after which the list is rebuilt from save data.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;

public class PosterMainController : Singleton<PosterMainController>
{
    public UITweenController                ShowTween;
    public UITweenController                HideTween;
    public GameObject                       PosterTilePrefab;
    public GridLayoutGroup                  PosterGrid;
    public Text                             InventoryCount;

    [SerializeField]
    private Button                          mRecruit;
    [SerializeField]
    private Button                          mSwap;
    [SerializeField]
    private Button                          mSell;
    [SerializeField]
    private Button                          mInfo;
    [SerializeField]
    private Text                            TextTalentRating;
    [SerializeField]
    private Text                            TextName;
    [SerializeField]
    private Text                            TextTitle;
    [SerializeField]
    private Text[]                          mTextStats;
    [SerializeField]
    private Image                           LogoImage;
    [SerializeField]
    private Transform                       RarityStarGrid;
    [SerializeField]
    private GameObject                      EraStablesPrefab;
    [SerializeField]
    private Transform                       EraStablesGrid;
    [SerializeField]
    private ScrollerController              mScrollController;

    [SerializeField]
    private GameObject                      mStatsInfoPanel;

    private float                           mPreviewXPBar;
    private int                             mCurrentLevel;
    private int                             mCurrentXP;
    private int                             mPreviewXP;
    private int                             mXPToNext;
    private int                             mWrestlerRarity;

    private GemType                         mCurrentAbilitGemType = GemType.Black;

    private string                          mWrestlerID = string.Empty;
    private string                          mAbilityID  = string.Empty;

    /// <summary>
    /// One entry per poster copy, not per poster type; the scroller's cell data is taken from this
    /// list.
    /// </summary>
    private List<PosterTileCell>            mPosterList = new List<PosterTileCell>();
    /// <summary>
    /// Index into mPosterList of the selected copy, or -1 when nothing is selected.
    /// </summary>
    private int                             mCurrentSelection = -1;

    private void Init()
    {
    }
    
    /// <summary>
    /// Returns the selected copy's poster, or null when the index is -1 or past the end, as after
    /// the list shrinks.
    /// </summary>
    public PosterData GetCurrentPosterData()
    {
        if (mCurrentSelection < 0)
            return null;
        if (mCurrentSelection >= mPosterList.Count)
            return null;
        
        return mPosterList[mCurrentSelection].poster;
    }

    /// <summary>
    /// Rebuilds mPosterList from the save's poster counts and resets the selection to the first
    /// copy.
    /// </summary>
    void PopulatePosterList()
    {
        mPosterList.Clear();
        bool csfDestroyState = false;

        this.mCurrentSelection = 0;

        foreach (KeyValuePair<PosterData, int> curRecord in PlayerInfoScript.Instance.SaveData.ResourcesData.Posters)
        {
            PosterData posterItem = curRecord.Key;

            // A poster held three times yields three cells sharing the same PosterData, so each
            // copy can be selected on its own.
            for (int i = 0; i < curRecord.Value; i++)
            {
                PosterTileCell cell = new PosterTileCell();
                cell.poster = posterItem;
                cell.DataPopulateCallback = PopulatePosterTile;
                mPosterList.Add(cell);
            }
        }

        this.mCurrentSelection = -1;

        if (mPosterList.Count >= 0)
            this.mCurrentSelection = 0;

        // The scroller gets the list as an array. After Reset, the cell with dataIndex 0 matches
        // mCurrentSelection, so when the scroller fills that cell, PopulatePosterTile selects it
        // and calls RefreshSelection.
        mScrollController.SetData(mPosterList.ToArray());
        mScrollController.Reset(false);
        
        // With no posters, no cell will reach RefreshSelection, so it is called here with null to
        // blank the details and hide the preview.
        if (mPosterList.Count < 1)        
        {
            mStatsInfoPanel.SetActive(false);
            RefreshSelection(null);
        }

        else
        {
            mStatsInfoPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Clicking always leaves the clicked tile selected, so RefreshSelection makes its data index
    /// current; clicking the already selected tile keeps it selected.
    /// </summary>
    private void OnClickPoster(PosterTileScript _tile)
    {
        if (!_tile.IsSelected())
        {
            _tile.Select();
        }

        RefreshSelection(_tile);
    }

    /// <summary>
    /// Called for each cell the scroller fills. Selection is set both ways on every call so a view
    /// that last showed another index loses its highlight. Only the view for mCurrentSelection
    /// triggers RefreshSelection.
    /// </summary>
    public void PopulatePosterTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cell, ScrollerDataBase _data, GameObject _go)
    {
        PosterTileCell m = _data as PosterTileCell;
        if (_go != null)
        {
            var ew = false;
            var moveTileScript = _go.GetComponent<PosterTileScript>();
            if (moveTileScript != null)
            {
                moveTileScript.TileMode = PosterTileMode.Recruit;

                moveTileScript.Populate(m.poster);
                {
                    moveTileScript.OnClickCallback = OnClickPoster;
                    if (_cell.dataIndex == mCurrentSelection)
                    {
                        moveTileScript.Select();
                        RefreshSelection(moveTileScript);
                    }
                    else
                    {
                        moveTileScript.Unselect();
                    }
                }
                var rectTransform = _go.GetComponent<RectTransform>();
            }
        }
    }
    
    /// <summary>
    /// Syncs selection in two passes over the visible cells. First, the view holding _pt sets
    /// mCurrentSelection to its dataIndex if selected, or to -1 if not. Second, every other visible
    /// cell is unselected. With _pt null or off screen, the first pass changes nothing and the
    /// current index is kept. The rest fills the details panel from the current poster.
    /// </summary>
    public void RefreshSelection(PosterTileScript _pt)
    {
        var activeCells = mScrollController.GetActiveCells();
        if (activeCells != null)
        {
            for (int i = 0; i < activeCells.Length; i++)
            {
                var miniTileScript = activeCells[i].GetComponent<PosterTileScript>();
                var cellView = activeCells[i].GetComponent<EnhancedUI.EnhancedScroller.EnhancedScrollerCellView>();
                if (miniTileScript != null && cellView != null && _pt == miniTileScript)
                {
                    if (_pt.IsSelected())
                    {
                        mCurrentSelection = cellView.dataIndex;
                        _pt.Select();
                    }
                    else
                    {
                        mCurrentSelection = -1;
                        _pt.Unselect();
                    }
                }
            }

            for (int i = 0; i < activeCells.Length; i++)
            {
                var moveMiniTileScript = activeCells[i].GetComponent<PosterTileScript>();
                var cellView = activeCells[i].GetComponent<EnhancedUI.EnhancedScroller.EnhancedScrollerCellView>();
                if (cellView.dataIndex != mCurrentSelection)
                {
                    if (cellView.dataIndex != mCurrentSelection)
                    {
                        moveMiniTileScript.Unselect();
                    }
                }
            }
        }

        PosterData infoPoster = GetCurrentPosterData();

        mRecruit.interactable = (mCurrentSelection >= 0);

        // The front-end preview shows the selected poster's wrestler, or is hidden when nothing is
        // selected.
        if (infoPoster != null)
        {
            FrontEndWrestlerController.Instance.PopulateRecruitPosterTile(infoPoster);
        }

        else
        {
            FrontEndWrestlerController.Instance.HideRecruitPosterTile();
        }

        bool ew = true;
        this.mRecruit.interactable = ew;

        // Selling is enabled only while a poster is selected.
        mSell.interactable = (infoPoster != null);

        WrestlerData tempData = null;

        if (infoPoster != null)
            tempData = WrestlerDataManager.Instance.GetData(infoPoster.WrestlerID);

        //destroy all the era and stable tiles
        for (int child = 0; child < EraStablesGrid.transform.childCount; child++)
        {
            // Destroy takes effect at the end of the frame, so childCount holds steady and the
            // loop reaches every child.
            Transform t = EraStablesGrid.transform.GetChild(child);
            Destroy(t.gameObject);
        }

        // Details come from the wrestler data found by the poster's WrestlerID; with no match, the
        // blank layout below is used.
        if (tempData != null)
        {
            TextName.text = tempData.Name;
            TextTitle.text = tempData.Title;

            TextTalentRating.text = tempData.MinTalentScoreStats.ToString();
            int rarity = tempData.Rarity;

            // Stars past the rarity are switched off: rarity 3 over five star children leaves
            // stars 0 to 2 on and stars 3 and 4 off.
            for (int i = 0; i < RarityStarGrid.childCount; i++)
            {
                Transform starTransform = RarityStarGrid.GetChild(i);
                if (starTransform != null)
                {
                    if (i < rarity)
                        starTransform.gameObject.SetActive(true);
                    else
                        starTransform.gameObject.SetActive(false);
                }
            }

            RarityStarGrid.gameObject.SetActive(true);

            // The logo is loaded as a Sprite through the resource manager from the wrestler's
            // LogoTexture path.
            Sprite logoSprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(tempData.LogoTexture, typeof(Sprite));

            LogoImage.sprite = logoSprite;
            LogoImage.gameObject.transform.parent.gameObject.SetActive(true);
            
            foreach (EraAndStableData stableEra in tempData.Stables)
            {
                // Null stable entries are skipped, and every other entry gets its own tile under
                // EraStablesGrid.
                if (stableEra == null)
                    continue;

                GameObject eraStablePanel = EraStablesGrid.transform.gameObject.InstantiateAsChild(EraStablesPrefab);

                EraAndStableTileScript eraAndStableScript = eraStablePanel.GetComponent<EraAndStableTileScript>();
                
                eraAndStableScript.Populate(stableEra);
            }

            //populate stats
            mTextStats[0].text = tempData.MinHP.ToString();
            mTextStats[1].text = tempData.MinATK.ToString();
            mTextStats[4].text = tempData.MinPWR.ToString();
            mTextStats[5].text = tempData.MinAGI.ToString();
            mTextStats[6].text = tempData.MinTEC.ToString();
            mTextStats[7].text = tempData.MinRES.ToString();
            mTextStats[8].text = tempData.MinCHT.ToString();
        }

        else
        {
            // With no wrestler data, name and title are cleared, the rating and the same stat
            // slots written above show a dash, and the star row and logo panel are hidden.
            TextName.text = string.Empty;
            TextTitle.text = string.Empty;
            TextTalentRating.text = "-";

            mTextStats[0].text = "-";
            mTextStats[1].text = "-";
            mTextStats[4].text = "-";
            mTextStats[5].text = "-";
            mTextStats[6].text = "-";
            mTextStats[7].text = "-";
            mTextStats[8].text = "-";

            RarityStarGrid.gameObject.SetActive(false);
            LogoImage.gameObject.transform.parent.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Hands the selected poster to PosterRecruitController, whose MenuShowFunc builds its view
    /// from the stored poster, then opens the poster info menu over the current one. Does nothing
    /// when no poster is selected.
    /// </summary>
    public void ShowRecruitingPosterInfo()
    {
        PosterData currentInfo = GetCurrentPosterData();

        if (currentInfo == null)
            return;

        PosterRecruitController.Instance.ShowCardUpgradePanel(currentInfo);

        BottomMenuController.Instance.ShowSingleMenuOverlapOnExistingMenu(MenuType.Poster_Info);
    }
    
    public void OnClickRecruit()
    {
        // With a full wrestler inventory, no recruit happens. The purchase prompt gets
        // ExpandWrestlerInventory to run on confirm, and recruiting needs another press
        // afterwards.
        if (PlayerInfoScript.Instance.SaveData.ResourcesData.IsWrestlerInventorySpaceFull() == true)
        {
            int expandCost = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerInventoryPurchaseCost();
            string popupMessage = "Not Enough Space to recruit a new guy. Do you want to purchase " + MiscParams.InventorySpacePerPurchase + " slots for " + expandCost + LORNETIALocalization.Get("!!CURRENCY_HARD") + "?";
            string clickNotEnoughString = "Not enough " + LORNETIALocalization.Get("!!CURRENCY_HARD") + " to purchase inventory space.  You can purchase " + MiscParams.InventorySpacePurchaseCost + " inventory space with " + expandCost + LORNETIALocalization.Get("!!CURRENCY_HARD") + ".";

            SimplePopupController.Instance.ShowPurchasePrompt(popupMessage, clickNotEnoughString, PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerInventoryPurchaseCost(), ExpandWrestlerInventory, true);
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            return;
        }

        PosterData poster = GetCurrentPosterData();

        if (poster == null)
            return;

        RecruitWrestler(poster);
    }

    /// <summary>
    /// Spends the current slot cost in hard currency, adds the per-purchase slot count, then saves.
    /// </summary>
    private void ExpandWrestlerInventory()
    {
        PlayerSaveData psd = PlayerInfoScript.Instance.SaveData;

        psd.ResourcesData.ConsumeHardCurrency(psd.ResourcesData.GetWrestlerInventoryPurchaseCost());
        psd.ResourcesData.AddWrestlerInventorySlots(MiscParams.InventorySpacePerPurchase);

        PlayerInfoScript.Instance.SaveWP();
    }

    public void OnClickSell()
    {
        PosterData poster = GetCurrentPosterData();

        if (poster == null)
            return;

        SellPoster(poster);
    }
    
    /// <summary>
    /// Order of steps: sold popup, currency credit, removal of one copy, save, then a full list
    /// rebuild, which moves the selection back to the first copy.
    /// </summary>
    private void SellPoster(PosterData _poster)
    {
        if (_poster != null)
        {
            WPAnalyticsManager.Instance.SetGameTransactionParameters("sell", "Posters");

            ShowPosterSoldPopup(_poster);

            PlayerInfoScript.Instance.SaveData.ResourcesData.AddCurrencyToInventory("SoftCurrency", (int) _poster.PosterSellValue);
            PlayerInfoScript.Instance.SaveData.ResourcesData.RemovePoster(_poster, 1);

            PlayerInfoScript.Instance.SaveWP();

            RefreshOverlayForAll();
        }
    }

    /// <summary>
    /// Recruits from the copy at mCurrentSelection, read again through GetCurrentPosterData. A
    /// poster with no WrestlerToRecruit does nothing.
    /// </summary>
    private void RecruitWrestler(PosterData Poster)
    {
        PosterData poster = GetCurrentPosterData();
        
        if (poster != null)
        { 
            WrestlerData newWData = poster.WrestlerToRecruit;

            if (newWData != null)
            {
                // The new WrestlerItem is added before the poster copy is removed, and both happen
                // before the save below.
                WrestlerItem recruitedWrestler = new WrestlerItem(newWData);

                PlayerInfoScript.Instance.SaveData.ResourcesData.AddWrestler(recruitedWrestler);
                PlayerInfoScript.Instance.SaveData.ResourcesData.RemovePoster(poster, 1);

                string experiencekey = "Recruit5Wrestlers";
                // Rank XP milestones: AccumulateExperience returns the running recruit count, and
                // at most one milestone is paid per recruit, checked in the order 5, 10, 20. For
                // example, at count 10 with neither 5 nor 10 claimed, only the 5 milestone is
                // paid; the next recruit, at count 11, pays the 10 milestone.
                int wrestlersRecruited = PlayerInfoScript.Instance.SaveData.PlayerData.AccumulateExperience("RecruitedWrestlers");
                if (PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced(experiencekey) == false && wrestlersRecruited >= 5)
                {
                    PlayerInfoScript.Instance.SaveData.PlayerData.AddPlayerRankXP(experiencekey);
                    PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience(experiencekey);
                }
                else
                {
                    experiencekey = "Recruit10Wrestlers";
                    if (PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced(experiencekey) == false && wrestlersRecruited >= 10)
                    {
                        PlayerInfoScript.Instance.SaveData.PlayerData.AddPlayerRankXP(experiencekey);
                        PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience(experiencekey);
                    }
                    else
                    {
                        experiencekey = "Recruit20Wrestlers";
                        if (PlayerInfoScript.Instance.SaveData.PlayerData.IsExperienced(experiencekey) == false && wrestlersRecruited >= 20)
                        {
                            PlayerInfoScript.Instance.SaveData.PlayerData.AddPlayerRankXP(experiencekey);
                            PlayerInfoScript.Instance.SaveData.PlayerData.SetExperience(experiencekey);
                        }
                    }
                }
                
                // mPosterList is not rebuilt in this method, so ShowNewWrestlerPopup, run as the
                // fade's callback, still finds the recruited poster at mCurrentSelection.
                PlayerInfoScript.Instance.SaveWP();

                LORNETIASoundPlayer.Instance.PlayOneShot(WrestlerRecruitSequenceController.Instance.RecruitStartSound);
                InputLock.Lock();
                ScreenFadeController.Instance.ShowBlackFade(ShowNewWrestlerPopup);
            }
        }
    }

    private void ShowNewWrestlerPopup()
    {
        PosterData poster = GetCurrentPosterData();
        WrestlerRecruitSequenceController.Instance.Populate(poster);
    }

    /// <summary>
    /// Builds the message from the selected poster's wrestler name and title. A poster must be
    /// selected and its WrestlerID must resolve, since both are dereferenced.
    /// </summary>
    private void ShowAlreadyRecruitedPopup()
    {
        PosterData poster = GetCurrentPosterData();

        WrestlerData newWData = WrestlerDataManager.Instance.GetData(poster.WrestlerID);

        string title        = "Already Recruited";
        string message      = newWData.Name + " \n(" + newWData.Title + ")\n \nSell this poster or use it to upgrade the moves of other Superstars!";

        SimplePopupController.Instance.ShowMessage(title, message);
    }

    private void ShowPosterSoldPopup(PosterData _poster)
    {
        string title        = "Poster Sold!!";
        string message      = "You earned \n" + _poster.PosterSellValue + " Coin.";

        SimplePopupController.Instance.ShowMessage(title, message);
    }

    public void MenuInitializeFunc()
    {
    }

    /// <summary>
    /// On open, the list is rebuilt from save data and the wrestler camera switches to recruit
    /// mode; hiding sets the camera mode back to none.
    /// </summary>
    public void MenuShowFunc()
    {
        Init();
        PopulatePosterList();
        FrontEndWrestlerController.Instance.SwitchWrestlerCam(WrestlerCamMode.Recruit);
    }

    public void MenuHideFunc()
    {
        FrontEndWrestlerController.Instance.SwitchWrestlerCam(WrestlerCamMode.None);
    }

    /// <summary>
    /// Every refresh is a full rebuild, which also resets the selection to the first copy.
    /// </summary>
    public void RefreshOverlayForAll()
    {
        PopulatePosterList();
    }
}
