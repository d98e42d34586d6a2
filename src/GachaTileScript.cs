/*
 * Drives one gacha event tile in a scrolling list. Populate fills the art, texts, currency stack,
 * purchase buttons, discount badges and timer from a GachaEventStatus. Clicking toggles expand and
 * collapse. Expanding tweens the LayoutElement height, asks any other opened tile to toggle,
 * centers this tile in the scroll rect and starts a coroutine that cross-fades preview tiles for
 * each prize. Buy clicks remember a ButtonSet and check the balance. They then take a tutorial
 * path that spends currency locally, or call GachaManager.OpenGacha, whose OnOpenGacha callback
 * deducts the cost, grants rewards, saves and shows the result sequence. Update refreshes the
 * countdown every frame, so Populate must have stored an event before the first frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class GachaTileScript : MonoBehaviour 
{
	public UITweenController HideTween;
	public UITweenController ShowTween;
    public GameObject OpenButton;
    public GameObject CloseButton;
    /// <summary>
    /// Stored by Populate and read by almost every method; dereferenced without checks outside
    /// GetGachaID.
    /// </summary>
    private GachaEventStatus GachaEvent;
	/// <summary>
	/// Collapsed and expanded preferred heights, used as the endpoints of TweenPreferedHeight.
	/// </summary>
	public float GachaTileMinHeight 					= 200;
	public float GachaTileMaxHeight 					= 705;
	public float PreferredTweenDelay 					= 0.2f;
	public float PreferredTweenTime 					= 0.2f;   // how long to spend tweening 

    // UI
    public ButtonSet[] GachaCurrencyButtons;
    /// <summary>
    /// Spends the event currency itself; its Cost covers as many pulls as the balance affords, up
    /// to 40.
    /// </summary>
    public ButtonSet GachaTokenButton;
    public Text Stack;
    public Text GachaName;
    public Text GachaDesc;
    public Image GachaArt;

    // Prize controls
    public Transform PrizeTileSpawnPoint;
    public GameObject PosterTilePrefab;
    public GameObject BadgeTilePrefab;
    public GameObject TokenTilePrefab;
    public GameObject CurrencyTilePrefab;
    public AudioClip ExpandSound;
    public AudioClip CollapseSound;
    public Text PrizeItemName;
    public Text[] PrizeInfo;
    /// <summary>
    /// Flattened prize entries from the weight table and its sub-tables, rebuilt on every expand.
    /// </summary>
    private List<RewardEntry> PrizeList = new List<RewardEntry>();
    /// <summary>
    /// Passed per prize to FadeCancas as the fade time and the hold time.
    /// </summary>
    public float FadeDuration = 2;
    public float StayVisibleDuration = 2;
    public GameObject ExpandGroup;
    public GameObject TimerGroup;
    public LORNETIAText CountDownTimer;
    public LORNETIAText TimerText;
    /// <summary>
    /// Indexed 0 to 2 for pull options 1 to 3, so Populate needs at least three entries in each
    /// array.
    /// </summary>
    public GameObject[] DiscountGroups;
    public LORNETIAText[] DiscountTextGroups;

	[Header("----Gacha Token Formula ------")]
	public GameObject FormulaGroup;
	public Image GachaTokenIcon;
	public Image GachaBoxIcon;
	public Text GachaTokenCost;

    /// <summary>
    /// Set when an open or close starts and cleared by the tween callback; during FTUE it blocks
    /// clicks until the tween ends.
    /// </summary>
    bool mButtonClicked;
    /// <summary>
    /// Flipped after each handled click, so the handler still sees the state from before the click.
    /// </summary>
    bool mOpened;
	/// <summary>
	/// Set true when expanding starts and false once centering is requested.
	/// </summary>
	public bool CenterRectUpdate;
	ScrollRectEnsureVisible mEnsureScript;
	RectTransform mRectTr;
    /// <summary>
    /// Prize preview tiles, instantiated once on first expand and reused afterwards.
    /// </summary>
    private GameObject mBadgeObj;
    private GameObject mTokenObj;
    private GameObject mPosterObj;
    private GameObject mCurrencyObj;
    /// <summary>
    /// Cross-fade pair: the canvas shown next and the one currently shown, which fades out.
    /// </summary>
    private CanvasGroup mNextCanvas;
    private CanvasGroup mPrevCanvas;
    /// <summary>
    /// Loop condition of SwitchPrize, cleared on collapse.
    /// </summary>
    bool mPrizeShouldAnimate;
    /// <summary>
    /// Remembered between OnGachaGetClicked and the async OnOpenGacha callback, so the right
    /// currency and cost get deducted.
    /// </summary>
    private ButtonSet mCurrentButtonSet;

    public void Populate(GachaEventStatus eventStatus = null)
    {
        // Passing null keeps the previously stored event, which refreshes the tile; the first call
        // must pass one.
        if (eventStatus != null)
        {
            GachaEvent = eventStatus;
        }

		if(FormulaGroup != null)
		{ 
			// The token-to-box formula is shown only when one pull costs more than one token.
			FormulaGroup.SetActive (GachaEvent.Event.Cost > 1);
		}

		// gacha costs more than 1 token run through the formula
		if(GachaEvent.Event.Cost > 1)
		{
			// Loaded sprites replace the images only when found; otherwise the prefab's sprites
			// stay.
			Sprite sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(GachaEvent.Event.Currency.IconTexture, typeof(Sprite)) as Sprite;
			if(sprite != null)
			{
				GachaTokenIcon.sprite = sprite;
			}
			sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(GachaEvent.Event.GachaBoxIconTexture, typeof(Sprite)) as Sprite;
			if(sprite != null)
			{
				GachaBoxIcon.sprite = sprite;
			}
			// For example, a cost of 5 shows "x5".
			GachaTokenCost.text = "x" + GachaEvent.Event.Cost.ToString();
		}

		Sprite gachaArt = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(GachaEvent.Event.GachaArt, typeof(Sprite)) as Sprite;
		if(gachaArt != null)
		{
			GachaArt.sprite = gachaArt;
		}
		else
		{
            // If the art is not a loaded resource, it is streamed into the Image instead.
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadStreamingTextureResourceToImage(GachaEvent.Event.GachaArt, GachaArt);
		}
			
		GachaName.text = LORNETIALocalization.Get(GachaEvent.Event.Name);
        GachaDesc.text = LORNETIALocalization.Get(GachaEvent.Event.Description);
        var stack = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(GachaEvent.Event.Currency.ID);

        Stack.text = stack.ToString();

        PopulateGachaPackButtons();
        if (GachaEvent != null)
        {
            // The discount fraction becomes a truncated percent, so 0.155 shows "15%"; the badge
            // hides when the value rounds down to 0.
            var discount = (int) (GachaEvent.Event.GachaPullOption1_Discount * 100);
            DiscountTextGroups[0].text = discount.ToString() + "%";
            DiscountGroups[0].SetActive(discount > 0);
            discount = (int)(GachaEvent.Event.GachaPullOption2_Discount * 100);
            DiscountTextGroups[1].text = discount.ToString() + "%";
            DiscountGroups[1].SetActive(discount > 0);
            discount = (int)(GachaEvent.Event.GachaPullOption3_Discount * 100);
            DiscountTextGroups[2].text = discount.ToString() + "%";
            DiscountGroups[2].SetActive(discount > 0);
            // Only limited-time events show the timer here; UpdateCountDownTimer can re-enable it
            // for the daily gacha.
            TimerGroup.SetActive(GachaEvent.LimitedTimeGacha);
            if (GachaEvent.LimitedTimeGacha)
            {
                UpdateCountDownTimer();
                TimerText.text = LORNETIALocalization.Get("!!GACHA_TIMER_EVENT");
            }
            // The daily gacha overrides the timer label set just above.
            if (GachaEvent.Event.ID == "DailyGacha")
            {
                TimerText.text = LORNETIALocalization.Get("!!GACHA_TIMER_DAILY");
                var time = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetDailyGachaTokenAvailableTime();
            }
        }
    }

    /// <summary>
    /// Called by Populate and by Update every frame. Both branches can run, and the daily branch
    /// writes the text last.
    /// </summary>
    private void UpdateCountDownTimer()
    {
        if (GachaEvent.LimitedTimeGacha)
        {
            // The remaining time is truncated to an int before formatting.
            var timeLeft = GachaEventDataManager.Instance.GetEventGachaTimeLeft(GachaEvent);
            CountDownTimer.text = PlayerInfoScript.BuildTimerString((int) timeLeft);
        }
        if (GachaEvent.Event.ID == "DailyGacha")
        {
            var time = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetDailyGachaTokenAvailableTime();
            
            // A non-negative time shows the countdown; a negative time instead asks player data to
            // re-check token availability.
            if( time>=0)
            {
                TimerGroup.SetActive(true);
                CountDownTimer.text = PlayerInfoScript.BuildTimerString((int)time); 
            }
            else
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckDailyGachaTokenAvailability();
            }
        }
    }

    public string GetGachaID()
    {
        // Returns an empty string before any event has been stored.
        if (GachaEvent != null)
        {
            return GachaEvent.Event.ID;
        }
        return string.Empty;
    }

    public void OnGachaTileClicked()
    {
        // Only during FTUE are clicks ignored while a tween runs; otherwise a click mid-tween
        // toggles again at once.
        if (!Singleton<TutorialController>.Instance.IsFTUEComplete() && mButtonClicked)
        {
            return;
        }

        if (mOpened)
        {
            OnGachaTileCloseClicked();
        }
        else
        {
            OnGachaTileOpenClicked();
        }

        mOpened = !mOpened;
    }

    public void OnGachaTileOpenClicked()
    {
        // Cleared again by CloseButtonActive when ShowTween finishes.
        mButtonClicked = true;
        ShowTween.PlayWithCallback(new EventDelegate.Callback(CloseButtonActive), true);
        OpenButton.SetActive(true);
        CloseButton.SetActive(false);
        PopulateGachaPackButtons();
        PopulatePrizeList();
        TweenPreferedHeight (true);
		// Must run before this tile is stored as CurrentlyOpenedTile, because it compares that
		// field against this and would otherwise find nothing to close.
		ClosePreviousOpenedLeagueTile ();
		Singleton<GachaMainController>.Instance.CurrentlyOpenedTile = GachaMainController.LastOpenedTile = this;

		// Centering receives ShowTween alongside this tile's RectTransform.
		StartScrollRectEnsureProcess (ShowTween);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(ExpandSound);
    }

    public void OnGachaTileCloseClicked()
    {
        mButtonClicked = true;
        // Cleared first, so a later open of another tile does not toggle this one.
        Singleton<GachaMainController>.Instance.CurrentlyOpenedTile = null;
		HideTween.PlayWithCallback(new EventDelegate.Callback(OpenButtonActive), true);
        OpenButton.SetActive(false);
        CloseButton.SetActive(true);
        TweenPreferedHeight (false);
        // Stopping by name works because PopulatePrizeList started the coroutine by the same
        // string.
        StopCoroutine("SwitchPrize");
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CollapseSound);
        mPrizeShouldAnimate = false;
	}

    private void CloseButtonActive()
    {
        CloseButton.SetActive(true);
        OpenButton.SetActive(false);
        mButtonClicked = false;
    }

    private void OpenButtonActive()
    {
        CloseButton.SetActive(false);
        OpenButton.SetActive(true);
        mButtonClicked = false;
    }
    /// <summary>
    /// iTween calls TweenedFloatValue by name with each interpolated value; renaming that method
    /// breaks the tween. For example, expanding runs 200 to 705 linearly over 0.2 seconds.
    /// </summary>
    public void TweenPreferedHeight(bool expand) 
	{ 
		if (expand) 
		{ 
			CenterRectUpdate = true; 
		} 
		
		float from_float = expand ? GachaTileMinHeight : GachaTileMaxHeight; 
		float to_float = expand ? GachaTileMaxHeight : GachaTileMinHeight; 
		iTween.ValueTo(gameObject, iTween.Hash("from", from_float, "to", to_float, "time", PreferredTweenTime, "onupdate", "TweenedFloatValue", "easeType", iTween.EaseType.linear ));
	}

	void ClosePreviousOpenedLeagueTile()
	{
		// Toggles the other tile through its click handler, so its mOpened flips too; during FTUE
		// its own click guard can skip this.
		if (Singleton<GachaMainController>.Instance.CurrentlyOpenedTile != null && Singleton<GachaMainController>.Instance.CurrentlyOpenedTile != this) 
		{
			Singleton<GachaMainController>.Instance.CurrentlyOpenedTile.OnGachaTileClicked();
		}
	}
		
	public void TweenedFloatValue(float val) 
	{ 
		// Needs a LayoutElement on this GameObject; it is fetched again on every tween update.
		LayoutElement mLayOut = GetComponent<LayoutElement>(); 
		mLayOut.preferredHeight = val; 
	}
		
	void LateUpdate()
	{
	
	}

	/// <summary>
	/// Lookups are cached after the first call; this variant passes the tween to CenterOnItem.
	/// </summary>
	void StartScrollRectEnsureProcess(UITweenController _tween)
	{
		if(mEnsureScript == null)
		{
			mEnsureScript = Singleton<GachaMainController>.Instance.GachaTileParentScrollRect.GetComponent<ScrollRectEnsureVisible>();
		}

		if(mRectTr == null)
		{
			mRectTr = GetComponent<RectTransform>();
		}
		
		if(mEnsureScript != null)
		{
			CenterRectUpdate = false;
			mEnsureScript.CenterOnItem(mRectTr, _tween);
		}
	}

	/// <summary>
	/// Public variant that centers without a tween.
	/// </summary>
	public void StartTileEnsureScript()
	{
		if(mEnsureScript == null)
		{
			mEnsureScript = Singleton<GachaMainController>.Instance.GachaTileParentScrollRect.GetComponent<ScrollRectEnsureVisible>();
		}
		
		if(mRectTr == null)
		{
			mRectTr = GetComponent<RectTransform>();
		}
		
		if(mEnsureScript != null)
		{
			CenterRectUpdate = false;
			mEnsureScript.CenterOnItem(mRectTr);
		}
	}
		
    private void PopulateGachaPackButtons()
    {
        GachaTokenButton.Currency = GachaEvent.Event.Currency;
        var stackedToken = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(GachaTokenButton.Currency.ID);
        // The number of affordable pulls is floored, then capped at 40. For example, a stack of
        // 130 with cost 3 gives 43, capped to 40, so Cost is 120.
        var PossibleGachaBuyCount = Mathf.FloorToInt(stackedToken/GachaEvent.Event.Cost);
        PossibleGachaBuyCount = Mathf.Min(40, PossibleGachaBuyCount);
        GachaTokenButton.Cost = GachaEvent.Event.Cost * PossibleGachaBuyCount;
        if (GachaTokenButton.CurrencyIcon != null)
        {
            GachaTokenButton.CurrencyIcon.gameObject.SetActive(false);

        }
        // Zero affordable pulls hides the token button.
        if (PossibleGachaBuyCount > 0)
        {
            GachaTokenButton.ButtonParent.SetActive(true);
            GachaTokenButton.GachaPackCount = PossibleGachaBuyCount;
            GachaTokenButton.CostLabel.text = PossibleGachaBuyCount.ToString();
            Sprite sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(GachaTokenButton.Currency.IconTexture, typeof(Sprite)) as Sprite;
            if (GachaTokenButton.CurrencyIcon != null)
            {
                GachaTokenButton.CurrencyIcon.sprite = sprite;
                GachaTokenButton.CurrencyIcon.gameObject.SetActive(true);
            }
        }
        else
        {
            GachaTokenButton.ButtonParent.SetActive(false);
        }

        // Without an alternate currency, every currency purchase button is hidden.
        if (GachaEvent.Event.Currency.AlternateCurrency == null)
        {
            // Nothing here to spend AlternateCurrency on gacha pack
            foreach(ButtonSet button in GachaCurrencyButtons)
            {
                button.ButtonParent.SetActive(false);
            }
            return;
        }

        foreach (ButtonSet button in GachaCurrencyButtons)
        {
            // Buttons whose option is not 1 to 3 default to one pack with no discount.
            var packCount = 1;
            var cost = GachaEvent.Event.Cost;
            var discount = 0.0f;
            if (button.GachaPullOption == 1)
            {
                packCount = GachaEvent.Event.GachaPullOption1;
                discount = GachaEvent.Event.GachaPullOption1_Discount;
            }
            else if (button.GachaPullOption == 2)
            {
                packCount = GachaEvent.Event.GachaPullOption2;
                discount = GachaEvent.Event.GachaPullOption2_Discount;
            }
            else if (button.GachaPullOption == 3)
            {
                packCount = GachaEvent.Event.GachaPullOption3;
                discount = GachaEvent.Event.GachaPullOption3_Discount;
            }
            if (button.CurrencyIcon != null)
            {
                button.CurrencyIcon.gameObject.SetActive(true);
            }
            // Events that leave an option's pack count at 0 hide that button.
            if (packCount == 0)
            {
                button.ButtonParent.SetActive(false);
                continue;
            }
            button.GachaPackCount = packCount;
            button.Currency = GachaEvent.Event.Currency.AlternateCurrency;
            // The price is the alternate cost per token times packs times tokens per pull, less
            // the truncated discount. For example, 10 × 10 × 1 = 100, a discount of 0.15 removes
            // 15, and Cost is 85.
            var count = GachaEvent.Event.Currency.AlternateCurrencyCost * packCount* cost;
            var discountCost = (int) (count*discount);
            button.Cost = count-discountCost;
            var stack = button.Currency == null ? 0 : Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(button.Currency.ID);
            button.ButtonParent.SetActive(true);
            button.CostLabel.text = button.Cost.ToString();
            // The "+ 1" on option 3 shows the free pack that OnGachaGetClicked grants.
            button.CountLabel.text = (button.GachaPullOption == 3) ? "x " + button.GachaPackCount.ToString() + " + 1" : "x " + button.GachaPackCount.ToString();
            Sprite sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(button.Currency.IconTexture, typeof(Sprite)) as Sprite;
            button.CurrencyIcon.sprite = sprite;
            button.CurrencyIcon.gameObject.SetActive(true);
        }

    }

    private void PopulatePrizeList()
    {
        // A missing weight table logs the error and leaves the prize preview empty, without
        // animation.
        if (GachaEvent.Event.WeightTable == null)
        {
            LORNETIADebug.LogCriticalError("DATA ERROR: Can't find WeightTable for GachaEvent [" + GachaEvent.Event.ID + "]");
            return;
        }
        // Hides any tiles left from an earlier expand before the list is rebuilt.
        InitPrizeTiles();
        PrizeList.Clear();
        foreach (var entry in GachaEvent.Event.WeightTable.WeightEntries)
        {
            PrizeList.Add(entry);
        }
        // Only the dictionary keys are used; each names a pool, and pools that are not found are
        // skipped.
        foreach (var subTableName in GachaEvent.Event.WeightTable.WeightEntriesDict)
        {
            var subTable = GachaPoolDataManager.Instance.GetData(subTableName.Key);
            if (subTable == null)
            {
                continue;
            }
            foreach (var entry in subTable.WeightEntries)
            {
                PrizeList.Add(entry);
            }
        }
        // The coroutine starts only when there are prizes, because SwitchPrize would otherwise
        // loop without yielding.
        if (PrizeList.Count > 0)
        {
            mPrizeShouldAnimate = true;
            StartCoroutine("SwitchPrize");
        }
    }

    private void InitPrizeTiles()
    {
        if (mBadgeObj == null)
        {
            mBadgeObj = PrizeTileSpawnPoint.InstantiateAsChild(BadgeTilePrefab);
        }

        if (mTokenObj == null)
        {
            mTokenObj = PrizeTileSpawnPoint.InstantiateAsChild(TokenTilePrefab);
        }

        if (mPosterObj == null)
        {
            mPosterObj = PrizeTileSpawnPoint.InstantiateAsChild(PosterTilePrefab);
        }
        if (mCurrencyObj == null)
        {
            mCurrencyObj = PrizeTileSpawnPoint.InstantiateAsChild(CurrencyTilePrefab);
        }

        // All tiles start transparent, so none shows until the first fade brings one in.
        mBadgeObj.GetComponent<CanvasGroup>().alpha = 0;
        mTokenObj.GetComponent<CanvasGroup>().alpha = 0;
        mPosterObj.GetComponent<CanvasGroup>().alpha = 0;
        mCurrencyObj.GetComponent<CanvasGroup>().alpha = 0;
    }

    /// <summary>
    /// Cycles through PrizeList for as long as the flag holds; the flag is checked only after each
    /// full pass, but StopCoroutine ends it at once.
    /// </summary>
    IEnumerator SwitchPrize()
    {
        while (mPrizeShouldAnimate)
        {
            for (int i = 0; i < PrizeList.Count; i++)
            {
                RewardEntry entry = PrizeList[i];
                // Types with no branch here, and posters without a wrestler, leave mNextCanvas on
                // the previous prize's canvas.
                if (entry.ItemRewarded.ItemType == InventoryItemType.Badge)
                {
                    PosterTileScript badgeTileScript = mBadgeObj.GetComponent<PosterTileScript>();
                    if (badgeTileScript != null)
                    {
                        var badge = entry.ItemRewarded.Badge;
                        badgeTileScript.Populate(badge.Form, badge.BadgeLevel);
                        PopulatePrizeInfo(entry);
                        mNextCanvas = mBadgeObj.GetComponent<CanvasGroup>();
                    }
                }

                if (entry.ItemRewarded.ItemType == InventoryItemType.Poster)
                {
                    if (entry.ItemRewarded.Poster.WrestlerToRecruit != null)
                    {
                        PosterTileScript posterTileScript = mPosterObj.GetComponent<PosterTileScript>();
                        if (posterTileScript != null)
                        {
                            posterTileScript.Populate(entry.ItemRewarded.Poster.WrestlerToRecruit, entry.ItemRewarded.Poster.Level);
							PopulatePrizeInfo(entry);
                            mNextCanvas = mPosterObj.GetComponent<CanvasGroup>();
                        }
                    }
                }

                if (entry.ItemRewarded.ItemType == InventoryItemType.Token)
                {
                    TokenTileScript tokenTileScript = mTokenObj.GetComponent<TokenTileScript>();
                    if (tokenTileScript != null)
                    {
                        tokenTileScript.Populate(entry.ItemRewarded.Token);
						PopulatePrizeInfo(entry);
                        mNextCanvas = mTokenObj.GetComponent<CanvasGroup>();
                    }
                }
                if (entry.ItemRewarded.ItemType == InventoryItemType.Currency)
                {
                    CurrencyTileScript currencyTileScript = mCurrencyObj.GetComponent<CurrencyTileScript>();
                    if (currencyTileScript != null)
                    {
                        currencyTileScript.Populate(entry.ItemRewarded.Currency);
						PopulatePrizeInfo(entry);
                        mNextCanvas = mCurrencyObj.GetComponent<CanvasGroup>();
                    }
                }
                
                // Waits for the fade from the previous canvas to this one, plus the hold time,
                // before moving to the next prize. mPrevCanvas is null on the first fade.
                yield return StartCoroutine(Singleton<WPUtility>.Instance.FadeCancas(1, mPrevCanvas, mNextCanvas, FadeDuration, StayVisibleDuration, true));

                // The canvas just shown becomes the one faded out on the next step.
                mPrevCanvas = mNextCanvas;
            }
        }
    }

    private void PopulatePrizeInfo(RewardEntry entry )
    {
        // Posters and currencies leave the info line empty.
        var name = string.Empty;
        var info = string.Empty;

        if (entry.ItemRewarded.ItemType == InventoryItemType.Badge)
        {
            name = entry.ItemRewarded.Badge.Form.Name;
            info = "Badge Level : " + entry.ItemRewarded.Badge.BadgeLevel.ToString();
        }
        if (entry.ItemRewarded.ItemType == InventoryItemType.Poster)
        {
            if (entry.ItemRewarded.Poster.WrestlerToRecruit != null)
            {
                name = entry.ItemRewarded.Poster.WrestlerToRecruit.Name;
            }

        }
        if (entry.ItemRewarded.ItemType == InventoryItemType.Token)
        {
            name = entry.ItemRewarded.Token.Name;
            info = entry.ItemRewarded.Token.Desc;
        }
        if (entry.ItemRewarded.ItemType == InventoryItemType.Currency)
        {
            name = entry.ItemRewarded.Currency.CurrencyName;
        }
        // PrizeInfo needs at least two Texts: the name, then the details.
        PrizeInfo[0].text = name;
        PrizeInfo[1].text = info;

    }

    public void OnCurrencyGachaGetClicked(int n)
    {
        OnGachaGetClicked(false, n);
    }
    /// <summary>
    /// The token path always uses GachaTokenButton, so n is not read.
    /// </summary>
    public void OnTokenGachaClaimClicked(int n)
    {
        OnGachaGetClicked(true, n);
    }

    public void OnGachaGetClicked(bool useToken, int num)
    {
        mCurrentButtonSet = useToken ? GachaTokenButton : GachaCurrencyButtons[num];

        var currency = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(mCurrentButtonSet.Currency.ID);
        // Not enough currency shows a popup with its placeholders filled in, plays the error sound
        // and stops.
        if (currency<mCurrentButtonSet.Cost)
        {
            var title = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
            var desc = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY_DESC");
            title = title.Replace("<currency>", mCurrentButtonSet.Currency.CurrencyName);
            desc = desc.Replace("<pack_count>", mCurrentButtonSet.GachaPackCount.ToString());
            desc = desc.Replace("<amount>", mCurrentButtonSet.Cost.ToString());
            desc = desc.Replace("<currency>", mCurrentButtonSet.Currency.CurrencyName);
            Singleton<SimplePopupController>.Instance.ShowMessage(title, desc);
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            return;
        }

        // A pack count of -1 means the button's Cost is used as the pack count.
        var packCount = (mCurrentButtonSet.GachaPackCount==-1)? mCurrentButtonSet.Cost: mCurrentButtonSet.GachaPackCount;

        // FTUE tutorial is going on
        if (!Singleton<TutorialController>.Instance.IsBlockComplete("Backstage3"))
        {
            // The tutorial path spends the currency at once and shows the sequence with an empty
            // reward list, without calling GachaManager.
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ConsumeCurrencyFromInventory(mCurrentButtonSet.Currency.ID, mCurrentButtonSet.Cost);
            Singleton<GachaSequenceController>.Instance.Show(new List<RewardEntry>(), packCount, GachaEvent);
            Singleton<WPAnalyticsManager>.Instance.SetBasicInfoForGachaGameTransaction(GachaEvent, packCount);
            return;
        }

        // doing actual gacha
        var freePackCount = (!useToken && packCount == GachaEvent.Event.GachaPullOption3) ? 1 : 0;
        // OnOpenGacha receives the result, so mCurrentButtonSet must not change before it runs.
        Singleton<GachaManager>.Instance.OpenGacha(GachaEvent, useToken, packCount, freePackCount, OnOpenGacha);
        Singleton<WPAnalyticsManager>.Instance.SetBasicInfoForGachaGameTransaction(GachaEvent, packCount);
    }

    private void OnOpenGacha(bool success, Dictionary<string, object> dict)
    {
        var gm = Singleton<GachaManager>.Instance;
        // The success argument is not read; rewards on GachaManager decide whether anything is
        // granted.
        if (gm.HasRewards())
        {
            // update currency
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ConsumeCurrencyFromInventory(mCurrentButtonSet.Currency.ID, mCurrentButtonSet.Cost, false);

            // add inventory item
            var rewardList = gm.RewardEntries;
            // Event, token flag and amount come from GachaManager rather than from this tile, and
            // they are used for tracking and for the sequence.
            var gachaEvent = gm.GachaEvent;
            var useToken = gm.UseToken;
            var count = gm.Amount;
            foreach (var entry in rewardList)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.AddRewardInventoryItem(entry, false, false);
                Singleton<WPAnalyticsManager>.Instance.TrackGacha(gachaEvent, entry, count, useToken);
            }

            // Saves once after all rewards have been added.
            Singleton<PlayerInfoScript>.Instance.SaveWP();

            // show gacha transition and result
            Singleton<GachaSequenceController>.Instance.Show(rewardList, count, gachaEvent);
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(Singleton<GachaMainController>.Instance.ClaimButtonSound);
        }
    }

   void Update()
    {
        // Runs every frame and depends on GachaEvent already having been set by Populate.
        UpdateCountDownTimer();
    }

}
