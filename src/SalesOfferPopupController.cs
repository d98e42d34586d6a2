/*
 * Shows a sales offer popup. PushRoutine takes the offer from the screen info. Populate builds one
 * large tile for the first bonus and grid tiles for the rest, fills in the name, description and
 * price, and hooks three WPIAPManager events. The show tween plays once a store price is known,
 * either at once from a cached product or later in GetProductDataCallback. If there is no product
 * and the product request can't start, a message popup closes the screen instead. Hide and
 * OnDisable both unhook the events, and Hide ends by asking UIManager to pop the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SalesOfferPopupController : UIScreen
{
    public UITweenController ShowTween;
    public UITweenController HideTween;

    public GameObject TilePrefab;
    public UnityEngine.UI.GridLayoutGroup TileGrid;

    public GameObject SingleTilePrefab;
    public GameObject SingleTileSlot;
    
    public UnityEngine.UI.Text OfferPrice;
    public UnityEngine.UI.Text OfferName;
    public UnityEngine.UI.Text OfferDescription;
    public UnityEngine.UI.Text HardCurrencyAmountLabel;
    
    /// <summary>
    /// The offer currently shown; Populate sets it. Update and GetProductDataCallback skip their
    /// work while it is still null.
    /// </summary>
    private OffersData mOffer = null;

    // =======================================================
    //  Public Members
    // =======================================================
    public override void Setup()
    { 
    }
    
    
    /// <summary>
    /// Populate runs before the base push, so the contents are in place when the screen appears.
    /// Without an "offer" key the previous contents stay.
    /// </summary>
    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        if (info != null)
        {
            if (info.KeyExists("debugTest"))
            {
                // Don't do anything for now.
            }

            if (info.KeyExists("offer"))
            {
                // Get tile info and "turn it on"
                var offer = info.Get<OffersData>("offer");

                // Populate the contents
                Populate(offer);
            }
        }

        // If we are doing a purchase, we need to wait until it's done.
        if (WPIAPManager.Instance.IsBusy())
        {
            // The wait indicator is shown only if it isn't already up, and it is hidden below only
            // in that case, so an indicator another caller showed stays visible.
            bool doShowWait = !(Singleton<ICWaitIndicator>.Instance.Shown);
            if (doShowWait == true)
                Singleton<ICWaitIndicator>.Instance.Show();
            
            // Polls once per frame until the running purchase ends, which delays the base push.
            while (WPIAPManager.Instance.IsBusy())
                yield return null;
                
            if (doShowWait == true)
                Singleton<ICWaitIndicator>.Instance.Hide();
        }

        yield return base.PushRoutine(info);     
    }

    public void Populate(OffersData offer)
    {
        mOffer = offer;
        // Both containers are emptied first, so populating with another offer doesn't pile new
        // tiles on top of the old ones.
        TileGrid.transform.DestroyAllChildren();
        SingleTileSlot.transform.DestroyAllChildren();

        // An empty Bonuses list spawns no tiles and never reads Bonuses[0]. Any entry equal to the
        // first one under == goes to the single slot.
        foreach(RewardEntry reward in offer.Bonuses)
        {
            // The first bonus is shown in the single slot.
            if (reward == offer.Bonuses[0])
            {
                GameObject spawnedObject = SingleTileSlot.transform.InstantiateAsChild(SingleTilePrefab);
                SalesOfferTileScript script = spawnedObject.GetComponent<SalesOfferTileScript>();
                script.Populate(reward);
            }
            else
            {
                GameObject spawnedObject = TileGrid.transform.InstantiateAsChild(TilePrefab);
                SalesOfferTileScript script = spawnedObject.GetComponent<SalesOfferTileScript>();
                script.Populate(reward);
            }
        }

        // The offer's store entry supplies the fallback price, the product id and the hard
        // currency amount.
        StoreData purchaseData = StoreDataManager.Instance.GetData(offer.HardCurrencyPackageID);
        string currency = "$";
        // PriceInUSD is treated as cents: 499 becomes 4.99 and the label gets "$4.99" after the
        // localized buy word. 500 gives "$5", because float ToString drops trailing zeros.
        float temp = (purchaseData.PriceInUSD / 100f);
        UpdatePrice(currency + temp.ToString());
            
        OfferName.text = mOffer.Title;
            
        // The double-bracket placeholders are filled below with the offer description, the
        // localized hard currency name and the package's CurrencyCountTo.
        string desc = "[[offer_desc]] " + LORNETIALocalization.Get("!!GET") + " [[currency_type]] x [[currency_amount]] " + LORNETIALocalization.Get("!!OFFERS_PLUS_FOLLOWING_BONUSES") + ":";
        OfferDescription.text = desc.Replace("[[offer_desc]]", mOffer.Description).Replace("[[currency_type]]", LORNETIALocalization.Get("!!CURRENCY_HARD")).Replace("[[currency_amount]]", purchaseData.CurrencyCountTo.ToString());
        HardCurrencyAmountLabel.text = purchaseData.CurrencyCountTo.ToString();
        
        // Removing the handlers before adding them keeps each one subscribed once, even when
        // Populate runs several times on the same popup.
        RemovePurchaseListeners();
        WPIAPManager.Init();
        WPIAPManager.Instance.onReceivedProductData += GetProductDataCallback;
        WPIAPManager.Instance.onCurrencyRewarded += CurrencyRewardedCallback;
        WPIAPManager.Instance.onIncompletePurchasesCompleteCallback += IncompletePurchasesCompleteCallback;

        // Real money user currency purchasing.
        KFFIAPProduct product = WPIAPManager.Instance.getProduct(purchaseData.ProductID);
        // A cached store product replaces the USD fallback with the store's formatted local price
        // and lets the popup appear at once.
        if(product != null)
        {
            UpdatePrice(product.priceFormatted);
            if(ShowTween != null)
                ShowTween.Play();
        }
        else
        {
            // If the product request can't start, the user gets the no-products message. If it
            // can, the show tween waits for GetProductDataCallback.
            if (WPIAPManager.Instance.GetAllProductData() == false)
            {
                StartCoroutine(DoNoProductAvailable());
            }
        }
    }

    IEnumerator DoNoProductAvailable()
    {
        // The message waits until UIManager no longer reports a screen operation in progress.
        while (Singleton<UIManager>.Instance.isScreenBusy)
        {
            yield return null;
        }

        Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"),
            LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"),
            () =>
            {
                // Confirming the message closes the offer popup, since nothing can be bought.
                Hide();
            }, SimplePopupController.PopupPriority.Normal, false);

    }

    private void Update()
    {
        // The flag is cleared before buying, so the purchase starts once, on the first frame after
        // a flagged offer is populated.
        if (mOffer != null && mOffer.AutoClickBuyButton)
        {
            mOffer.AutoClickBuyButton = false;
            OnClickBuy();
        }
    }

    public void OnClickBuy()
    {
        // Expects Populate to have run, since mOffer is read without a null check. The purchase
        // result arrives through the events hooked in Populate.
        string offerId = mOffer.ID;
        string storeId = mOffer.HardCurrencyPackageID;
        string uid = StoreDataManager.Instance.GetData(storeId).ProductID;
        
        WPIAPManager.Instance.PurchaseProduct(uid, storeId, offerId);
    }

    public void OnClickClose()
    {
        Hide(); 
    }

    /// <summary>
    /// The tween plays even when the list or the matching product is missing, so the popup still
    /// appears with the USD price set in Populate.
    /// </summary>
    private void GetProductDataCallback(List<KFFIAPProduct> productList, string err)
    {
        if (productList != null && mOffer != null)
        {
            StoreData storeData = StoreDataManager.Instance.GetData(mOffer.HardCurrencyPackageID);
            if (storeData != null)
            {
                // Matches on the ProductID of the offer's store entry; the first match wins.
                KFFIAPProduct product = productList.Find(p => p.productId == storeData.ProductID);
                if (product != null)
                {
                    UpdatePrice(product.priceFormatted);
                }        
            }    
        }
        
        if(ShowTween != null)
            ShowTween.Play();
    }

    void UpdatePrice(string price)
    {
        OfferPrice.text = LORNETIALocalization.Get("!!BUY") + " " + price;       
    }

    /// <summary>
    /// The popup closes only when the manager flags the reward as belonging to the current
    /// purchase.
    /// </summary>
    void CurrencyRewardedCallback(bool isCurrentPurchase)
    {
        // Immediately hide the popup.
        if (isCurrentPurchase)
        {
            Hide();
        }
    }

    // ---------------------------------------------------------------------------
    void IncompletePurchasesCompleteCallback(bool didCompleteSuccessfully)
    {
        // A failed completion of pending purchases closes the popup; a successful one leaves it
        // open.
        if (didCompleteSuccessfully == false)
        {
            Hide();
        }
    }

    void RemovePurchaseListeners()
    {
        WPIAPManager iapMgr = LORNETIASingleton<WPIAPManager>.GetInstance();
        // Unity's bool test is false for a missing or destroyed manager, so unhooking is skipped
        // instead of touching it.
        if (iapMgr)
        {
            iapMgr.onReceivedProductData -= GetProductDataCallback;
            iapMgr.onCurrencyRewarded -= CurrencyRewardedCallback;

            iapMgr.onIncompletePurchasesCompleteCallback -= IncompletePurchasesCompleteCallback;
        }
    }

    void Hide()
    {
        // Handlers are dropped before the hide animation, so no purchase callback can start a
        // second Hide while it plays.
        RemovePurchaseListeners();

        if (HideTween != null)
        {
            // The screen is popped only after the tween finishes; without a tween it is popped at
            // once.
            HideTween.PlayWithCallback(new EventDelegate.Callback(this.DestroyController));
        }
        else
        {
            DestroyController();
        }
    }
    
    private void OnDisable()
    {
        // Covers exits that skip Hide, such as the object being disabled directly.
        RemovePurchaseListeners();
    }
    
    // =======================================================
    //  Private Members
    // =======================================================    
    private void DestroyController()
    {
        // Removal goes through UIManager's queued pop instead of a direct destroy.
        Singleton<UIManager>.Instance.QueuePop();
    }
}
