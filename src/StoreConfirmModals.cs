/*
 * A singleton Unity panel that asks the player to confirm a store purchase, in one of three
 * layouts: a featured offer, a cash pack, or a currency conversion. A Show overload stores the
 * result callback and its parameter. SetupUI, or ShowConversionItemConfirmModal for conversions,
 * fills the matching layout and logs an "open" analytics event. Buy and close handlers pass true
 * or false to the callback, then call Hide, which plays the hide tween and turns off the root when
 * the tween ends. Update re-reads the offer countdown each frame and closes the panel once the
 * offer has run out. A purchase-award event from ICMultiplayer logs the "complete" event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class StoreConfirmModals : Singleton<StoreConfirmModals>
{
    public const string spriteCache = "storeConfirm";

    public GameObject ScreenMainRoot;
    public UITweenController ShowPanelTween;
    public UITweenController HidePanelTween;
    public ScrollRect OffersScrollRect;

    [Header("Offers Modal")]
    public GameObject OffersModalObject;
    public Text OfferTimerText;
    public Text OfferTitleText;
    public Text OfferTaglineText;
    public Text OfferDescriptionText;
    public Text OfferFeatItem1Desc;
    public Text OfferFeatItem2Desc;
    public GameObject OfferBuyButtonIcon;
    public Text OfferBuyButtonText;
    public Text OfferLimitText;    
    public Image OfferFeatItem1Image;
    public Image OfferFeatItem2Image;
    public Text OfferFeatItem1Count;
    public Text OfferFeatItem2Count;
    public GridLayoutGroup BonusItemGrid;
    public GameObject BonusItemPrefab;
    public GameObject includesBonusContent;
    public GameObject bonusItem1Root;
    public GameObject offerTimerRoot;
    public Image PosterStarImage;
    public GridLayoutGroup PosterStarGrid;

    /// <summary>
    /// Set by the caller of Show, or later by GetProductInfoCallback once the price lookup returns.
    /// OnClickOffersBuy does nothing while this is null.
    /// </summary>
    public KFFIAPProduct iapProduct { get; private set; }
    public StoreTile currentStoreTile { get; private set; }
    public OffersData offersData { get; private set; }

    /// <summary>
    /// Holds up to two rewards for the featured slots. The currency pack goes in first (only if it
    /// has an image and a positive count), then bonuses in order. OnTap reads from it, and SetupUI
    /// rebuilds it on each offer setup.
    /// </summary>
    RewardEntry[] RewardsForFeaturedSlots;

    private StoreMain.TabType currentTabType;
    /// <summary>
    /// Bonus tiles created in the grid by the last offer setup. They are destroyed at the start of
    /// the next setup, so tiles from an earlier offer never remain.
    /// </summary>
    private List<GameObject> bonusTiles = new List<GameObject>();
    private List<GameObject> icons = new List<GameObject>();
    /// <summary>
    /// Shared with StoreMain's sprite helpers by reference and kept for the panel's whole lifetime,
    /// keyed by the Image being filled.
    /// </summary>
    private Dictionary<Image, Vector2> originalImageSizes = new Dictionary<Image, Vector2>();
    /// <summary>
    /// Star images made by SetupPosterStars for the featured poster reward. Each call to
    /// SetupPosterStars destroys the previous ones first.
    /// </summary>
    private List<Image> posterStarImages = new List<Image>();

    /// <summary>
    /// Re-entry guard: while true, every Show overload returns at once, so a second open request
    /// cannot replace the callback of the panel already showing.
    /// </summary>
    private bool shown = false;
    private GameObject[] modalRoots;
    /// <summary>
    /// Gets true on a buy and false on a close or expiry, always with callbackParam. It is invoked
    /// before Hide runs.
    /// </summary>
    private Action<bool, object> callback;
    private object callbackParam;
    /// <summary>
    /// Set after setup finishes and cleared in Hide, so it tracks shown for outside readers.
    /// </summary>
    public bool confirmModalOpen = false;
    /// <summary>
    /// One context object is reused for every open, accept, decline and complete event this panel
    /// logs.
    /// </summary>
    private WPAnalyticsManager.ProposalContext analyticsProposalContext = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store");

    [Header("Cash Modal")]
    public GameObject CashModalObject;
    public Text CashTitleText;
    public Text CashTaglineText;
    public Text CashBodyText;
    public Text CashBuyButtonText;

    public StoreData storeData { get; private set; }

    [Header("Gold Modal")]
    public GameObject GoldModalObject;
    public Text GoldTitleText;
    public Text GoldDescriptionText;
    public Text GoldHCCostText;
    public Text GoldSCCostText;
    public Image CashImage;
    public Image GoldImage;
    public Text GoldConfirmButtonText;

    /// <summary>
    /// Come only from a StoreOfferTile. They stay null when an offer is shown from raw OffersData,
    /// and then the timer is hidden and GetOfferTimes reports -1.
    /// </summary>
    public DateTime? offerStartDate { get; private set; }
    public DateTime? offerEndDate { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // The order here must match SetTabVisibility, which picks the root at position TabType
        // minus one.
        modalRoots = new GameObject[3] { OffersModalObject, CashModalObject, GoldModalObject };
    }

    void OnEnable()
    {
        // Only subscribes if the multiplayer singleton already exists. If it is created later,
        // completions are not logged until this component is enabled again.
        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onVerifyAndAwardPurchase += OnVerifyAndAwardPurchase;
        }
    }

    void OnDisable()
    {
        if(ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onVerifyAndAwardPurchase -= OnVerifyAndAwardPurchase;
        }
    }

    protected override void OnDestroy()
    {
        // The panel may be destroyed while still open, so whichever back handler is still
        // registered is removed here.
        if (BackButtonManager.HasInstance)
        {
            BackButtonManager.Instance.RemoveBackCall(OnClickCashClose);
            BackButtonManager.Instance.RemoveBackCall(OnClickGoldClose);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Generic entry point. SetupUI chooses the layout from the runtime type of cbParam (offer
    /// tile, cash tile or gold tile), not from tabType. The back button is routed to
    /// OnClickCashClose.
    /// </summary>
    public void Show(StoreMain.TabType tabType, Action<bool, object> cb, object cbParam, KFFIAPProduct iapproduct = null)
    {
        if(!shown)
        {
            shown = true;
            this.callback = cb;
            this.callbackParam = cbParam;
            this.iapProduct = iapproduct;
            SetupUI(tabType, cbParam);
            if(ShowPanelTween != null)
            {
                ShowPanelTween.Play();
            }
            confirmModalOpen = true;
            BackButtonManager.Instance.AddBackCall(this.OnClickCashClose);
        }
    }

    /// <summary>
    /// Offer entry point. The offer itself becomes callbackParam, so the callback receives the
    /// OffersData rather than a tile.
    /// </summary>
    public void Show(StoreMain.TabType tabType, Action<bool, object> cb, OffersData _offer_data, KFFIAPProduct iapproduct = null)
    {
        if (!shown)
        {
            // Tells the offers manager the player interacted with this offer before anything is
            // drawn.
            if(_offer_data != null)
            {
                OffersDataManager.Instance.OfferInteracted(_offer_data);
            }
            shown = true;
            this.callback = cb;
            this.callbackParam = _offer_data;
            this.iapProduct = iapproduct;
            SetupUI(tabType, _offer_data);
            if (ShowPanelTween != null)
            {
                ShowPanelTween.Play();
            }
            confirmModalOpen = true;
            BackButtonManager.Instance.AddBackCall(this.OnClickCashClose);
        }
    }

    /// <summary>
    /// Conversion entry point that fills the gold layout straight from a StoreData, with no gold
    /// tile. currentStoreTile is set only when cbParam is a StoreOfferTile; otherwise analytics get
    /// item index -1.
    /// </summary>
    public void ShowConversionItemConfirmModal(Action<bool, object> cb, object cbParam, StoreData _data, KFFIAPProduct iapproduct = null)
    {
        if (!shown)
        {
            shown = true;
            this.callback = cb;
            this.callbackParam = cbParam;
            this.iapProduct = iapproduct;
            this.storeData = _data;
            // The tab is recorded so SetTabVisibility, called at the end, shows the gold root.
            currentStoreTile = cbParam as StoreOfferTile;

            currentTabType = StoreMain.TabType.Gold;
            if(GoldTitleText != null){
                GoldTitleText.text = _data.Name;
            }
            if(GoldDescriptionText != null){
                SetCurrencyConversionDescriptionText(_data);
            }
            if (GoldHCCostText != null)
            {
                GoldHCCostText.text = _data.CurrencyCountFrom.ToString();
            }
            if (GoldSCCostText != null)
            {
                GoldSCCostText.text = _data.CurrencyCountTo.ToString();
            }
            if (GoldImage != null)
            {
                // A RewardEntry built from the target currency id is used only to load that
                // currency's icon into the image.
                RewardEntry rewardEntry = new RewardEntry($"{_data.CurrencyConvertTo}:1");
                if (rewardEntry != null)
                {
                    this.LoadSpriteToImage(this.GoldImage, rewardEntry.LoadItemTextureToImage);
                }
            }

            if (CashImage != null)
            {
                RewardEntry rewardEntry = new RewardEntry($"{_data.CurrencyConvertFrom}:1");
                if (rewardEntry != null)
                {
                    this.LoadSpriteToImage(this.CashImage, rewardEntry.LoadItemTextureToImage);
                }
            }

            if (GoldConfirmButtonText != null)
            {
                GoldConfirmButtonText.text = _data.ConfirmButtonText;
            }
            // When no tile is known, the item index is -1, the same fallback every analytics call
            // in this panel uses.
            if(_data != null)
            {
                int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
                Singleton<WPAnalyticsManager>.Instance.TrackProposal_Gold(_data, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, _data.UpsellText, _data.Description);
            }

            if (ShowPanelTween != null)
            {
                ShowPanelTween.Play();
            }
            confirmModalOpen = true;

            this.SetTabVisibility(this.currentTabType);
            BackButtonManager.Instance.AddBackCall(this.OnClickGoldClose);
        }
    }

    /// <summary>
    /// Fills one localized template by plain string replacement. Amounts go in first, then currency
    /// names. For example, CurrencyCountFrom 10 and CurrencyCountTo 500 put "10" and "500" where
    /// the amount tokens were. A currency with no CurrencyData leaves its name token replaced by an
    /// empty string.
    /// </summary>
    void SetCurrencyConversionDescriptionText(StoreData _data)
    {
        if (GoldDescriptionText != null)
        {
            string baseTokenString = LORNETIALocalization.Get("!!CURRENCY_CONVERT_COMMON");
            string currencyName = string.Empty;
            CurrencyData currencyData = null;

            //first replace the amounts of each currency.
            baseTokenString = baseTokenString.Replace("<currency_from_amount>", _data.CurrencyCountFrom.ToString());
            baseTokenString = baseTokenString.Replace("<currency_to_amount>", _data.CurrencyCountTo.ToString());

            // Each name lookup resets currencyName first, so a missing "to" currency never reuses
            // the "from" name.
            currencyData = CurrencyDataManager.Instance.GetData(_data.CurrencyConvertFrom);
            if (currencyData != null)
            {
                currencyName = currencyData.CurrencyName;
            }
            baseTokenString = baseTokenString.Replace("<currency_from>", currencyName);

            currencyName = string.Empty;
            currencyData = CurrencyDataManager.Instance.GetData(_data.CurrencyConvertTo);
            if (currencyData != null)
            {
                currencyName = currencyData.CurrencyName;
            }
            baseTokenString = baseTokenString.Replace("<currency_to>", currencyName);

            GoldDescriptionText.text = baseTokenString;
        }
    }

    /// <summary>
    /// Activates exactly one of the three modal roots and turns the others off. This relies on
    /// TabType values being one more than the root positions set in Awake: Offers maps to 0, Cash
    /// to 1, Gold to 2. A value whose index matches no position hides all three roots.
    /// ScreenMainRoot is always turned on here.
    /// </summary>
    private void SetTabVisibility(StoreMain.TabType _tabType)
    {
        int index = (int)_tabType - 1;
        if (modalRoots != null)
        {
            for (int i = 0; i < modalRoots.Length; i++)
            {
                GameObject root = modalRoots[i];
                if (root != null)
                {
                    root.SetActive(i == index);
                }
            }
        }

        if(ScreenMainRoot != null)
        {
            ScreenMainRoot.SetActive(true);
        }
    }

    /// <summary>
    /// shown is cleared at once, so the panel can be shown again before the hide tween ends. Both
    /// back handlers are removed because either one may have been added, depending on which Show
    /// ran.
    /// </summary>
    public void Hide()
    {
        if(shown)
        {
            shown = false;
            if(HidePanelTween != null)
            {
                // ScreenMainRoot is only turned off from this tween's completion callback.
                HidePanelTween.PlayWithCallback(new EventDelegate.Callback(HideDoneCallback), true);
            }
            this.confirmModalOpen = false;
            BackButtonManager.Instance.RemoveBackCall(this.OnClickCashClose);
            BackButtonManager.Instance.RemoveBackCall(this.OnClickGoldClose);
        }
    }

    /// <summary>
    /// Runs when the hide tween finishes and turns off the whole screen root.
    /// </summary>
    private void HideDoneCallback()
    {
        if(ScreenMainRoot != null)
        {
            ScreenMainRoot.SetActive(false);
        }
    }

    /// <summary>
    /// A buy is ignored until a product is known, so a tap before the async price lookup returns
    /// does nothing. The callback runs before Hide and before the accept event is logged.
    /// </summary>
    public void OnClickOffersBuy()
    {
        if(iapProduct != null)
        {
            if(callback != null)
            {
                callback(true, callbackParam);
            }
            Hide();
            if (offersData != null)
            {
                int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
                int timeDuringTime, timeRemainingTime;
                GetOfferTimes(out timeDuringTime, out timeRemainingTime);
                Singleton<WPAnalyticsManager>.Instance.TrackProposal_Offer(offersData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex, timeInitial:timeDuringTime, timeRemaining:timeRemainingTime);
            }
        }
    }

    /// <summary>
    /// Also called by UpdateOfferTimerText when the offer has expired, so a decline event is logged
    /// for an expiry as well as for a tap.
    /// </summary>
    public void OnClickOffersClose()
    {
        int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;

        if (callback != null)
        {
            callback(false, callbackParam);
        }
        Hide();

        int timeDuringTime, timeRemainingTime;
        GetOfferTimes(out timeDuringTime, out timeRemainingTime);
        Singleton<WPAnalyticsManager>.Instance.TrackProposal_Offer(offersData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex, timeInitial:timeDuringTime, timeRemaining:timeRemainingTime);
    }

    /// <summary>
    /// Confirms the cash pack. The accept event is logged only when storeData was resolved during
    /// setup.
    /// </summary>
    public void OnClickCashBuy()
    {
        if (callback != null)
        {
            callback(true, callbackParam);
        }
        Hide();
        if (storeData != null)
        {
            int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
            Singleton<WPAnalyticsManager>.Instance.TrackProposal_Cash(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex, storeData.UpsellText, storeData.Description);
        }
    }

    /// <summary>
    /// Also the back-button handler for the offer and cash layouts. The item index comes only from
    /// a StoreCashTile, so it is -1 when the current tile is any other type.
    /// </summary>
    public void OnClickCashClose()
    {
        if (callback != null)
        {
            callback(false, callbackParam);
        }
        Hide();
        if (storeData != null)
        {
            StoreCashTile cashTile = currentStoreTile as StoreCashTile;
            int itemIndex = (cashTile != null) ? cashTile.itemIndex : -1;
            Singleton<WPAnalyticsManager>.Instance.TrackProposal_Cash(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex, storeData.UpsellText, storeData.Description);
        }
    }

    /// <summary>
    /// Confirms the conversion. Unlike the open event, accept and decline for gold are logged
    /// without the upsell and description text.
    /// </summary>
    public void OnClickGoldBuy()
    {
        if (callback != null)
        {
            callback(true, callbackParam);
        }
        Hide();
        if (storeData != null)
        {
            int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
            Singleton<WPAnalyticsManager>.Instance.TrackProposal_Gold(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.accept, itemIndex);
        }
    }

    public void OnClickGoldClose()
    {
        if (callback != null)
        {
            callback(false, callbackParam);
        }
        Hide();
        if(storeData != null)
        {
            int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
            Singleton<WPAnalyticsManager>.Instance.TrackProposal_Gold(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.decline, itemIndex);
        }
    }

    /// <summary>
    /// Decides the layout from the runtime type of param. A StoreOfferTile, or an OffersData passed
    /// directly, gives the offer layout. Otherwise a StoreCashTile gives the cash layout and a
    /// StoreGoldTile gives the gold layout. Any other value leaves every root unchanged.
    /// </summary>
    private void SetupUI(StoreMain.TabType tabType, object param)
    {
        // A tile carries its offer plus its start date, end date and item index. Raw OffersData
        // carries only the offer.
        StoreOfferTile offerTile = param as StoreOfferTile;
        if(offerTile != null)
        {
            currentStoreTile = offerTile;
            offersData = offerTile.offersData;
        }
        else
        {
            offersData = param as OffersData;
        }

        // storeData is cleared first so a package from an earlier cash or gold open cannot leak
        // into this offer. It is set again only when the offer's hard-currency package exists in
        // StoreDataManager.
        if (offersData != null)
        {
            storeData = null;
            if (offersData != null && StoreDataManager.Instance.ContainsKey(offersData.HardCurrencyPackageID))
            {
                storeData = StoreDataManager.Instance.GetData(offersData.HardCurrencyPackageID);
            }

            offerStartDate = (offerTile == null) ? null : offerTile.startDate;
            offerEndDate = (offerTile == null) ? null : offerTile.endDate;

            // A stock of exactly one shows the one-time label. Any other stock shows the stock and
            // maximum through the localized format, for example "3" and "5".
            if (OfferLimitText != null)
            {
                OfferLimitText.gameObject.SetActive(offersData.ShowStock);
                OfferLimitText.text = offersData.Stock == 1
                                        ? LORNETIALocalization.Get("!!STORE_ONE_TIME")
                                        : string.Format(LORNETIALocalization.Get("!!STORE_STOCK_AVAILABLE"), offersData.Stock.ToString(), offersData.StockMax.ToString());
            }
            if (OfferTitleText != null)
            {
                OfferTitleText.text = (offersData != null) ? offersData.StoreItemName : string.Empty;
            }
            if (OfferTaglineText != null)
            {
                OfferTaglineText.text = (offersData != null) ? offersData.StoreItemTagline : string.Empty;
            }
            if (OfferDescriptionText != null)
            {
                OfferDescriptionText.text = (offersData != null) ? offersData.StoreItemDescription : string.Empty;
            }
            if (OfferFeatItem1Desc != null)
            {
                OfferFeatItem1Desc.text = string.Empty;
            }
            if (OfferFeatItem2Desc != null)
            {
                OfferFeatItem2Desc.text = string.Empty;
            }
            if (OfferBuyButtonIcon) OfferBuyButtonIcon.SetActive(true);
            if (OfferBuyButtonText != null)
            {
                OfferBuyButtonText.text = LORNETIALocalization.Get("!!BUTTON_BUY");
            }
            if (OfferFeatItem1Image != null)
            {
                OfferFeatItem1Image.enabled = false;
            }
            if (OfferFeatItem2Image != null)
            {
                OfferFeatItem2Image.enabled = false;
            }
            if (OfferFeatItem1Count != null)
            {
                OfferFeatItem1Count.enabled = false;
            }
            if (OfferFeatItem2Count != null)
            {
                OfferFeatItem2Count.enabled = false;
            }
            // Tiles from the previous offer are destroyed before the new ones are made, so the
            // grid never mixes two offers.
            for (int i = 0; i < bonusTiles.Count; i++)
            {
                GameObject bonusTile = bonusTiles[i];
                if (bonusTile != null)
                {
                    Destroy(bonusTile);
                }
            }
            bonusTiles.Clear();

            // The extra-bonus section and scrolling are only switched on when there are more than
            // two bonuses, i.e. more than the featured slots can show.
            if (includesBonusContent != null)
            {
                includesBonusContent.SetActive(offersData.Bonuses.Length > 2);
            }
            if (OffersScrollRect != null)
            {
                OffersScrollRect.enabled = offersData.Bonuses.Length > 2;
            }

            // rewardIndex is the next free position in RewardsForFeaturedSlots. firstItemToShift
            // stays true when there is no currency pack, which frees featured slot 1 for the first
            // bonus.
            int rewardIndex = 0;
            RewardsForFeaturedSlots = new RewardEntry[2];
            bool firstItemToShift = true;
            // Fill in the currency item 
            if (storeData != null && storeData.CurrencyCountTo > 0)
            {
                firstItemToShift = false;
                if (OfferFeatItem1Desc != null)
                {
                    OfferFeatItem1Desc.text = storeData != null ? storeData.GetBenefitCurrencyName() : string.Empty;
                }
                bool spriteValid = false;
                if (OfferFeatItem1Image != null)
                {
                    spriteValid = (storeData != null && !string.IsNullOrEmpty(storeData.PackageImage));
                    OfferFeatItem1Image.enabled = spriteValid;
                    if (spriteValid)
                    {
                        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(storeData.PackageImage, OfferFeatItem1Image);
                    }
                }
                int count = 0;
                if (OfferFeatItem1Count != null)
                {
                    count = storeData != null ? storeData.CurrencyCountTo : 0;
                    OfferFeatItem1Count.enabled = count > 0;
                    OfferFeatItem1Count.text = LORNETIALocalization.GetFormattedNumber(count);
                }
                // The currency reward is added for tapping only when it has both an image and a
                // positive count.
                if (spriteValid && count > 0 && rewardIndex < RewardsForFeaturedSlots.Length)
                {
                    RewardEntry entry = new RewardEntry(storeData.CurrencyConvertTo, count, 0, -1, null);
                    if (entry != null)
                    {
                        RewardsForFeaturedSlots[rewardIndex++] = entry;
                    }
                }
            }
            DestroyIcons();

            // The second featured slot is shown only if something will fill it: more than one
            // bonus with no currency pack, or at least one bonus alongside the pack.
            if (bonusItem1Root != null)
            {
                bonusItem1Root.SetActive(offersData.Bonuses.Length > (firstItemToShift ? 1 : 0));
            }
            // Placement example with four bonuses. With a currency pack, bonus 0 goes to featured
            // slot 2 and bonuses 1 to 3 become grid tiles. Without one, bonuses 0 and 1 fill
            // featured slots 1 and 2, and bonuses 2 and 3 become tiles.
            for (int i = 0; i < offersData.Bonuses.Length; i++)
            {
                RewardEntry entry = offersData.Bonuses[i];
                if (rewardIndex < RewardsForFeaturedSlots.Length)
                {
                    RewardsForFeaturedSlots[rewardIndex++] = entry;
                }

                if (i == 0 || (i == 1 && firstItemToShift != false))
                {
                    // Only the first bonus, and only when no currency pack was placed, goes to
                    // featured slot 1. Every other featured bonus uses slot 2.
                    Text itemDesc = ((i == 0 && firstItemToShift) ? OfferFeatItem1Desc : OfferFeatItem2Desc);
                    Image itemImage = ((i == 0 && firstItemToShift) ? OfferFeatItem1Image : OfferFeatItem2Image);
                    Text itemCount = ((i == 0 && firstItemToShift) ? OfferFeatItem1Count : OfferFeatItem2Count);

                    if (itemDesc != null)
                    {
                        itemDesc.text = (entry != null) ? LORNETIALocalization.Get(entry.GetItemName()) : string.Empty;
                    }

                    if (itemImage != null)
                    {
                        itemImage.enabled = false;
                        if (entry != null && entry.ItemRewarded != null)
                        {

                            this.LoadSpriteToImage(itemImage, entry.LoadItemTextureToImage);
                            // Poster stars are rebuilt for each featured bonus that has a rewarded
                            // item, so when two are featured, the stars of the later one remain.
                            SetupPosterStars(entry,PosterStarImage,PosterStarGrid,posterStarImages);
                        }
                    }

                    if (itemCount != null)
                    {
                        int count = (entry != null) ? entry.Amount : 0;
                        // A featured bonus hides its count unless the amount is above one, whereas
                        // the currency pack shows any positive count.
                        itemCount.enabled = count > 1;
                        if (count > 1)
                        {
                            itemCount.text = LORNETIALocalization.GetFormattedNumber(count);
                        }
                    }
                }
                else if (BonusItemPrefab != null && BonusItemGrid != null)
                {
                    // Bonuses that do not fit a featured slot become grid tiles. They are tracked
                    // in bonusTiles so the next setup can destroy them.
                    GameObject entryObject = BonusItemGrid.transform.InstantiateAsChild(BonusItemPrefab);
                    if (entryObject != null)
                    {
                        this.bonusTiles.Add(entryObject);
                        var bonusOffer = entryObject.GetComponent(typeof(StoreOfferBonusTile)) as StoreOfferBonusTile;
                        if (bonusOffer != null)
                        {
                            bonusOffer.Populate(entry);
                        }
                    }
                }
            }

            // Add any additional bonuses (like faction bonus)
            for (int i = 0; i < offersData.gifts.Length; i++)
            {
                // Gifts are always placed in the grid, after the bonuses, with the faction bonus
                // label turned on.
                RewardEntry entry = offersData.gifts[i];
                if (BonusItemPrefab != null && BonusItemGrid != null)
                {
                    GameObject entryObject = BonusItemGrid.transform.InstantiateAsChild(BonusItemPrefab);
                    if (entryObject != null)
                    {
                        this.bonusTiles.Add(entryObject);
                        var bonusOffer = entryObject.GetComponent(typeof(StoreOfferBonusTile)) as StoreOfferBonusTile;
                        if (bonusOffer != null)
                        {
                            bonusOffer.Populate(entry);
                            bonusOffer.SetFactionBonusLabel(true);
                        }
                    }
                }
            }

            // With no product from the caller but a known product id, the price is fetched through
            // the IAP manager, and the buy label is updated when its callback fires. Otherwise the
            // given product, which may be null, is applied right away; null leaves the plain Buy
            // label and icon in place.
            if (iapProduct == null && storeData != null && !string.IsNullOrEmpty(storeData.ProductID))
            {
                var wpIapManager = LORNETIASingleton<WPIAPManager>.Instance;
                wpIapManager.GetProductInfoWithCallback(storeData.ProductID, GetProductInfoCallback);
            }
            else
            {
                GetProductInfoCallback(iapProduct);
            }

            if (offersData != null)
            {
                int timeDuringTime, timeRemainingTime;
                GetOfferTimes(out timeDuringTime, out timeRemainingTime);
                int itemIndex = offerTile != null ? offerTile.itemIndex : -1;
                Singleton<WPAnalyticsManager>.Instance.TrackProposal_Offer(offersData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, timeInitial:timeDuringTime, timeRemaining:timeRemainingTime);
            }

            // Input is locked until the coroutine has scrolled to the top, so the player cannot
            // interact while the new tiles are laid out.
            if (OffersScrollRect != null)
            {
                InputLock.Lock();
                StartCoroutine(ScrollToTopCoroutine(OffersScrollRect));
            }

            // Drawn at once so the first frame already shows the timer, or hides it when there is
            // no end date.
            UpdateOfferTimerText();
            this.SetTabVisibility(StoreMain.TabType.Offers);
        }
        else
        {
            // Unity's object-to-bool test is used, so a destroyed tile also counts as no tile.
            StoreCashTile cashTile = param as StoreCashTile;
            if (cashTile)
            {
                this.currentStoreTile = cashTile;
                this.storeData = (cashTile != null) ? StoreDataManager.Instance.GetData(cashTile.packageID) : null;
                
                if (CashTitleText != null)
                {
                    CashTitleText.text = (storeData != null) ? storeData.Name : string.Empty;
                }
                if (CashTaglineText != null)
                {
                    CashTaglineText.text = (storeData != null) ? storeData.Tagline : string.Empty;
                }
                if (CashBodyText != null)
                {
                    CashBodyText.text = (storeData != null) ? LORNETIALocalization.GetFormattedNumber(storeData.CurrencyCountTo) : string.Empty;
                }
                if (CashBuyButtonText != null)
                {
                    // The buy label copies the tile's own cost text, so it matches what the store
                    // list shows.
                    CashBuyButtonText.text = (cashTile != null) ? cashTile.CostLabel.text : "--";
                }
                if (storeData != null)
                {
                    var itemIndex = (cashTile != null) ? cashTile.itemIndex : -1;
                    Singleton<WPAnalyticsManager>.Instance.TrackProposal_Cash(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, storeData.UpsellText, storeData.Description);
                }

                this.SetTabVisibility(StoreMain.TabType.Cash);
            }
            else
            {
                // The gold layout copies its title, costs and icon from the tile's labels and
                // image rather than from StoreData.
                StoreGoldTile goldTile = param as StoreGoldTile;
                if (goldTile)
                {
                    this.currentStoreTile = goldTile;
                    this.storeData = (goldTile != null) ? StoreDataManager.Instance.GetData(goldTile.packageID) : null;

                    if (GoldTitleText != null)
                    {
                        GoldTitleText.text = (goldTile != null) ? goldTile.ProductName.text : string.Empty;
                    }
                    if (GoldDescriptionText != null)
                    {
                        SetCurrencyConversionDescriptionText(storeData);
                    }
                    if (GoldHCCostText != null)
                    {
                        GoldHCCostText.text = (goldTile != null) ? goldTile.CostLabel.text : string.Empty;
                    }
                    if (GoldSCCostText != null)
                    {
                        GoldSCCostText.text = (goldTile != null) ? goldTile.RewardLabel.text : string.Empty;
                    }
                    if (GoldImage != null)
                    {
                        SetSprite(GoldImage, (goldTile != null) ? goldTile.GoldImage.sprite : null);
                    }
                    if(GoldConfirmButtonText != null)
                    {
                        GoldConfirmButtonText.text = storeData != null ? storeData.ConfirmButtonText : string.Empty;
                    }
                    var itemIndex = goldTile.itemIndex;
                    if (storeData != null)
                    {
                        Singleton<WPAnalyticsManager>.Instance.TrackProposal_Gold(storeData, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.open, itemIndex, storeData.UpsellText, storeData.Description);
                    }

                    this.SetTabVisibility(StoreMain.TabType.Gold);
                }
            }
        }
    }

    /// <summary>
    /// Opens the reward detail for a featured slot. Indexes at or beyond the two slots, and empty
    /// slots, are ignored.
    /// </summary>
    public void OnTap(int _slot_index)
    {
        if(_slot_index >= RewardsForFeaturedSlots.Length)
        {
            return;
        }
        if(RewardsForFeaturedSlots[_slot_index] == null)
        {
            return;
        }
        InventoryModalsScript.ShowReward(RewardsForFeaturedSlots[_slot_index], true);
    }

    /// <summary>
    /// Waits one frame so the newly created tiles are laid out before the scroll is moved. A
    /// normalized position of 1 is the top. The unlock runs even when scrollRect is null, which
    /// balances the Lock taken in SetupUI.
    /// </summary>
    private IEnumerator ScrollToTopCoroutine(ScrollRect scrollRect)
    {
        if (scrollRect != null)
        {
            yield return null;
            scrollRect.verticalNormalizedPosition = 1.0f;
        }

        InputLock.Unlock();
    }

    /// <summary>
    /// Called both with a product passed in directly and as the async lookup callback. A non-null
    /// product replaces the Buy label with its formatted price and hides the icon.
    /// </summary>
    private void GetProductInfoCallback(KFFIAPProduct product)
    {
        if (product != null)
        {
            this.iapProduct = product;
            if (OfferBuyButtonIcon) OfferBuyButtonIcon.SetActive(false);
            if (OfferBuyButtonText != null)
            {
                OfferBuyButtonText.text = product.priceFormatted;
            }
        }
    }

    private void DestroyIcons()
    {
        for (int i = 0; i < icons.Count; i++)
        {
            GameObject icon = icons[i];
            if (icon != null)
            {
                Destroy(icon);
            }
        }
        icons.Clear();
    }

    /// <summary>
    /// Both helpers hand the shared originalImageSizes dictionary to StoreMain by reference.
    /// </summary>
    void SetSprite(Image image, Sprite sprite)
    {
        StoreMain.SetSprite(image, sprite, ref originalImageSizes);
    }

    void LoadSpriteToImage(Image image, System.Action<Image, System.Action<string, Texture, object>, object> loadSpriteFunction)
    {
        StoreMain.LoadSpriteToImage(image, loadSpriteFunction, ref originalImageSizes);
    }
    /// <summary>
    /// Returns whole seconds, or -1 for any value whose dates are unknown. timeInitial is the
    /// offer's full length: a 10:00 start and a 12:00 end give 7200. timeRemaining uses the server
    /// clock: at 11:30 it is 1800. After the end it goes negative.
    /// </summary>
    public void GetOfferTimes(out int timeInitial, out int timeRemaining)
    {
        timeInitial = -1;
        timeRemaining = -1;
        if (this.offerStartDate != null && this.offerEndDate != null)
        {
            timeInitial = (int)(this.offerEndDate.Value - this.offerStartDate.Value).TotalSeconds;
        }

        if (this.offerEndDate != null)
        {
            DateTime now = TFUtils.ServerTimeUtc;
            timeRemaining = (int)(this.offerEndDate.Value - now).TotalSeconds;
        }
    }

    /// <summary>
    /// Runs every frame from Update. With an end date, it closes the offer once no time is left, or
    /// shows the remaining time. Without an end date, it hides the timer root. The days are folded
    /// into the hour count: 1 day, 2 hours, 5 minutes and 9 seconds prints as "26:05:09".
    /// </summary>
    void UpdateOfferTimerText()
    {
        if (OfferTimerText != null)
        {
            if (this.offerEndDate != null)
            {
                int days, hours, minutes, seconds;
                bool timeLeftToBuyOffer = GetTimeLeft(out days, out hours, out minutes, out seconds);

                if (!timeLeftToBuyOffer)
                {
                    this.OnClickOffersClose();
                }
                else
                {
                    OfferTimerText.text = string.Format("{0}:{1:D2}:{2:D2}", days * 24 + hours, minutes, seconds);
                    if (offerTimerRoot != null)
                    {
                        offerTimerRoot.SetActive(true);
                    }
                }
            }
            else
            {
                if (offerTimerRoot != null)
                {
                    offerTimerRoot.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// When an offer is loaded, its own expiration time decides the countdown, not the tile's end
    /// date. With neither an offer nor an end date, it reports zero time and returns true, so the
    /// caller does not treat the offer as expired.
    /// </summary>
    private bool GetTimeLeft(out int days, out int hours, out int minutes, out int seconds)
    {
        if (this.offersData == null)
        {
            if (this.offerEndDate != null)
            {
                return StoreMain.GetTimeLeft(this.offerEndDate.Value, out days, out hours, out minutes, out seconds);
            }
            else
            {
                days = 0;
                hours = 0;
                minutes = 0;
                seconds = 0;
                return true;
            }
        }
        else
        {
            bool result = StoreMain.GetTimeLeft(this.offersData.GetExpirationTime().Value, out days, out hours, out minutes, out seconds);
            return result;
        }
    }

    /// <summary>
    /// Keeps the countdown live and triggers the automatic close on expiry.
    /// </summary>
    void Update()
    {
        UpdateOfferTimerText();
    }

    /// <summary>
    /// Logs a completed purchase. An offer is logged as an offer event. Otherwise the package id is
    /// looked up and logged as a cash event, and ids not in StoreDataManager are skipped.
    /// </summary>
    void OnVerifyAndAwardPurchase(string offerPackageID, OffersData offer, string analyticsTransactionId)
    {
        if(offer != null)
        {
            int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
            int timeDuringTime, timeRemainingTime;
            GetOfferTimes(out timeDuringTime, out timeRemainingTime);
            Singleton<WPAnalyticsManager>.Instance.TrackProposal_Offer(offer, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.complete, itemIndex, offer.StoreItemTagline, offer.StoreItemDescription, timeDuringTime, timeRemainingTime, analyticsTransactionId);
        }
        else
        {
            if(!string.IsNullOrEmpty(offerPackageID) && StoreDataManager.Instance.ContainsKey(offerPackageID))
            {
                StoreData store = StoreDataManager.Instance.GetData(offerPackageID);
                if(store != null)
                {
                    int itemIndex = currentStoreTile != null ? currentStoreTile.itemIndex : -1;
                    Singleton<WPAnalyticsManager>.Instance.TrackProposal_Cash(store, this.analyticsProposalContext, WPAnalyticsManager.ProposalActionType.complete, itemIndex, store.UpsellText, store.Description, analyticsTransactionId:analyticsTransactionId);
                }
            }
        }
    }


    /// <summary>
    /// Static so other panels can reuse it with their own star template, grid and list. Stars are
    /// cloned from the template under the grid, one per point of the poster's rarity, all using the
    /// sprite for the recruited wrestler's tier. Nothing is added if any link in the chain is null.
    /// </summary>
    public static void SetupPosterStars(RewardEntry entry, Image PosterStarImage,GridLayoutGroup PosterStarGrid, List<Image> posterStarImages)
    {
        DestroyPosterStars(posterStarImages);
        if (entry != null && entry.ItemRewarded != null && entry.ItemRewarded.Poster != null && entry.ItemRewarded.Poster.WrestlerToRecruit != null && PosterStarImage != null && PosterStarGrid != null)
        {
            int starCount = entry.ItemRewarded.Poster.Rarity;
            WrestlerTier tier = entry.ItemRewarded.Poster.WrestlerToRecruit.Tier;            
            Sprite rarityStarSprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(tier);
            for (int starCounter = 0; starCounter < starCount; starCounter++)
            {
                Image starImage = PosterStarGrid.transform.InstantiateAsChild(PosterStarImage) as Image;
                if (starImage != null)
                {
                    posterStarImages.Add(starImage);
                    starImage.gameObject.SetActive(true);
                    starImage.sprite = rarityStarSprite;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the star objects but leaves the list entries in place, so the list keeps the
    /// destroyed references until the caller clears it.
    /// </summary>
    private static void DestroyPosterStars(List<Image> posterStarImages)
    {
        for (int i = 0; i < posterStarImages.Count; i++)
        {
            Image starImage = posterStarImages[i];
            if (starImage != null)
            {
                Destroy(starImage.gameObject);
            }
        }
    }
}
