/*
 * Runs a tap-to-open card pack: taps raise a tap count that is sent to the Animator, with a tap
 * ceiling per star amount from TapAmountCheckPoints. Update runs an idle timeout that rolls taps
 * back to the last reached checkpoint, and a separate countdown that forces the reveal. After that
 * it routes clicks into a manual reveal or into skipping extra information.
 * CardPackageAnimationStateChange turns animation states into the reveal steps: locking input,
 * playing effects, and showing reward details or the wrestler recruit sequence. Observers added
 * with Subscribe get every event through one-frame coroutines. Populate must set CurrentRewardItem
 * before Start reads it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using GachaV2;

public class CardPackController : Singleton<CardPackController>, GachaClickAreaObserver {

    /// <summary>
    /// Seconds without a counted tap before Update sets IsTimeOut; each counted tap in OnClickGacha
    /// restarts it.
    /// </summary>
    private const float MAX_TIMEOUT = 2f;
    /// <summary>
    /// Seconds the forced-reveal countdown starts from; any in-range CurrentTaps assignment
    /// restarts it.
    /// </summary>
    private const float MAX_AUTOMATICALLY_REVEAL_TIMEOUT = 2f;

	[SerializeField]
	private AudioClip Reveal1StarCard;
	[SerializeField]
	private AudioClip Reveal2StarCard;
	[SerializeField]
	private AudioClip Reveal3StarCard;
    [SerializeField]
    private AudioClip CardStampOnScreen;
	[SerializeField]
	private AudioClip CardPackageExpanded;
	[SerializeField]
	private AudioClip CardPackageExpanding;

	[SerializeField]
	private GameObject TapYellowCardEffect1;
	[SerializeField]
	private GameObject TapYellowCardEffect2;
	[SerializeField]
	private GameObject GearGlowEffect;
	[SerializeField]
	private GameObject Card1StarGlowEffect;

    /// <summary>
    /// Set the first time the animation reaches the crack state that matches TotalStarAmount; after
    /// that, clicks stop counting taps and go to the post-reveal branch in Update.
    /// </summary>
    public bool IsDoneRevealSuperStar = false;
	private int mTotalStarAmount;
	private int mCurrentReavealStarAmount;
	/// <summary>
	/// Must be a key of TapAmountCheckPoints (0 to 3) before CurrentTaps is assigned, because that
	/// setter indexes the table with it.
	/// </summary>
	public int TotalStarAmount { get {return mTotalStarAmount;} 
		set {
			mTotalStarAmount = value;

			if (cardAnimator != null) {
				cardAnimator.SetInteger ("star_amount", value);
			}
		} 
	}

	/// <summary>
	/// Stars revealed so far; each assignment reaches DidChangeStarAmount, which notifies observers
	/// only when the value differs from the last one.
	/// </summary>
	public int CurrentReavealStarAmount { get {return mCurrentReavealStarAmount;} 
		set {
			mCurrentReavealStarAmount = value;
			DidChangeStarAmount (value);
		}
	}

	[SerializeField]
	public Animator cardAnimator;

	/// <summary>
	/// The crack state that completes the reveal for each star total, e.g. a 2-star pack is done at
	/// WILL_CRACK_AND_SHAKE_6.
	/// </summary>
	private Dictionary<int, CardPackageState> RevealSuperStarStateDictioanry = new Dictionary<int, CardPackageState>{
		{1, CardPackageState.WILL_CRACK_AND_SHAKE_3},{2, CardPackageState.WILL_CRACK_AND_SHAKE_6},{3, CardPackageState.WILL_CRACK_AND_SHAKE_9}
	};

	/// <summary>
	/// DisableEffectAndRevealItem forces a reveal only when TotalStarAmount is a key here.
	/// </summary>
	private Dictionary<int, string> RevealSuperStarAnimationDictioanry = new Dictionary<int, string>{
		{1, "Cardpack_Crack3_shake_anim_before_explore"}, {2, "Cardpack_Crack6_shake_anim_before_explore"},{3, "Cardpack_Crack9_shake_anim_before_explore"}
	};

	/// <summary>
	/// Inverse of the table above: turns a reached crack state into the number of stars shown so
	/// far.
	/// </summary>
	private Dictionary<CardPackageState, int> RevealStarStateDictionary = new Dictionary<CardPackageState, int> {
		{ CardPackageState.WILL_CRACK_AND_SHAKE_3, 1 }, { CardPackageState.WILL_CRACK_AND_SHAKE_6, 2 },{ CardPackageState.WILL_CRACK_AND_SHAKE_9, 3 }
	};

	private int mCurrentTaps;

	/// <summary>
	/// The animator always receives the raw value, even one the field rejects. The field accepts
	/// only 0..checkpoint for TotalStarAmount, and observers hear only real changes. For a 3-star
	/// pack the ceiling is 8: setting 9 leaves the stored count at 8 but still sends 9 to the
	/// animator.
	/// </summary>
	public int CurrentTaps { get {return mCurrentTaps;}
		set { 
			if (cardAnimator != null) {
				cardAnimator.SetInteger ("tap_amount", value);
			}

            if (timeOutDelegate != null)
                timeOutDelegate.OnHideGuideText();

			if (value >= 0 && value <= TapAmountCheckPoints [TotalStarAmount]) {

                mCurrentAutomaticallyRevealTimeOut = MAX_AUTOMATICALLY_REVEAL_TIMEOUT;

				if (value != mCurrentTaps) {
					mCurrentTaps = value;

					DidChangeTapsAmount ();
				} 
			}
		} 
	}

	/// <summary>
	/// Cumulative tap count for each star amount: 1 star at 1 tap, 2 stars at 4 taps, 3 stars at 8
	/// taps.
	/// </summary>
	private Dictionary<int, int> TapAmountCheckPoints = new Dictionary<int, int>{
		{0, 0},{1, 1},{2,4},{3,8}
	};

	private bool mIsTimeOut;

	/// <summary>
	/// Setting true (before the reveal, and not during a forced one) resets taps to the checkpoint
	/// of the stars already shown. Example: a 3-star pack shows 2 stars (checkpoint 4), the player
	/// reaches 6 taps and then pauses for 2 seconds, so taps drop back to 4.
	/// </summary>
	public bool IsTimeOut { get {return mIsTimeOut;}
		set { 

			if (cardAnimator != null) {
				cardAnimator.SetBool ("timeout", value);
			}

			mIsTimeOut = value; 

			if (value == true) {
                if (!isAutomaticallyReveal)
                    if (!IsDoneRevealSuperStar)
                    {
                        // Runs after the field and the animator's "timeout" flag are already true.
                        CurrentTaps = TapAmountCheckPoints[CurrentReavealStarAmount];

                        if (timeOutDelegate != null)
                            timeOutDelegate.OnShowGuideText(TapFirstTime, IsDoneRevealSuperStar);
                    }
			}
		} 
	}


	/// <summary>
	/// Taps needed for the first star; 1 if the table lacks key 1.
	/// </summary>
	public int FirstTapAmountLimit { get { 

			if (TapAmountCheckPoints.ContainsKey(1))
			{
				return TapAmountCheckPoints[1];
			}

			return 1;
		}
	}

	/// <summary>
	/// True only for a non-duplicate Poster main reward. This selects the recruit path in
	/// ShowExtraInformation and makes Update skip the extra-information skip click.
	/// </summary>
	public bool IsRevealNewSuperStar { get {
			return CurrentRewardItem != null
				&& CurrentRewardItem.MainRewardEntry != null
				&& CurrentRewardItem.MainRewardEntry.ItemRewarded.ItemType == InventoryItemType.Poster
				&& !CurrentRewardItem.IsDuplicatedMainRewardEntry;
		}
	}

	/// <summary>
	/// Latched when the forced-reveal countdown expires before the reveal, which stops further
	/// countdown checks.
	/// </summary>
	public bool IsAutomaticallyRevealCardPackageTimeOut;

	private float mCurrentTimeOut = MAX_TIMEOUT;
    private float mCurrentAutomaticallyRevealTimeOut = MAX_AUTOMATICALLY_REVEAL_TIMEOUT;

	[SerializeField]
	private GameObject[] DestinationOneStar;
	[SerializeField]
	private GameObject[] DestinationTwoStar;
	[SerializeField]
	private GameObject[] DestinationThreeStar;

	[SerializeField]
	private GachaV2.RevealRewardEntryController RevealRewardItemController;

	/// <summary>
	/// Filled in Awake with the destination arrays keyed by star amount 1 to 3.
	/// </summary>
	public Dictionary<int, GameObject[]> DestinationStars = new Dictionary<int, GameObject[]> ();
	[SerializeField]
	private List<CardRevealEffect> CardRevealEffects = new List<CardRevealEffect>();
	private CardRevealEffect CurrentCardRevealEffect;

	public ITimeOutDelegate timeOutDelegate;

	private OpenGachaMode GachaMode;
	/// <summary>
	/// When true, Start subscribes the scroll bar and star box observers and the click area, and
	/// forces 3 stars. Otherwise the star amount comes from the reward entry and nothing is
	/// subscribed there.
	/// </summary>
	public bool isTesting = true;

    private bool isAutomaticallyReveal = false;

	public bool isRevealSuperStar = false;

    /// <summary>
    /// Cleared by the first counted tap; passed to the guide text on each timeout.
    /// </summary>
    private bool TapFirstTime = true;

    /// <summary>
    /// Guard for the post-reveal click that calls RevealCardPackageImmediately, so that click acts
    /// once.
    /// </summary>
    private bool DidManualRevealFinal = false;
    /// <summary>
    /// Guard for the post-reveal click that calls SkipExtraInformation, so that click acts once.
    /// </summary>
    private bool DidSkipExtraAnimation = false;


    public RewardItem CurrentRewardItem;
    /// <summary>
    /// True while the recruit sequence runs; blocks clicks in OnClickGacha and Update.
    /// </summary>
    private bool isPlayingPreviewRecruit = false;
    /// <summary>
    /// Set during the reveal; cleared by AutoLockInput for packs of 2 stars or fewer, and by
    /// ShowRevealCardEffect otherwise.
    /// </summary>
    private bool isLockGachaInput = false;

    private List<ICardPackageObserver> observers = new List<ICardPackageObserver>();

    [SerializeField]
    private GameObject[] allCardpackageEffect = null;

	private void Awake() {

		DestinationStars.Add (1, DestinationOneStar);
		DestinationStars.Add (2, DestinationTwoStar);
		DestinationStars.Add (3, DestinationThreeStar);
	}

	/// <summary>
	/// The animator read uses CurrentRewardItem without a null check, so Populate must run first
	/// whenever cardAnimator is set.
	/// </summary>
	void Start() {

		if (isTesting) {
			Subscribe (TopScrollBarController.Instance);
			Subscribe (StarBoxViewController.Instance);

			GachaClickArea.Instance.Subscribe (this);

			timeOutDelegate = GuideTextController.Instance;

			TotalStarAmount = 3;
		} 
		else {
			if (CurrentRewardEntry != null && CurrentRewardEntry.ItemRewarded != null) {
				// A poster with a non-empty WrestlerID uses its rarity as the star count; any
				// other reward is shown as a 1-star pack.
				if (CurrentRewardEntry.ItemRewarded.Poster != null && CurrentRewardEntry.ItemRewarded.Poster.WrestlerID.Length > 0) {

					TotalStarAmount = CurrentRewardEntry.ItemRewarded.Rarity;
					isRevealSuperStar = true;
                } else {					
					TotalStarAmount = 1;
					isRevealSuperStar = false;
				}
			}				
		}

		if (cardAnimator != null) {

			bool shouldRevealNormal = TotalStarAmount > 1 && CurrentRewardItem.CanShowRecruitSuperStarAnimation;
			cardAnimator.SetBool ("reveal_normal", shouldRevealNormal);
		}

		// First throws if no CardRevealEffects entry has this StarAmount, so the inspector list
		// must cover every possible star total.
		CurrentCardRevealEffect = CardRevealEffects.Where(effectItem => effectItem.StarAmount == TotalStarAmount).First();

        DidLoadCardPackageData();

        if (timeOutDelegate != null)
        {
            timeOutDelegate.InitGuideText();
        }
	}

	/// <summary>
	/// The expanding sound plays before the guard, so ignored clicks still play it. The first
	/// accepted click only enables the animator; later clicks each add a tap, restart the idle
	/// timer and clear the timeout.
	/// </summary>
	public void OnClickGacha() {

		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (CardPackageExpanding);

		if (cardAnimator == null || isAutomaticallyReveal || !TopScrollBarController.Instance.isLoadDone || isPlayingPreviewRecruit || isLockGachaInput)
			return;

		if (!IsDoneRevealSuperStar) {

			if (cardAnimator.enabled != true) {
				cardAnimator.enabled = true;
			} else {

                CurrentTaps++;
                
				mCurrentTimeOut = MAX_TIMEOUT;
				IsTimeOut = false;

				TapFirstTime = false;
			}
		}
	}

	public RewardEntry CurrentRewardEntry { get; set; }
	/// <summary>
	/// Resets only the per-pack reveal flags. Tap count, timers, DidManualRevealFinal and
	/// DidSkipExtraAnimation keep their values.
	/// </summary>
	public void Populate (RewardItem rewardItem, OpenGachaMode gachaMode)
	{
		GachaMode = gachaMode;
        CurrentRewardItem = rewardItem;

		RewardEntry rewardEntry = rewardItem.MainRewardEntry;
		bool isDuplicatedItemMainReward = rewardItem.IsDuplicatedMainRewardEntry;

        RevealRewardItemController.Populate(rewardItem);

		CurrentRewardEntry = rewardEntry;

		isSkip = false;
        isAutomaticallyReveal = false;
        IsDoneRevealSuperStar = false;
		isRevealCardPackageImmediately = false;

    }

    /// <summary>
    /// Subtracts this frame's time and reports expiry; it keeps counting below zero on later calls.
    /// </summary>
    private bool CountdownForAutomaticallyRevealCardPackage()
    {
        return (mCurrentAutomaticallyRevealTimeOut -= Time.deltaTime) <= 0;
    }

    private bool CountdownTimer()
    {
        return (mCurrentTimeOut -= Time.deltaTime) <= 0;
    }

	/// <summary>
	/// Three independent steps run each frame: the idle timeout, the forced-reveal countdown (only
	/// after the scroll bar has loaded), and click handling after the reveal.
	/// </summary>
	void Update() {
		
		if (!isAutomaticallyReveal) {

			if (!IsDoneRevealSuperStar)
            {
				if (IsTimeOut != true)
					if (CountdownTimer()) {
					IsTimeOut = true;
				}
			}
		}

		if (TopScrollBarController.Instance.isLoadDone) {
			if (IsAutomaticallyRevealCardPackageTimeOut != true) {

				if (CountdownForAutomaticallyRevealCardPackage()) {

					if (!IsDoneRevealSuperStar) {

						IsAutomaticallyRevealCardPackageTimeOut = true;

						//Force DoneForFinal Tutorial
						if (!TutorialController.Instance.IsFTUEComplete()
						    && !TutorialController.Instance.IsBlockComplete("Backstage3_r6")
						    && TutorialController.Instance.IsStateActiveAndNotPassed("Backstage3_QuestGachaTapBox"))
						{
							TutorialController.Instance.CompleteTutorial("Backstage3_QuestGachaTapBox");
							TutorialController.Instance.PassCurrentState();
						}
						    
						DisableEffectAndRevealItem();
					}
				}
			}
		}

		if (cardAnimator == null)
			return;

		if (Input.GetMouseButtonDown (0)) {
            
            if (cardAnimator == null || isAutomaticallyReveal || !TopScrollBarController.Instance.isLoadDone)
                return;

			if (isLockGachaInput)
				return;

			if (IsDoneRevealSuperStar && !isPlayingPreviewRecruit) {

                // Packs of 1 or 2 stars first get a click that jumps to the final pose; later
                // clicks, and any click on 3-star packs, only skip extra information, and only for
                // rewards that are not a new superstar.
                if (!DidManualRevealFinal && TotalStarAmount <= 2)
                {
                    DidManualRevealFinal = true;
                    RevealCardPackageImmediately();
                } else if (!DidSkipExtraAnimation && !IsRevealNewSuperStar) {
					DidSkipExtraAnimation = true;
                    SkipExtraInformation();
                }
            }
		}
	}

    /// <summary>
    /// Hides the pack effects, drops all observers, and destroys the animator and then this
    /// component; OnDestroy then clears the recruit callbacks.
    /// </summary>
    public void DisableOnlyCardPackageEffect()
    {
        foreach (GameObject cardpackageEffect in allCardpackageEffect)
        {
            if (cardpackageEffect != null)
            {
                if (cardpackageEffect.activeSelf == true)
                    cardpackageEffect.SetActive(false);
            }
        }

        observers = new List<ICardPackageObserver>();
        GameObject.Destroy(this.cardAnimator);
        GameObject.Destroy(this);
    }

    #region Observer Design Pattern

    public void Subscribe(ICardPackageObserver observer) {
        observers.Add(observer);
    }

    public void Unsubscribe(ICardPackageObserver observer) {
        observers.Remove(observer);
    }

    /// <summary>
    /// StartCoroutine runs each notifier up to its yield at once, so observers are called
    /// synchronously in subscription order.
    /// </summary>
    private void DidLoadCardPackageData() {
        foreach (ICardPackageObserver observer in observers) {
            if (observer != null) {
                StartCoroutine(Notify_DidLoadCardPackageData(observer));
            }
        }
    }
    private IEnumerator Notify_DidLoadCardPackageData(ICardPackageObserver observer) {
        observer.DidLoadCardPackageData(this);
        yield return null;
    }

    #endregion

	#region CardPackageAnimationStateChange

	/// <summary>
	/// Example for a 2-star pack: WILL_CRACK_AND_SHAKE_3 sets revealed stars to 1;
	/// WILL_CRACK_AND_SHAKE_6 marks the reveal done, plays the expanded sound, calls
	/// WillRevealCardPackage and sets revealed stars to 2.
	/// </summary>
	private void CardPackageAnimationStateChange(CardPackageState state) {

        if (RevealSuperStarStateDictioanry.ContainsKey(TotalStarAmount))
        {
            CardPackageState State = RevealSuperStarStateDictioanry[TotalStarAmount];

            if (State == state)
            {
                if (!IsDoneRevealSuperStar)
                {
                    IsDoneRevealSuperStar = true;
					Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (CardPackageExpanded);

                    WillRevealCardPackage();
                }
            }
        }

		if (RevealStarStateDictionary.ContainsKey (state)) {
			CurrentReavealStarAmount =  RevealStarStateDictionary [state];
		}

		if (state == CardPackageState.IDLE) {
			OnCardPackageIdle ();
		}

		if (state == CardPackageState.REVEAL) {
			RevealCardPackage ();
		}

        if (state == CardPackageState.DID_REVEAL)
        {
            ShowExtraInformation();
        }
	}

    /// <summary>
    /// Sets both click guards so Update ignores further clicks, plays the reward entry controller,
    /// and reports extra information once it finishes.
    /// </summary>
    private void OnWrestlerRecruitDisplayComplete()
    {
        isPlayingPreviewRecruit = false;

        DidManualRevealFinal = true;
        DidSkipExtraAnimation = true;

        RevealRewardItemController.Play(DoneRevealExtraInformation);

        GachaSequenceController.Instance.ActiveGachaPanels(false);
    }

    private void DoneRevealExtraInformation()
    {
        DidRevealExtraInformation(false);
    }

    /// <summary>
    /// Reports extra information after a delay of the given seconds.
    /// </summary>
    IEnumerator BG_DidRevealExtraInformation(float delay)
    {
        yield return new WaitForSeconds(delay);
        DidRevealExtraInformation(false);
    }

    /// <summary>
    /// Unlike the completion path, this reports extra information at once without playing the
    /// reward entry controller.
    /// </summary>
    private void OnWrestlerRecruitDisplaySkip()
    {
        isPlayingPreviewRecruit = false;

        DidManualRevealFinal = true;
        DidSkipExtraAnimation = true;
        

        DidRevealExtraInformation(false);

        GachaSequenceController.Instance.ActiveGachaPanels(false);
    }

    private void ShowWrestlerRecruitScreen()
    {
        WrestlerRecruitSceneLoader.Instance.GetController().FinishPopulate();
    }

    /// <summary>
    /// Shows the wait indicator while the character bundle loads, taking the bundle from streaming
    /// assets or the device directory as LoadSSFromODB decides. It then loads the roster bundle,
    /// populates the recruit screen and finishes it inside the black fade callback. Finally it
    /// unloads the bundle if the load left one in param.
    /// </summary>
    private IEnumerator WrestlerRecruitSequenceWait(PosterData _p)
    {
        ICWaitIndicator.Instance.Show();

        LoadAssetBundleCallbackParam param = new LoadAssetBundleCallbackParam();
        bool useODB = false;
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadSSFromODB())
        {
            useODB = true;
        }
        
        yield return StartCoroutine(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadAssetBundleCoroutine(false, _p.WrestlerToRecruit.GetCharacterAssetBundleName(), null, param, true, false, (useODB ? AssetBundleType.STREAMING_ASSETS : AssetBundleType.DEVICE_DIRECTORY), true ));
        yield return StartCoroutine(_p.WrestlerToRecruit.SSGroup.LoadRosterAssetBundleCoroutine());

        WrestlerRecruitSceneLoader.Instance.GetController().Populate (_p);
        ScreenFadeController.Instance.ShowBlackFade (ShowWrestlerRecruitScreen);
        ICWaitIndicator.Instance.Hide(true);

        if (param.assetBundle != null)
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(param.assetBundle);
        }
    }

	#region Helper
	private void OnCardPackageIdle() {
		foreach (ICardPackageObserver observer in observers) {
			if (observer != null) {
				StartCoroutine (Notify_OnCardPackageIdle (observer));
			}
		}
	}
	private IEnumerator Notify_OnCardPackageIdle(ICardPackageObserver observer) {
		observer.OnCardPackageIdle (this);
		yield return null;
	}

	private int mPreviousStarAmount = -1;
	/// <summary>
	/// Starts at -1 so the first assignment always notifies.
	/// </summary>
	private void DidChangeStarAmount (int starAmount) {

		if (mPreviousStarAmount == starAmount) {
			return;
		}
		mPreviousStarAmount = starAmount;

		foreach (ICardPackageObserver observer in observers) {
			if (observer != null) {
				StartCoroutine (Notify_DidChangeStarAmount (observer));
			}
		}
	}

	/// <summary>
	/// Uses real time, so Time.timeScale does not stretch the 2.3-second lock.
	/// </summary>
	private IEnumerator AutoLockInput(float delay = 2.3f)
	{
		isLockGachaInput = true;
		yield return new WaitForSecondsRealtime(delay);
		isLockGachaInput = false;
	}

	private IEnumerator Notify_DidChangeStarAmount(ICardPackageObserver observer) {
		observer.DidChangeTheAmountOfActivedStars (this);
		yield return null;
	}

	private void DidChangeTapsAmount () {
		foreach (ICardPackageObserver observer in observers) {
			if (observer != null) {
				StartCoroutine (Notify_DidChangeTapsAmount (observer));
			}
		}
	}


	private IEnumerator Notify_DidChangeTapsAmount(ICardPackageObserver observer) {
		observer.DidChangeTheAmountOfTaps (this);
		yield return null;
	}

    /// <summary>
    /// Packs of 2 stars or fewer unlock after 2.3 seconds; 3-star packs stay locked until
    /// ShowRevealCardEffect unlocks them.
    /// </summary>
    private void WillRevealCardPackage() {

		if (TapAmountCheckPoints.ContainsKey(TotalStarAmount))
		{
			if (TotalStarAmount <= 2)
			{
				StartCoroutine(AutoLockInput(2.3f));
			}
			else
			{
				isLockGachaInput = true;
			}
		}

        foreach (ICardPackageObserver observer in observers)
        {
            if (observer != null)
            {
                StartCoroutine(Notify_WillRevealCardPackage(observer));
            }
        }
    }

    private IEnumerator Notify_WillRevealCardPackage(ICardPackageObserver observer) {
		observer.WillRevealCardPackage (this);
		yield return null;
    }
	#endregion

	private void RevealCardPackage() {
		
		StartCoroutine (ShowRevealCardEffect ());

		foreach (ICardPackageObserver observer in observers) {
			if (observer != null) {
				StartCoroutine (Notify_RevealCardPackage (observer));
			}
		}
	}
	private IEnumerator Notify_RevealCardPackage(ICardPackageObserver observer) {
		observer.RevealCardPackage (this);
		yield return null;
	}

	/// <summary>
	/// Multi-star packs that may show the recruit animation wait 2.5 seconds before their reveal
	/// effect; others wait 1.3 seconds. If RevealCardPackageImmediately ran during the wait, the
	/// effects and the unlock are skipped, because that method sets up the final state itself.
	/// </summary>
	private IEnumerator ShowRevealCardEffect() {

        if (TotalStarAmount > 1 && CurrentRewardItem.CanShowRecruitSuperStarAnimation)
        {
            yield return new WaitForSeconds(2.5f);

            if (!isRevealCardPackageImmediately)
                CurrentCardRevealEffect.RevealEffect.SetActive(true);
        }
        else
        {
            yield return new WaitForSeconds(1.3f);
        }

		if (!isRevealCardPackageImmediately) {
			CurrentCardRevealEffect.AfterRevealEffect.SetActive(true);

			var isGear = false;

			if (CurrentRewardEntry != null && CurrentRewardEntry.ItemRewarded != null) {
				if (CurrentRewardEntry.ItemRewarded.ItemType == InventoryItemType.Skin) {
					isGear = true;
				}
			}

			// Skin rewards get the gear glow and all others get the card glow; exactly one is
			// active.
			GearGlowEffect.SetActive (isGear);
			Card1StarGlowEffect.SetActive (!isGear);
			isLockGachaInput = false;
		}

        yield return null;
	}

    private bool isSkip = false;

	/// <summary>
	/// Forces the reveal by setting taps to checkpoint + 1. That value is above the ceiling, so the
	/// stored count stays put while the animator still gets it, e.g. 9 for a 3-star pack.
	/// isAutomaticallyReveal is set first, which stops the idle countdown and ignores further taps.
	/// </summary>
	public void DisableEffectAndRevealItem() {

        isSkip = true;

		if (TapAmountCheckPoints.ContainsKey(TotalStarAmount) && RevealSuperStarAnimationDictioanry.ContainsKey(TotalStarAmount))
        {
        	isAutomaticallyReveal = true;
			IsTimeOut = false;
			CurrentTaps = TapAmountCheckPoints[TotalStarAmount] + 1;	
        }
	}

	public bool isRevealCardPackageImmediately { get; set; }

	/// <summary>
	/// Skips the animation: it sets the flag that ShowRevealCardEffect checks, hides the card
	/// pieces, disables the animator and writes the final pose directly. It then applies the same
	/// glow choice as the animated path, shows extra information and notifies observers.
	/// </summary>
	public void RevealCardPackageImmediately() {

		RevealRewardItemController.StopAllCoroutines ();

		isRevealCardPackageImmediately = true;

		foreach (var cardPieces in CardPieces) {	
			if (cardPieces != null) {
				cardPieces.SetActive (false);
			} 
		}

		cardAnimator.enabled = false;
		CardCanvasGroup.alpha = 1;
		CardCanvasGroup.GetComponent<RectTransform>().localPosition = new Vector3(0,0,-0.015f);
		CardPackage.transform.localRotation = Quaternion.Euler(Vector3.zero);
		CardPackage.transform.localScale = new Vector3(1.3f,1.3f,1f);
		CurrentCardRevealEffect.AfterRevealEffect.SetActive (true);

		var isGear = false;

		if (CurrentRewardEntry != null && CurrentRewardEntry.ItemRewarded != null) {
			if (CurrentRewardEntry.ItemRewarded.ItemType == InventoryItemType.Skin) {
				isGear = true;
			}
		}

		GearGlowEffect.SetActive (isGear);
		Card1StarGlowEffect.SetActive (!isGear);

		Destroy(TapYellowCardEffect1);
		Destroy(TapYellowCardEffect2);

		ShowExtraInformation ();

		DidRevealCardPackageImmediately ();
	}

    [SerializeField]
    private GameObject StarItemPrefab;
    [SerializeField]
    private GameObject CardPackage;
    [SerializeField]
    private CanvasGroup CardCanvasGroup;
    [SerializeField]
    private List<GameObject> CardPieces = new List<GameObject>();

    /// <summary>
    /// For rewards that are not a new superstar, this plays the reward entry controller unless it
    /// was already skipped. For a new superstar it either takes the skip path when the recruit
    /// animation is not allowed, or notifies observers with true, hooks the display callbacks and
    /// starts loading the recruit sequence.
    /// </summary>
    private void ShowExtraInformation()
    {
		if (!IsRevealNewSuperStar) {
			if (DidSkipExtraAnimation != true) {
				DidManualRevealFinal = true;
				RevealRewardItemController.Play (DoneRevealExtraInformation, 0.25f, false);
			}
        }
        else
        {
			if (!CurrentRewardItem.CanShowRecruitSuperStarAnimation)
			{
				OnWrestlerRecruitDisplaySkip();
				return;
			}

            DidRevealExtraInformation(true);

            PosterData posterData = CurrentRewardItem.MainRewardEntry.ItemRewarded.Poster;

            WrestlerRecruitDisplayController.Instance.completeCallback = OnWrestlerRecruitDisplayComplete;
			WrestlerRecruitDisplayController.Instance.skipCallback = OnWrestlerRecruitDisplaySkip;

            isPlayingPreviewRecruit = true;
			

			StartCoroutine (WrestlerRecruitSequenceWait (posterData));
        }
    }

	/// <summary>
	/// Stops the reward entry controller's coroutines and restarts its playback with the final
	/// argument set to true; new superstar rewards are left alone.
	/// </summary>
	private void SkipExtraInformation() {

        if (!IsRevealNewSuperStar) {

            RevealRewardItemController.StopAllCoroutines();
            RevealRewardItemController.Play(DoneRevealExtraInformation, 0.25f, true);
        }
    }

    private void DidRevealCardPackageImmediately() {
		foreach (ICardPackageObserver observer in observers) {
			if (observer != null) {
				StartCoroutine (Notify_DidRevealCardPackageImmediately (observer));
			}
		}
	}
    private IEnumerator Notify_DidRevealCardPackageImmediately(ICardPackageObserver observer) {
		observer.DidRevealCardPackageImmediately (this);
		yield return null;
    }

    private void DidRevealExtraInformation(bool beginShowRecruitDisplay) {
        foreach (ICardPackageObserver observer in observers) {
            if (observer != null) {
                StartCoroutine(Notify_DidRevealExtraInformation(observer, beginShowRecruitDisplay));
            }
        }
    }
    private IEnumerator Notify_DidRevealExtraInformation(ICardPackageObserver observer, bool beginShowRecruitDisplay) {
        observer.DidRevealExtraInformation(this, beginShowRecruitDisplay);
        yield return null;
    }

    /// <summary>
    /// Clears the display callbacks so the recruit display cannot call back into a destroyed
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        if (WrestlerRecruitDisplayController.HasInstance)
        {
            WrestlerRecruitDisplayController.Instance.completeCallback = null;
            WrestlerRecruitDisplayController.Instance.skipCallback = null;
        }
    }

	/// <summary>
	/// The stamp sound always plays; a star-specific sound follows only for 1 to 3 stars.
	/// </summary>
	private void CardRevealAndHitScreen() {

        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (CardStampOnScreen);

        switch (TotalStarAmount)
        {
            case 1:
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (Reveal1StarCard);
                break;
            case 2:
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (Reveal2StarCard);
                break;
            case 3:
				Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot (Reveal3StarCard);
                break;
        }
    }

    #endregion

    /// <summary>
    /// Handed to the bundle load coroutine and read afterwards to unload whatever bundle it holds.
    /// </summary>
    private class LoadAssetBundleCallbackParam
    {
        public AssetBundle assetBundle;
    }
}

/// <summary>
/// Start picks the entry whose StarAmount equals TotalStarAmount; RevealEffect is shown only on the
/// multi-star recruit path, AfterRevealEffect on every reveal path.
/// </summary>
[System.Serializable]
public class CardRevealEffect {
	public int StarAmount;
	public GameObject RevealEffect;
	public GameObject AfterRevealEffect;
}
