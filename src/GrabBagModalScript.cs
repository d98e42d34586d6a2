/*
 * Drives a grab-bag screen that shows a bag's contents as tiles, lets the player buy or open the
 * bag, and then plays a step-by-step prize reveal. PushRoutine reads the ScreenInfo to choose a
 * mode (store, info view, mission reward or cash contract bag), fills the labels and builds the
 * tiles, and RefreshDisplay then sets the buttons, cost and counters for that mode. Buy and open
 * clicks either run a local TestReveal or send a request through GrabBagManager, MissionManager or
 * a cash-contract server op. The open-complete handlers that PushRoutine subscribes turn the
 * returned items into RewardEntry values and start DoReveal. DoReveal waits on tween callbacks and
 * on OnClickNextPrize between steps, and flags such as mIsOpening, mQuickReveal, mIsToastLocked
 * and mIsContractRevealed carry state between the reveal, the buttons and PopRoutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class GrabBagModalScript : UIScreen
{
	//for infoView
	[Serializable]
	public class MysteryData
	{
		public Sprite sprite;
		public string title;
		public string description;
	}
	public const string prefabName = "frontEnd_grabBag";

	/// <summary>
	/// Keys looked up in the ScreenInfo given to PushRoutine; the mission reward keys are read only
	/// when the mode key is present and its value is MissionReward.
	/// </summary>
	public const string infoGrabBag = "grabbag";
	public const string infoIsTest = "isTest";
	public const string infoGrabBagMode = "grabbag_mode";
	public const string infoGrabBagAutoClaim = "grabbag_auto_claim";
	public const string infoGrabBagRewardProgressStrings = "grabbag_progress_description";
	public const string infoGrabBagRewardAvailable = "grabbag_reward_available";
	public const string infoGrabBagRewardProgress = "grabbag_progress";
	/// <summary>
	/// Read only when infoGrabBagMode is also present; without the mode key the bottom description
	/// keeps its previous value.
	/// </summary>
	public const string infoCustomDescOnBottom = "custom_desc_bottom";

	public LORNETIAText OfferName;
	public LORNETIAText Tagline;
	public LORNETIAText OfferCost;
	public LORNETIAText NumAvailable;
	public LORNETIAText TimerText;
	public LORNETIAText DescriptionText;

	[Header("LockerRoom")]
	public Image BGImage;
	public Sprite BGSpriteDefault;
	public Sprite BGSpriteCashContracts;
	public GameObject TimerObject;
	public GameObject TileRoot;
	public GameObject TilePrefab;

	public GameObject CurrencyIconHard;
	public GameObject CurrencyIconAlt;
	public Image CurrencyIconAltImage;

	public Transform ScrollArea;
    public ScrollRect Scroller;

	public GameObject BuyButtonRoot;
	public Sprite UIButtonGreenImage;
	public Sprite UIButtonGreyImage;
	public UITweenController OpenButtonUnactiveAnimation;
	public GameObject OpenButtonRoot;

	/// <summary>
	/// PushRoutine resets this to Store on every push before reading the info, so a reused screen
	/// never keeps an earlier mode by default.
	/// </summary>
	private GrabBagMode mMode = GrabBagMode.Store;

	//for reveal
	[Header("Reveal Sequence")]
	public GameObject PrizeItemParent;
	public GameObject DupItemParent;
	public GameObject PosterPrizePrefab;
	public GameObject PosterInventoryPrefab;
	public GameObject CurrencyPrizePrefab;
	public GameObject SkinPrizePrefab;
	public Image BagImage;
	public Image BagImageOpen;
	public Text BagRevealCount;
	public Text BagRevealItemName;
	public UITweenController BagDropTween;
	public UITweenController BagOpenTween;
	public UITweenController ItemRevealTween;
	public UITweenController RemovePrizeTween;
	public UITweenController RemoveDupPrizeTween;
	public UITweenController BagResetTween;
	public UITweenController BagResetAndExitTween;
	public AudioClip BagDropSound;
	public AudioClip BagOpenSound;
	public AudioClip ItemRevealSound;
	public AudioClip DuplicateSound;
	public AudioClip BagResetSound;

	//for quick reveal
	[Header("Quick Reveal")]
	public UITweenController QuickBagDropTween;
	public UITweenController QuickResetTween;
	public UITweenController QuickBackTween;
	public Text OfferCostQuick;
	public GameObject CurrencyIconHardQuick;
	public GameObject CurrencyIconAltQuick;
	public GameObject ButtonBuyQuick;
	public GameObject ButtonOpenQuick;

	//Mission Rewards Mode
	[Header("Mission Reward")]
	[SerializeField]
	private LORNETIAText MissionReward_ProgressDescription;
	[SerializeField]
	private GameObject[] MissionReward_ProgressCheckmarks;
	[SerializeField]
	private GameObject MissionReward_RootNode;
	[SerializeField]
	private GameObject MissionReward_ClaimButtonRoot;

	/// <summary>
	/// Set only when the matching key is present in the info; unlike MissionReward_AutoClaim, this
	/// and MissionReward_Progress are not reset on push.
	/// </summary>
	private bool MissionReward_CanClaim;
	bool MissionReward_AutoClaim;
	private int MissionReward_Progress;

	//Information Purpose (Modal) only
	[Header("Information Only")]
	[SerializeField]
	private LORNETIAText lblCustomDescBottom;
	private string mCustomDescriptionBottom = string.Empty;

	//for debugging/designer convenience
	[Header("Debug")]
	public Boolean revealForceDuplicate = false;

	//general variables
	private GrabBagInfo mGrabBag;
	/// <summary>
	/// Filled by GeneratePool in PushRoutine only when TileRoot, TilePrefab and BagPoolIDs are all
	/// set; TestReveal draws one item from each group.
	/// </summary>
	private List<GrabBagInfo.PoolGroup> mGrabBagPools;

	/// <summary>
	/// Non-null while DoTimerUpdate runs; RefreshDisplay checks it so only one timer coroutine is
	/// started.
	/// </summary>
	private Coroutine mTimerUpdateRout;

	/// <summary>
	/// Set by OnClickNextPrize; DoReveal clears it and then waits for it before each step that
	/// needs a player click.
	/// </summary>
	private Boolean mIsNextPriceClicked;
	/// <summary>
	/// Computed in RefreshDisplay for the store mode; GetAndOpenFunction uses it to choose between
	/// a message and a cash offer when funds are short.
	/// </summary>
	private Boolean mIsAltCurrency;
	private Boolean mIsTest;

	/// <summary>
	/// Reveal tiles created once in Setup and only shown or hidden by DoReveal afterwards.
	/// </summary>
	private PosterTileScript mPosterPrizeInst;
	private CurrencyTileScript mCurrencyPrizeInst;
	private InventoryTileScript mInvTileInst;
	private SkinTileScript mSkinPrizeInst;

	/// <summary>
	/// Inspector value of hideOnFocusLost captured in Setup; OnFocus restores it after OnItemClick
	/// or the cash offer path changed it.
	/// </summary>
	private Boolean mDefaultHideOnFocusLost;

	/// <summary>
	/// True while this screen has set ToastController.block; PopRoutine uses it to release the
	/// block if the screen closes mid-reveal.
	/// </summary>
	private Boolean mIsToastLocked;
	/// <summary>
	/// New training point total of a duplicate poster, stored by DoReveal and shown later by
	/// OnTriggerPosterTPBonus.
	/// </summary>
	private Int32 mRevealNewTPPoints;

	/// <summary>
	/// Set after a reveal ends so the next reveal plays QuickBagDropTween; OnClickQuickBack clears
	/// it.
	/// </summary>
	private Boolean mQuickReveal;
	private Boolean mIsOpening;
	/// <summary>
	/// Set at the end of a cash contract reveal; PopRoutine then queues the contract details screen
	/// and clears it.
	/// </summary>
	private Boolean mIsContractRevealed;

	/// <summary>
	/// Set to true only by OnClickBuy; OnRequestBagOpenComplete sends analytics for the first item
	/// only when it is set, then clears it.
	/// </summary>
	private bool fire_analytics = false;


	/// <summary>
	/// Creates each reveal tile at most once, hidden, and only when its prefab is assigned; the
	/// skin tile goes under PrizeItemParent like the poster and currency tiles.
	/// </summary>
	public override void Setup()
	{
		if (PrizeItemParent)
		{
			if (PosterPrizePrefab)
			{
				GameObject go = PrizeItemParent.InstantiateAsChild(PosterPrizePrefab);
				mPosterPrizeInst = go.GetComponent<PosterTileScript>();
				go.SetActive(false);
			}

			if (CurrencyPrizePrefab)
			{
				GameObject go = PrizeItemParent.InstantiateAsChild(CurrencyPrizePrefab);
				mCurrencyPrizeInst = go.GetComponent<CurrencyTileScript>();
				go.SetActive(false);
			}
		}

		if (DupItemParent)
		{
			if (PosterInventoryPrefab)
			{
				GameObject go = DupItemParent.InstantiateAsChild(PosterInventoryPrefab);
				mInvTileInst = go.GetComponent<InventoryTileScript>();
				go.transform.localPosition = Vector3.zero;
				go.SetActive(false);
			}
		}

		if (SkinPrizePrefab)
        {
			GameObject go = PrizeItemParent.InstantiateAsChild(SkinPrizePrefab);
			mSkinPrizeInst = go.GetComponent<SkinTileScript>();
			go.SetActive(false);
		}

		revealForceDuplicate = false;
		// Captured here, before any click can change hideOnFocusLost, so OnFocus has the original
		// value to restore.
		mDefaultHideOnFocusLost = hideOnFocusLost;
	}

	/// <summary>
	/// Order matters: handlers are subscribed, info is read, labels and tiles are filled and the
	/// display refreshed before the base push, and an auto-claim runs only after the base push
	/// finishes.
	/// </summary>
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		// Added on every push and removed in PopRoutine and OnDestroy, so each push adds exactly
		// one handler.
		Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen += OnRequestBagOpenComplete;
		mMode = GrabBagMode.Store;
		MissionReward_AutoClaim = false;

		if (info != null)
		{
			mGrabBag = info.TryGet<GrabBagInfo>(infoGrabBag);
			mIsTest = info.TryGet<Boolean>(infoIsTest);
			// Without the mode key the screen stays in Store mode and ignores the custom
			// description and mission reward keys.
			if (info.KeyExists(infoGrabBagMode))
			{
				mCustomDescriptionBottom = info.TryGet<string>(infoCustomDescOnBottom);
				mMode = info.TryGet<GrabBagMode>(infoGrabBagMode);
				if (mMode == GrabBagMode.MissionReward)
				{
					if (info.KeyExists(infoGrabBagRewardProgressStrings))
					{
						MissionReward_ProgressDescription.text = info.TryGet<string>(infoGrabBagRewardProgressStrings);
					}
					if (info.KeyExists(infoGrabBagRewardAvailable))
					{
						MissionReward_CanClaim = info.TryGet<Boolean>(infoGrabBagRewardAvailable);
					}
					if (info.KeyExists(infoGrabBagRewardProgress))
					{
						MissionReward_Progress = info.TryGet<Int32>(infoGrabBagRewardProgress);
					}
					if (info.KeyExists(infoGrabBagAutoClaim))
					{
						MissionReward_AutoClaim = info.TryGet<Boolean>(infoGrabBagAutoClaim);
					}
				}
			}
		}

		if (lblCustomDescBottom != null && !String.IsNullOrEmpty(mCustomDescriptionBottom))
		{
			lblCustomDescBottom.gameObject.SetActive(true);
			lblCustomDescBottom.text = mCustomDescriptionBottom;
		}

		if (mMode == GrabBagMode.MissionReward)
		{
			// Unsubscribed in PopRoutine and OnDestroy under the same mode test, so mMode must not
			// change between push and pop or the handler stays attached.
			Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen += OnRequestMissionRewardBagOpenComplete;
		}

		if (mGrabBag != null && mGrabBag.data != null)
		{
            // The bag with ID "FreeBagR21" uses the daily token flow, so its open button and count
            // come from UpdateDailyFreeBagUI.
            if (mGrabBag.data.ID == "FreeBagR21")
            {
                UpdateDailyFreeBagUI();
            }

            // Bag textures are loaded on demand straight into the images, closed and open state
            // separately, each only when a path is set.
            if (BagImage && !String.IsNullOrEmpty(mGrabBag.data.BagTexture))
			{
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(mGrabBag.data.BagTexture, BagImage, null);
			}

			if (BagImageOpen && !String.IsNullOrEmpty(mGrabBag.data.BagTextureOpen))
			{
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(mGrabBag.data.BagTextureOpen, BagImageOpen, null);
			}

			if (OfferName && !String.IsNullOrEmpty(mGrabBag.data.DisplayName))
			{
				OfferName.text = LORNETIALocalization.Get(mGrabBag.data.DisplayName);
			}

			// Only null is excluded here, so an empty Description is still passed to localization.
			if (DescriptionText && mGrabBag.data.Description != null)
			{
				DescriptionText.text = LORNETIALocalization.Get(mGrabBag.data.Description);
			}

			if (Tagline)
			{
				// The empty catch leaves Tagline unchanged when formatting fails, such as when the
				// localized text refers to a placeholder beyond the two counts.
				try
				{
					Tagline.text = string.Format(LORNETIALocalization.Get("!!GRAB_BAG_TAG_LINE"), mGrabBag.data.PullCountMin, mGrabBag.data.PullCountMax);
					// With equal counts, e.g. min 3 and max 3, the text "3 - 3" is replaced by
					// "3"; this only matches when the localized text places the two counts with "
					// - " between them.
					if (mGrabBag.data.PullCountMin == mGrabBag.data.PullCountMax)
					{
						var test = mGrabBag.data.PullCountMin.ToString() + " - " + mGrabBag.data.PullCountMax.ToString();
						Tagline.text = Tagline.text.Replace(test, mGrabBag.data.PullCountMax.ToString());
					}
				}
				catch
				{
				}
			}

			// In cash contract mode the tagline is replaced by the bag number out of the schedule
			// size, e.g. 2 bags claimed and 5 scheduled gives "3" and "5".
			if (UIManager.Instance.HCContracts_Active && mMode == GrabBagMode.CashContractBag)
			{
				var cashContract = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;

				Tagline.text = string.Format(LORNETIALocalization.Get("!!CASHCONTRACT_BAG_OPEN_COUNT"), (cashContract.BagCountAlreadyClaimed + 1).ToString(), cashContract.data.RewardsSchedule.Count.ToString());
			}

			if (TileRoot && TilePrefab && mGrabBag.data.BagPoolIDs != null)
			{
				mGrabBagPools = mGrabBag.GeneratePool(-1);

				// Each group makes one tile, except PosterTP and Token groups, which are split
				// into one tile per colour.
				for (int i = 0; i < mGrabBagPools.Count; i++)
				{
					GrabBagInfo.PoolGroup tempData = mGrabBagPools[i];
					if (tempData != null)
					{
						switch (tempData.type)
						{
								//individual wrestler series
							case GrabBagInfo.PoolItemType.PosterWrestler:
							// Wrestler series groups get one tile using the first item's poster
							// texture, so they need at least one item.
							case GrabBagInfo.PoolItemType.PosterWrestlerAcrobat:
							case GrabBagInfo.PoolItemType.PosterWrestlerPowerhouse:
							case GrabBagInfo.PoolItemType.PosterWrestlerShowboat:
							case GrabBagInfo.PoolItemType.PosterWrestlerStriker:
							case GrabBagInfo.PoolItemType.PosterWrestlerTechnician:
							case GrabBagInfo.PoolItemType.PosterWrestlerTrickster:
							{
								//load immediately, wrestler icon
								GenerateTileODL(tempData, null, null, false, tempData.items[0].inventory.Poster.PosterTexture);
							}
							break;
								//TP series posters
								
							case GrabBagInfo.PoolItemType.PosterTP:
							{
								// Groups the TP posters by ability colour, skipping Loot; e.g.
								// Red, Red, Blue and Loot items give two tiles, Red with two items
								// and Blue with one.
								Dictionary<GemType, List<GrabBagInfo.PoolItemData>> uniqueList = new Dictionary<GemType, List<GrabBagInfo.PoolItemData>>();
								List<GrabBagInfo.PoolItemData> dataList;
								for (int j = 0; j < tempData.items.Count; j++)
								{
									if (tempData.items[j].inventory.Poster.AbilityColor == GemType.Loot) continue;
									if (!uniqueList.TryGetValue(tempData.items[j].inventory.Poster.AbilityColor, out dataList))
									{
										uniqueList.Add(tempData.items[j].inventory.Poster.AbilityColor, dataList = new List<GrabBagInfo.PoolItemData>());
									}
									dataList.Add(tempData.items[j]);
								}

								foreach (var uL in uniqueList)
								{

									// The new group holds only the items; its type is left at the
									// default rather than copied from tempData.
									GrabBagInfo.PoolGroup groupHolder = new GrabBagInfo.PoolGroup();

									groupHolder.items = uL.Value;

									//load immediately, gem icon
									GenerateTileODL(groupHolder, null, null, false, groupHolder.items[0].inventory.Poster.PosterTexture);
								}
							}
							break;

							case GrabBagInfo.PoolItemType.Token:
							{
								// Tokens are grouped by TokenColor the same way, and each tile
								// gets the first item's localized name and description, with
								// useSmallImage set.
								Dictionary<string, List<GrabBagInfo.PoolItemData>> uniqueList = new Dictionary<string, List<GrabBagInfo.PoolItemData>>();
								List<GrabBagInfo.PoolItemData> dataList;
								for (int j = 0; j < tempData.items.Count; j++)
								{
										if (!uniqueList.TryGetValue(tempData.items[j].inventory.Token.TokenColor, out dataList))
									{
											uniqueList.Add(tempData.items[j].inventory.Token.TokenColor, dataList = new List<GrabBagInfo.PoolItemData>());
									}
									dataList.Add(tempData.items[j]);
								}

								foreach (var uL in uniqueList)
								{

									GrabBagInfo.PoolGroup groupHolder = new GrabBagInfo.PoolGroup();

									groupHolder.items = uL.Value;

									Sprite sprite = null;
									String tTex = groupHolder.items[0].inventory.Token.TokenTexture;
									String tName = LORNETIALocalization.Get(groupHolder.items[0].inventory.Token.Name);
									String tDesc = LORNETIALocalization.Get(groupHolder.items[0].inventory.Token.Desc);
									GenerateTileODL(groupHolder, sprite, tDesc, true, tTex, tName);

								}
							}
							break;
							case GrabBagInfo.PoolItemType.Skin:
							{
								//load immediately, gem icon
								GenerateTileODL(tempData, null, null, false, tempData.items[0].inventory.Skin.SkinVisual.SkinIcon, tempData.items[0].inventory.Skin.SkinVisual.SkinName);
							}
							break;

							default:
								{
									//load immediately, gem icon
									GenerateTileODL(tempData, null, null, false, null);
								}
								break;
						}

					}
				}
			}
		}

		// Started before the base push; the coroutine itself waits frames before measuring.
		StartCoroutine(DisableScrollIfFits());

		RefreshDisplay();
		SetLockerRoomBG();
		yield return base.PushRoutine(info);

		if (mMode == GrabBagMode.MissionReward)
		{
			if (MissionReward_AutoClaim)
			{
				// Auto-claim runs after the screen has finished pushing, so the claim and reveal
				// start with the screen in place.
				OnClickClaimMissionReward();
			}
		}
	}

    /// <summary>
    /// Shows tokens on hand plus one when the timer reads 0, since a token can then be claimed;
    /// e.g. 0 tokens and time 0 shows 1 with a green Claim button, 0 tokens and a positive time
    /// shows a grey button with the wait text. The label is the first child of OpenButtonRoot.
    /// </summary>
    void UpdateDailyFreeBagUI()                                                                     
    {
        LORNETIAText TitleText = OpenButtonRoot.transform.GetChild(0).GetComponent<LORNETIAText>();
        int currentToken = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("FreeBagR21Token");
        int nextTime = PlayerInfoScript.Instance.SaveData.PlayerData.GetDailyBagTokenAvailableTime();
        int HaveNumber = currentToken;

        if (nextTime == 0)
        {
            HaveNumber = currentToken + 1;
        }

        NumAvailable.text = string.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), HaveNumber);

        if (currentToken > 0 || nextTime <= 0)
        {
            TitleText.text = LORNETIALocalization.Get("!!BUTTON_CLAIM");
            OpenButtonRoot.GetComponent<Image>().sprite = UIButtonGreenImage;
        }
        else
        {
            int left = PlayerInfoScript.Instance.SaveData.PlayerData.GetDailyBagTokenAvailableTime();
            if (left == 0)
            {
                TitleText.text = LORNETIALocalization.Get("!!BUTTON_CLAIM");
                OpenButtonRoot.GetComponent<Image>().sprite = UIButtonGreenImage;
            }
            else
            {
                TitleText.text = LORNETIALocalization.Get("!!FREE_BAG_WAITPOPUP") + ": " + PlayerInfoScript.BuildSeasonDaysString(left);
                OpenButtonRoot.GetComponent<Image>().sprite = UIButtonGreyImage;
            }
        }
    }

    /// <summary>
    /// BGImage must be assigned; only CashContractBag uses the cash contract sprite, every other
    /// mode uses the default.
    /// </summary>
    void SetLockerRoomBG()
	{
		switch(mMode)
        {
			case GrabBagMode.CashContractBag:
				BGImage.sprite = BGSpriteCashContracts;
				break;
			default:
				BGImage.sprite = BGSpriteDefault;
				break;
        }

	}

	/// <summary>
	/// Overrides apply only when non-null or non-empty; min and max amounts are shown only for a
	/// Currency group whose first item has currency inventory. Each tile's click goes to
	/// OnItemClick.
	/// </summary>
	void GenerateTileODL(GrabBagInfo.PoolGroup data, Sprite overrideSprite = null, String overrideDescription = null, Boolean useSmallImage = false, String onDemandLoosePath = null, String overrideTitle = null)
	{
		GameObject go = TileRoot.InstantiateAsChild(TilePrefab);
		if (go)
		{
			GrabBagModalTileScript script = go.GetComponent<GrabBagModalTileScript>();
			if (script)
			{
				Sprite sprite = null;
				String text = String.Empty;
				String title = String.Empty;
				Boolean showMinMax = false;
				if (data.type == GrabBagInfo.PoolItemType.Currency && data.items != null && data.items.Count > 0 && data.items[0] != null && data.items[0].inventory.Currency != null)
				{
					showMinMax = true;
				}

				if (overrideSprite)
				{
					sprite = overrideSprite;
				}

				if (!String.IsNullOrEmpty(overrideTitle))
				{
					title = overrideTitle;
				}

				if (!String.IsNullOrEmpty(overrideDescription))
				{
					text = overrideDescription;
				}

				script.PopulateODL(data, sprite, title, text, useSmallImage, showMinMax, onDemandLoosePath);
				script.SetClickable(data.IsItemClickable());
				script.onClick = OnItemClick;
			}
		}
	}

	/// <summary>
	/// Waits two frames so UI layout has updated sizes, then turns off scrolling when the scroller
	/// is shorter than the ScrollArea mask.
	/// </summary>
	IEnumerator DisableScrollIfFits()
    {
		yield return null;
		yield return null;
		var maskTransform = ScrollArea.transform as RectTransform;
		var scrollerTransform = Scroller.transform as RectTransform;
		if(scrollerTransform.GetHeight() < maskTransform.GetHeight())
        {
			//prevent scrolling, but keep mask active to disable yo-yo scrolling
			Scroller.enabled = false;
		}
	}



	/// <summary>
	/// Removes the handlers added in PushRoutine, releases a toast block this screen still holds,
	/// and after a cash contract reveal queues the contract details screen with UIManager instead
	/// of pushing it directly.
	/// </summary>
	public override IEnumerator PopRoutine()
	{
		Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen -= OnRequestBagOpenComplete;

		if (mMode == GrabBagMode.MissionReward)
		{
			Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen -= OnRequestMissionRewardBagOpenComplete;
		}

		if (mIsToastLocked)
		{
			Singleton<ToastController>.Instance.block = false;
		}

		if (mIsContractRevealed)
		{
			if (mMode == GrabBagMode.CashContractBag)
			{
				var savedCash = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;

				if (savedCash != null)
				{
					ScreenInfo info = new ScreenInfo();
					info.Add("panel_mode", ContractDetailPanelMode.ShowActiveContract);
                    info.Add("fromGBModal", true);
					Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cash_contract_details"), info);
				}
			}

			mIsContractRevealed = false;
		}

        yield return base.PopRoutine();
	}

	/// <summary>
	/// Re-enables input on this screen and restores hideOnFocusLost, which OnItemClick and the cash
	/// offer path may have changed.
	/// </summary>
	public override void OnFocus()
	{
		base.OnFocus();

		if (hideOnFocusLost && hideFocusRoot)
		{
			hideFocusRoot.SetActive(true);
		}

		GraphicRaycaster ray = GetComponent<GraphicRaycaster>();
		if (ray != null)
		{
			ray.enabled = true;;
		}

		hideOnFocusLost = mDefaultHideOnFocusLost;
	}

	/// <summary>
	/// Turning off the raycaster stops this screen from taking clicks while another screen has
	/// focus.
	/// </summary>
	public override void OnLostFocus()
	{
		base.OnLostFocus();

		GraphicRaycaster ray = GetComponent<GraphicRaycaster>();
		if (ray != null)
		{
			ray.enabled = false;
		}
	}

	/// <summary>
	/// Only touches ICMultiplayer when an instance exists, removing the same handlers as PopRoutine
	/// in case the screen is destroyed without being popped.
	/// </summary>
	void OnDestroy()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen -= OnRequestBagOpenComplete;
			if (mMode == GrabBagMode.MissionReward)
			{
				Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen -= OnRequestMissionRewardBagOpenComplete;
			}
		}
	}


	/// <summary>
	/// Ignored during a reveal; marks this open as a purchase for analytics.
	/// </summary>
	public void OnClickBuy()
	{
		if (mIsOpening) return;

		fire_analytics = true;
		GetAndOpenFunction(true);
	}

	/// <summary>
	/// In test mode runs a local reveal; otherwise acts only while the offer timer runs or the bag
	/// uses tokens, and checks funds first. Token bags cost 1, other bags cost data.Cost; e.g. cost
	/// 50 with 30 on hand offers a cash pack for the missing 20 and retries this method with the
	/// same isBuy once the offer's callback runs.
	/// </summary>
	public void GetAndOpenFunction(Boolean isBuy)
	{

		if (mIsTest)
		{
			TestReveal();
		}
		else
		{
			if (mGrabBag.timeLeft > 0 || mGrabBag.useToken)
			{
				Int32 currencyOnHand = 0;

				currencyOnHand = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID);

				Int32 checkCost = mGrabBag.useToken ? 1 : mGrabBag.data.Cost;
				// not enough currency
				if (currencyOnHand < checkCost)
				{
                    // The daily free bag returns silently here, without a message or error sound.
                    if (mGrabBag.data.ID == "FreeBagR21")
                        {
                            return;
                        }

				    if (mIsAltCurrency || mGrabBag.useToken)
					{
						String descKey = LORNETIALocalization.Get("!!GACHA_NOT_ENOUGH_CURRENCY");
						// Replaces the literal "<currency>" in the localized text with the bag
						// currency's name.
						descKey = descKey.Replace("<currency>", mGrabBag.data.Curency.CurrencyName);

						Singleton<SimplePopupController>.Instance.ShowMessage(descKey, String.Empty);
					}
					else
					{
						// Lets the screen hide while the cash offer is shown; OnFocus restores the
						// default.
						hideOnFocusLost = true;
						StorePackOfferPopup.ShowCashPackOffer(checkCost - currencyOnHand, LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_LOOT"),
							delegate() { this.GetAndOpenFunction(isBuy); },
							new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store"), null);
					}
					Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
					return;
				}

				//do grabbag purchase now
				Singleton<ToastController>.Instance.block = true;
				mIsToastLocked = true;
				// Requests one bag; the last argument is true only in cash contract mode.
				Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen(mGrabBag.data.ID, 1, isBuy, null, (mMode == GrabBagMode.CashContractBag));
			}
		}
	}

	/// <summary>
	/// Three paths: the daily free bag, a cash contract bag, or a normal open through
	/// GetAndOpenFunction without purchase analytics.
	/// </summary>
	public void OnClickOpen()
    {
        if (mGrabBag.data.ID == "FreeBagR21")
        {
            int currentToken = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("FreeBagR21Token");
            int nextTime = PlayerInfoScript.Instance.SaveData.PlayerData.GetDailyBagTokenAvailableTime();

            // With no token and the timer still running, only the inactive button animation plays.
            if (currentToken <= 0 && nextTime > 0)
            {
                OpenButtonUnactiveAnimation.Play();
            }
            else
            {
                HandleOpenGrabFreeDailyBag();
            }

            return;
        }

		if (UIManager.Instance.HCContracts_Active && mMode == GrabBagMode.CashContractBag)
		{
			// The test flag reveals locally and opens the bag on the saved contract without a
			// server call.
			if (MainMenuController.Instance.TestRevealContract)
			{
				TestReveal();
				var dude = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;
				dude.OpenBag();
			}
			else
			{
				var cashContract = PlayerInfoScript.Instance.SaveData.PlayerData.CashContract;
				// The block is set up before the op executes; CashContractBagOpenCallback only
				// locks toasts on success and does not start a reveal itself.
				TFServerOp serverOp = Multiplayer.Multiplayer.ClaimCashContractRewards(Singleton<SessionManager>.Instance.theSession, cashContract.CashContractID, CashContractBagOpenCallback);

				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.CLAIM_CASH_CONTRACT_REWARDS, null, serverOp);
				serverOp.Execute();
			}
	
		}
		else
		{
			fire_analytics = false;
			GetAndOpenFunction(false);
		}
	}

    /// <summary>
    /// With tokens it refreshes the purchasable bag list and then opens; with no token it first
    /// claims one when the timer reads 0; otherwise nothing happens.
    /// </summary>
    void HandleOpenGrabFreeDailyBag()
    {
        int currentToken = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount("FreeBagR21Token");

        if (currentToken > 0)
        {
            Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Token, OnPurchasableBagsDataReady);
        }
        else
        {
            int left = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetDailyBagTokenAvailableTime();
            if(left == 0)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ClaimDailyBagToken(OnClaimedFreeGrabBag);
            }
        }
    }

    /// <summary>
    /// The success flag and data are not checked; the bag list is refreshed either way.
    /// </summary>
    void OnClaimedFreeGrabBag(Boolean success, Dictionary<string, object> dict)
    {
        Singleton<GrabBagManager>.Instance.RequestPurchasableBags(GrabBagManager.RequestBagsFilter.Token, OnPurchasableBagsDataReady);
    }

    /// <summary>
    /// Continues to open whether or not the request succeeded, without purchase analytics.
    /// </summary>
    void OnPurchasableBagsDataReady(Boolean isSuccess)
    {
        fire_analytics = false;
        GetAndOpenFunction(false);
    }

    /// <summary>
    /// Releases the current wait in DoReveal.
    /// </summary>
    public void OnClickNextPrize()
	{
		mIsNextPriceClicked = true;
	}

	public void CashContractBagOpenCallback(Boolean success, Dictionary<string, object> dict)
	{
		if (success)
		{
			Singleton<ToastController>.Instance.block = true;
			mIsToastLocked = true;
		}
	}

	/// <summary>
	/// Locks toasts before claiming; OnRequestMissionRewardBagOpenComplete is the handler
	/// subscribed for mission bag results.
	/// </summary>
	public void OnClickClaimMissionReward()
	{
		Singleton<ToastController>.Instance.block = true;
		mIsToastLocked = true;
		Singleton<MissionManager>.Instance.ClaimMissionGrabBag(null);
	}

	/// <summary>
	/// In Store mode the screen hides when the tile opens something over it; InfoView and
	/// MissionReward stay visible, and CashContractBag leaves the current setting. OnFocus restores
	/// the default.
	/// </summary>
	void OnItemClick()
	{
		switch (mMode)
		{
			case GrabBagMode.Store:
				{
					hideOnFocusLost = true;
				}
				break;
			case GrabBagMode.InfoView:
			case GrabBagMode.MissionReward:
				{
					hideOnFocusLost = false;
				}
				break;
		}
	}



	/// <summary>
	/// Skips when there is no data or both unclaimed and available counts are 0; otherwise draws
	/// one random item per pool group, starts the reveal, records a local purchase with one fewer
	/// available and refreshes the display.
	/// </summary>
	void TestReveal()
	{
		if (mGrabBag.data == null || (mGrabBag.unclaimedCount == 0 && mGrabBag.availableCount == 0))
		{
			return;
		}

		List<RewardEntry> rewards = new List<RewardEntry>();
		Int32 pCount = mGrabBagPools.Count;
		for (int p = 0; p < pCount; p++)
		{
			//grab a random item from each pool
			GrabBagInfo.PoolItemData item = mGrabBagPools[p].items[UnityEngine.Random.Range(0, mGrabBagPools[p].items.Count)];
			InventoryItem itemDone = item.inventory;
			rewards.Add(new RewardEntry(itemDone, item.val));
		}

		StartCoroutine(DoReveal(rewards));
		Singleton<GrabBagManager>.Instance.PurchaseGrabBagLocal(mGrabBag.data.ID, (mGrabBag.availableCount - 1));

		mGrabBag.Refresh();
		RefreshDisplay();
	}

	/// <summary>
	/// Sets buttons, counters and timer for the current mode; InfoView and CashContractBag assume
	/// the mission, timer and count objects are assigned.
	/// </summary>
	void RefreshDisplay()
	{
		if (mMode == GrabBagMode.Store)
		{
			if (TimerObject && TimerText)
			{
				// Token bags show the open button and the token count instead of the timer and buy
				// button.
				if (mGrabBag.useToken)
				{
					TimerObject.SetActive(false);
					if(BuyButtonRoot)
                    {
						BuyButtonRoot.SetActive(false);
					}
					if (OpenButtonRoot)
					{
						OpenButtonRoot.SetActive(true);
					}
					if (NumAvailable)
                    {
						NumAvailable.gameObject.SetActive(true);
						try
						{
							var numTokenOnHand = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID);
							NumAvailable.text = String.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), numTokenOnHand);
						}
						catch
						{
							// no errors for you!
						}
					}
				}
				else
				{
					// Timed bags show the timer, started only once, and the buy button.
					TimerObject.SetActive(true);
					if (mTimerUpdateRout == null)
					{
						mTimerUpdateRout = StartCoroutine(DoTimerUpdate());
					}

					if (BuyButtonRoot)
					{
						BuyButtonRoot.SetActive(true);
					}
					if (OpenButtonRoot)
					{
						OpenButtonRoot.SetActive(false);
					}

					if (NumAvailable)
					{
						try
						{
							if (mGrabBag.data != null)
							{
								// Shows available out of stock, e.g. 2 left of 5 gives "2/5".
								NumAvailable.text = String.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), (mGrabBag.availableCount.ToString() + "/" + mGrabBag.data.Stock));
							}
							else
							{
								NumAvailable.text = String.Format(LORNETIALocalization.Get("!!NUM_AVAILABLE"), 0);
							}
						}
						catch
						{
							// no errors for you!
						}
					}

					if (mGrabBag.data != null)
					{
						mIsAltCurrency = false;
						// Any currency other than "HardCurrency" uses the alt icon, loaded from
						// the currency; "SoftCurrency" keeps scale 1, other alt currencies are
						// scaled to 1.3.
						if (mGrabBag.data.Curency != null && mGrabBag.data.Curency.ID != "HardCurrency")
						{
							mIsAltCurrency = true;
						}

						if (mIsAltCurrency)
						{
							if (CurrencyIconHard)
							{
								CurrencyIconHard.SetActive(false);
							}
							if (CurrencyIconAlt)
							{
								CurrencyIconAlt.SetActive(true);
							}

							mGrabBag.data.Curency.LoadTextureToImage(CurrencyIconAltImage);

							if (mGrabBag.data.Curency.ID == "SoftCurrency")
							{
								CurrencyIconAlt.transform.localScale = Vector3.one;
							}
							else
							{
								CurrencyIconAlt.transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);
							}
						}
						else
						{
							if (CurrencyIconHard)
							{
								CurrencyIconHard.SetActive(true);
							}
							if (CurrencyIconAlt)
							{
								CurrencyIconAlt.SetActive(false);
							}
						}

						if (OfferCost)
						{
							OfferCost.text = mGrabBag.data.Cost.ToString();
						}

						if (OfferCostQuick)
						{
							OfferCostQuick.text = mGrabBag.data.Cost.ToString();
						}
					}
				}
			}
		}
		else if (mMode == GrabBagMode.MissionReward)
		{
			if (BuyButtonRoot)
			{
				BuyButtonRoot.SetActive(false);
			}
			if (OpenButtonRoot)
			{
				OpenButtonRoot.SetActive(false);
			}

			// Progress is shown until the reward can be claimed, then only the claim button.
			MissionReward_RootNode.SetActive(!MissionReward_CanClaim);
			MissionReward_ClaimButtonRoot.SetActive(MissionReward_CanClaim);

			// show the checkmarks.
			if (!MissionReward_CanClaim)
			{
				// Turns on the first MissionReward_Progress checkmarks, e.g. progress 2 shows
				// entries 0 and 1; progress must not exceed the array length, and earlier
				// checkmarks are never turned off here.
				for (int i = 0; i < MissionReward_Progress; ++i)
				{
					if (MissionReward_ProgressCheckmarks[i] != null)
					{
						MissionReward_ProgressCheckmarks[i].SetActive(true);
					}
				}
			}

			if (NumAvailable)
			{
				NumAvailable.gameObject.SetActive(false);
			}

			if (TimerObject)
			{
				TimerObject.SetActive(false);
			}
		}
		else if (mMode == GrabBagMode.InfoView)
		{
			if (BuyButtonRoot)
			{
				BuyButtonRoot.SetActive(false);
			}
			if (OpenButtonRoot)
			{
				OpenButtonRoot.SetActive(false);
			}
			MissionReward_RootNode.SetActive(false);
			MissionReward_ClaimButtonRoot.SetActive(false);
			TimerObject.SetActive(false);
			NumAvailable.gameObject.SetActive(false);
		}
		else if(mMode == GrabBagMode.CashContractBag)
        {
			if (BuyButtonRoot)
			{
				BuyButtonRoot.SetActive(false);
			}
			if (OpenButtonRoot)
			{
				OpenButtonRoot.SetActive(true);
			}
			MissionReward_RootNode.SetActive(false);
			MissionReward_ClaimButtonRoot.SetActive(false);
			TimerObject.SetActive(false);
			NumAvailable.gameObject.SetActive(false);
		}

        // The daily free bag also gets a per-second refresh of its button and count.
        if (mGrabBag.data != null && mGrabBag.data.ID == "FreeBagR21")
        {
            StartCoroutine(IE_UpdateDailyFreeBagUI());
        }
    }

	/// <summary>
	/// Updates the countdown once a second while time remains, then shows the ended text and clears
	/// the handle so RefreshDisplay can start it again.
	/// </summary>
	IEnumerator DoTimerUpdate()
	{
		WaitForSeconds wait = new WaitForSeconds(1.0f);

		while (mGrabBag.timeLeft > 0)
		{
			TimerText.text = PlayerInfoScript.BuildSeasonDaysString(mGrabBag.timeLeft);
			yield return wait;
		}

		TimerText.text = LORNETIALocalization.Get("!!ENDED");
		mTimerUpdateRout = null;
	}

    /// <summary>
    /// Reads the remaining time once and counts it down locally, refreshing the daily bag UI each
    /// second; e.g. 3 gives refreshes at 3, 2 and 1. With 0 it refreshes once.
    /// </summary>
    IEnumerator IE_UpdateDailyFreeBagUI() //update only second time until time out
    {
        int time = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetDailyBagTokenAvailableTime();
        if (time == 0)
        {
            UpdateDailyFreeBagUI();
            yield return null;
        }

        while (time > 0)
        {
            UpdateDailyFreeBagUI();
            --time;
            yield return new WaitForSeconds(1.0f);
        }
    }

	/// <summary>
	/// Runs the reveal: bag drop, wait for a click, bag open, then for each reward show its tile,
	/// play the reveal, wait for a click and remove it. It ends by releasing toasts and either
	/// closing the screen or playing the quick reset. mIsOpening blocks new buys and quick back
	/// until it ends.
	/// </summary>
	IEnumerator DoReveal(List<RewardEntry> rewards)
	{
		mIsOpening = true;

		if (BagRevealCount)
		{
			BagRevealCount.text = rewards.Count.ToString();
		}

		// The drop step runs only when both drop tweens are assigned, using the quick one after
		// the first reveal.
		if (BagDropTween != null && QuickBagDropTween != null)
		{
			// The local flag is captured by the tween callback, and the loop waits one frame at a
			// time until the tween reports it has finished.
			Boolean isPlaying = true;
			if (mQuickReveal)
			{
				QuickBagDropTween.PlayWithCallback(() => { isPlaying = false; });
			}
			else
			{
				BagDropTween.PlayWithCallback(() => { isPlaying = false; });
			}
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(BagDropSound);

			while (isPlaying) yield return null;
		}

		// Cleared first so a click made before this point does not skip the wait.
		mIsNextPriceClicked = false;
		while (mIsNextPriceClicked == false) yield return null;

		if (BagOpenTween != null)
		{
			Boolean isPlaying = true;
			BagOpenTween.PlayWithCallback(() => { isPlaying = false; });
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(BagOpenSound);
			while (isPlaying) yield return null;
		}

		for (int i = 0; i < rewards.Count; i++)
		{
			RewardEntry rew = rewards[i];
			Boolean isDup = false;

			if (BagRevealItemName)
			{
				BagRevealItemName.text = LORNETIALocalization.Get(rew.GetItemName());
			}

			switch (rew.ItemRewarded.ItemType)
			{
				case InventoryItemType.Poster:
					{
						mPosterPrizeInst.gameObject.SetActive(true);
						mPosterPrizeInst.Populate(rew);

						//duplicate case
						if (revealForceDuplicate || (rew.ItemRewarded.PosterUsage == PosterUsageType.TP && !String.IsNullOrEmpty(rew.ItemRewarded.Poster.WrestlerID)))
						{
							//set TP
							mRevealNewTPPoints = rew.ItemRewarded.Balance;

							//original TP
							Int32 originalTP = rew.ItemRewarded.Poster.TrainingPoint;

							//TP bonus
							Int32 tpBonus = mRevealNewTPPoints - originalTP;

							//set base tp in tile
							mPosterPrizeInst.SetTechPoint(originalTP);

							//set inventory value
							if (mInvTileInst)
							{
								WrestlerItem wrestlerData = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestler(rew.ItemRewarded.Poster.WrestlerID);

								InventoryPosterData data = new InventoryPosterData();
								data.poster = rew.ItemRewarded.Poster;
								data.tp = tpBonus;
								data.wrestler = wrestlerData;

								mInvTileInst.Populate(data);
								mInvTileInst.gameObject.SetActive(true);
							}

							isDup = true;
						}
					}
					break;
				case InventoryItemType.Token:
				case InventoryItemType.Currency:
					{
						mCurrencyPrizeInst.gameObject.SetActive(true);
						mCurrencyPrizeInst.Populate(rew, true);
						mCurrencyPrizeInst.ResetAltCountTween.Play();
					}
					break;
                case InventoryItemType.Skin:
                    {
						mSkinPrizeInst.gameObject.SetActive(true);
						mSkinPrizeInst.Populate(rew);
						if(rew.ConvertedToItem != null)
                        {
							mSkinPrizeInst.ShowCurrencyBanner();
						}
					}
					break;
				default:
					// Item types other than poster, token, currency and skin skip the count
					// update, the tween and the click wait.
					continue;
			}

			if (BagRevealCount)
			{
				// Counts the rewards still to show, e.g. 3 rewards show 2 after the first.
				BagRevealCount.text = (rewards.Count - i - 1).ToString();
			}

			if (ItemRevealTween != null)
			{
				Boolean isPlaying = true;
				ItemRevealTween.PlayWithCallback(() => { isPlaying = false; });
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(ItemRevealSound);
				while (isPlaying) yield return null;
			}

			mIsNextPriceClicked = false;
			while (mIsNextPriceClicked == false) yield return null;

			UITweenController removeTween = null;
			if (isDup)
			{
				removeTween = RemoveDupPrizeTween;
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(DuplicateSound);
				// After the click, a duplicate's label switches to the duplicate text while its
				// removal tween plays.
				BagRevealItemName.text = LORNETIALocalization.Get("!!GRAB_BAG_DUPLICATE");
			}
			else
			{
				removeTween = RemovePrizeTween;
			}

			if (removeTween)
			{
				Boolean isPlaying = true;
				removeTween.PlayWithCallback(() => { isPlaying = false; });

				while (isPlaying) yield return null;
			}

			// Hides the tiles used for this reward so the next reward starts from a clean state.
			switch (rew.ItemRewarded.ItemType)
			{
				case InventoryItemType.Poster:
					{
						if (mPosterPrizeInst)
						{
							mPosterPrizeInst.gameObject.SetActive(false);
						}
						if (isDup && mInvTileInst)
						{
							mInvTileInst.gameObject.SetActive(false);
						}
					}
					break;
				case InventoryItemType.Token:
				case InventoryItemType.Currency:
					mCurrencyPrizeInst.gameObject.SetActive(false);
					break;
				case InventoryItemType.Skin:
					mSkinPrizeInst.gameObject.SetActive(false);
					break;
			}
		}

		Singleton<ToastController>.Instance.block = false;
		mIsToastLocked = false;

		// Every later reveal uses the quick drop tween until OnClickQuickBack clears this.
		mQuickReveal = true;

		Boolean playReset = true;
		// Mission reward and cash contract reveals always close the screen, with the
		// reset-and-exit tween as outro when assigned; only cash contract mode sets the flag
		// PopRoutine checks.
		if (mMode == GrabBagMode.MissionReward || mMode == GrabBagMode.CashContractBag)			// for mission reward we should just close the window. The Reveal is handled there.
		{
			if (BagResetAndExitTween != null)
			{
				// to close the window when Reset tween finishes.
				OutroTween = BagResetAndExitTween;
			}
			playReset = false;
			mIsContractRevealed = (mMode == GrabBagMode.CashContractBag);
			Back();
		}
		else if (mGrabBag.data == null || (!mGrabBag.useToken ? mGrabBag.availableCount == 0 || mGrabBag.timeLeft == 0 : PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrencyAmount(mGrabBag.data.Curency.ID) <= 0))
		{
			if (BagResetAndExitTween != null)
			{
				// to close the window when Reset tween finishes.
				OutroTween = BagResetAndExitTween;
			}
			playReset = false;
			Back();
		}

		// BagResetTween only gates this block; the tween played is QuickResetTween, after choosing
		// the buy or open quick button from the bag type.
		if (BagResetTween)
		{
			if (playReset)
			{
				Boolean isPlaying = true;
				ButtonBuyQuick.SetActive(!mGrabBag.useToken);
				ButtonOpenQuick.SetActive(mGrabBag.useToken);
				QuickResetTween.PlayWithCallback(() => { isPlaying = false; });
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(BagResetSound);

				while (isPlaying)
				{
					yield return null;
				}
			}
		}

		// Also reached after Back, so clicks are accepted again once the coroutine ends.
		mIsOpening = false;
	}

	/// <summary>
	/// Ignored during a reveal; returns to the full drop tween for the next reveal.
	/// </summary>
	public void OnClickQuickBack()
	{
		if (mIsOpening) return;

		mQuickReveal = false;
		if (QuickBackTween != null)
		{
			QuickBackTween.Play();
		}
	}

	/// <summary>
	/// Plays the sash tween only when the poster tile is active in the hierarchy and has one
	/// assigned.
	/// </summary>
	public void OnTriggerPosterSash()
	{
		if (mPosterPrizeInst != null && mPosterPrizeInst.gameObject.activeInHierarchy && mPosterPrizeInst.SashRevealTween)
		{
			mPosterPrizeInst.SashRevealTween.Play();
		}
	}

	/// <summary>
	/// Shows the duplicate's bonus: the bonus label gets the poster's base training points and the
	/// amount label the new total, and the poster tile switches to the new total; e.g. 100 and 120.
	/// </summary>
	public void OnTriggerPosterTPBonus()
	{
		if (mInvTileInst != null)
		{
			if (mInvTileInst.gameObject.activeInHierarchy && mInvTileInst.RevealTPBonusTween)
			{
				mInvTileInst.RevealTPBonusTween.Play();
			}

			if (mInvTileInst.TPBonusAmount && mInvTileInst.ItemAmount)
			{
				InventoryPosterData data = mInvTileInst.data as InventoryPosterData;
				mInvTileInst.TPBonusAmount.text = data.poster.TrainingPoint.ToString();
				mInvTileInst.ItemAmount.text = mRevealNewTPPoints.ToString();
			}
		}

		if (mPosterPrizeInst)
		{
			mPosterPrizeInst.SetTechPoint(mRevealNewTPPoints);
		}
	}

	/// <summary>
	/// Poster glint takes precedence; the currency count tween plays only when no poster tile is
	/// active.
	/// </summary>
	public void OnTriggerPrizePresentation()
	{
		if (mPosterPrizeInst != null && mPosterPrizeInst.gameObject.activeSelf)
		{
			mPosterPrizeInst.GlintFXTween.Play();
		}
		else if (mCurrencyPrizeInst != null && mCurrencyPrizeInst.gameObject.activeSelf)
		{
			mCurrencyPrizeInst.RevealAltCountTween.Play();
		}
	}

	/// <summary>
	/// Converts every returned item and starts the reveal; analytics go out for at most the first
	/// item and only after OnClickBuy, and the flag is cleared so later opens are not tracked.
	/// RefreshDisplay then updates counts and cost.
	/// </summary>
	void OnRequestBagOpenComplete(List<GrabBagOpenData> bagItems, WPAnalyticsTransaction transaction)
	{
		List<RewardEntry> bagRewards = new List<RewardEntry>();
		for (int i = 0; i < bagItems.Count; i++)
		{
			GrabBagOpenData bagItem = bagItems[i];
			bagRewards.Add(GrabBagOpenDataToRewardEntry(bagItem));

			if (fire_analytics)
            {
				Singleton<WPAnalyticsManager>.Instance.TrackGrabBagOpenItem(bagItem, transaction);
				fire_analytics = false;
			}
		}
		fire_analytics = false;
        StartCoroutine(DoReveal(bagRewards));

		RefreshDisplay();
	}

	/// <summary>
	/// Always sends analytics for the first item only, and does not refresh the display.
	/// </summary>
	void OnRequestMissionRewardBagOpenComplete(List<GrabBagOpenData> bagItems, WPAnalyticsTransaction transaction)
	{
		List<RewardEntry> bagRewards = new List<RewardEntry>();

		Boolean firstTrack = false;
		for (int i = 0; i < bagItems.Count; i++)
		{
			GrabBagOpenData bagItem = bagItems[i];
			bagRewards.Add(GrabBagOpenDataToRewardEntry(bagItem));

			if (!firstTrack)
			{
				Singleton<WPAnalyticsManager>.Instance.TrackGrabBagOpenItem(bagItem, transaction);
				firstTrack = true;
			}
		}

		StartCoroutine(DoReveal(bagRewards));
	}

	/// <summary>
	/// Keeps the part of itemID before the first ':', e.g. "abc:2" gives "abc"; a converted item is
	/// attached when convertedToItemID is set, which DoReveal uses to show the skin tile's currency
	/// banner.
	/// </summary>
	RewardEntry GrabBagOpenDataToRewardEntry(GrabBagOpenData grabBagOpen)
	{
		String itemId = grabBagOpen.itemID;
		String[] segments = itemId.Split(new Char[] { ':' });
		itemId = (segments.Length > 0) ? segments[0] : itemId;

		RewardEntry entry = new RewardEntry(itemId, grabBagOpen.amount, _poster_usage: grabBagOpen.posterUsage, balance : grabBagOpen.balance);

		// Also check for converted rewards for posters
		if (!String.IsNullOrEmpty(grabBagOpen.convertedToItemID))
		{
			entry.ConvertedToItem = new RewardEntry(grabBagOpen.convertedToItemID, grabBagOpen.convertedToAmount);
		}

		return entry;
	}
}
