using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WPAdsManager : LORNETIASingleton<WPAdsManager>
{

	public enum LoadingState
	{
		NONE = 0,
		LOADING = 1,
		LOADED = 2,
		FAILED = 3,
	}

	#region Video
	public LoadingState videoLoadState { get; private set; }
	private List<System.Action> loadIncentivizedCallbacks = new List<System.Action>();
	private Coroutine WaitingForVideoReward;
	private Coroutine WaitingForVideoLoad;
	private bool isInitialized = false;
	private bool didCallLoadIncentivized = false;

	public bool didLastVideoLoadSucceed { get; private set; } = false;

	public WPAdsPlacementType loadingVideoSource { get; private set; }

	#endregion
	#region Offer Wall
	public LoadingState offerLoadState { get; private set; }
	private List<System.Action> loadOfferWallCallbacks = new List<System.Action>();
	#endregion
	#region Interstitial
	public LoadingState interstitialLoadState { get; private set; }
	private List<System.Action> loadInterstitialCallbacks = new List<System.Action>();
	#endregion

	#region Events
    public event System.Action OnLoadStateChange;
    private void triggerLoadStateChange()
    {
        if (OnLoadStateChange != null)
        {
            OnLoadStateChange();
        }
    }
    public event System.Action<bool> OnAdvertShowing;
    private void triggerAdvertShowing(bool isAdvertShowing)
    {
        if (OnAdvertShowing != null)
        {
            OnAdvertShowing(isAdvertShowing);
        }
    }
    public event System.Action OnRewardsEarned;
    private void triggerRewardsEarned()
    {
        if (OnRewardsEarned != null)
        {
            OnRewardsEarned();
        }
    }
	#endregion
	public bool isVideoLoading()
	{
		return videoLoadState == LoadingState.LOADING;
	}
	public bool isVideoLoaded()
	{
		return IsIncentivizedAvailable();
	}

	public bool isOfferLoading()
	{
		return offerLoadState == LoadingState.LOADING;
	}
	public bool isOfferLoaded()
	{
		return offerLoadState == LoadingState.LOADED;
	}

	public bool isInterstitialLoading()
	{
		return interstitialLoadState == LoadingState.LOADING;
	}
	public bool isInterstitialLoaded()
	{
		return interstitialLoadState == LoadingState.LOADED;
	}
	
	public bool isVideoRequiringPreload()
	{
		long advertNoFillSeenTime = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AdvertNoFillSeenTime;

		return (didLastVideoLoadSucceed == false || 
		       (advertNoFillSeenTime > 0 && 
		       (long)TFUtils.ServerTimeUtc.UnixTimestamp() - advertNoFillSeenTime < 60*4)); //try pre-loading only once in 4 minutes if no fill
	}

	public bool isVideoExpectedToLoad()
	{
		return isVideoLoaded() || isVideoRequiringPreload() == false;
	}

    #region Monobehaviour methods
	void Start() {
        Init();
	}

	public void Init()
	{
		if (isInitialized) return;
		isInitialized = true;
		var am = Cymetec.CymetecPlatform.Instance.AdsManager;
		if(am != null)
		{
			// for video
			am.Init();
			am.OnIncentivizedLoaded += OnIncentivizedLoaded;
			am.OnIncentivizedLoadFailed += OnIncentivizedLoadFailed;
			am.OnIncentivizedShown += OnIncentivizedShown;
			am.OnIncentivizedShowFailed += OnIncentivizedShowFailed;
			am.OnIncentivizedFinished += OnIncentivizedFinished;
			// for offer
			am.OnOfferWallLoaded += OnOfferWallLoaded;
			am.OnOfferWallLoadFailed += OnOfferWallLoadFailed;
			am.OnOfferWallShown += OnOfferWallShown;
			am.OnOfferWallShowFailed += OnOfferWallShowFailed;
			am.OnOfferWallFinished += OnOfferWallFinished;
			// for interstitial
			am.OnInterstitialLoaded += OnInterstitialLoaded;
			am.OnInterstitialLoadFailed += OnInterstitialLoadFailed;
			am.OnInterstitialShown += OnInterstitialShown;
			am.OnInterstitialShowFailed += OnInterstitialShowFailed;
			am.OnInterstitialFinished += OnInterstitialFinished;
		}

		triggerLoadStateChange();
        LORNETIASingleton<LORNETIASceneManager>.Instance.levelLoadedCallback += OnLevelLoaded;
	}

    void OnDestroy()
	{
        LORNETIASingleton<LORNETIASceneManager>.Instance.levelLoadedCallback -= OnLevelLoaded;
	}
    #endregion

	IEnumerator PreloadAdverts()
	{
		// wait for other systems initialized
		yield return new WaitForSeconds(2);
		while (Singleton<SessionManager>.HasInstance == false || !Singleton<SessionManager>.Instance.initializedCymetecUserId) {
			yield return new WaitForSeconds(1);
		}

		// perform the load
		LoadIncentivizedVideo(WPAdsPlacementType.Invalid);
		LoadOfferWall();
	}

	/// <summary>
	/// ADVERT SERVICE METHODS
	/// </summary>
	#region Video Service

	public void ShowIncentivizedVideo(WPAdsPlacementType videoSource)
	{
		if (isVideoLoaded())
		{
			ShowIncentivizedVideoNow(videoSource);
		}
		else
		{
			Singleton<ICWaitIndicator>.Instance.Show();
			loadingVideoSource = videoSource;
			LoadIncentivizedVideo(videoSource, LoadIncentivizedDone);
		}
	}

	private void ShowIncentivizedVideoNow(WPAdsPlacementType videoSource)
	{
		videoLoadState = LoadingState.NONE;
		triggerLoadStateChange();

        SessionManager.useResumeAnalytics = false;

		string zoneId = string.Empty;
		zoneId = WPAdsPlacementInfo.getZoneId("Android");
		Cymetec.CymetecPlatform.Instance.AdsManager.ShowIncentivized(zoneId);
	}

	public void LoadIncentivizedVideo(WPAdsPlacementType adSource, Action callback = null)
	{
		if (!isVideoLoaded())
		{
			if (callback != null && loadIncentivizedCallbacks.Contains(callback) == false)
			{
				loadIncentivizedCallbacks.Add(callback);
			}
			if (isVideoLoading())
			{
				return;
			}
			videoLoadState = LoadingState.LOADING;
			triggerLoadStateChange();
	
			WaitForVideoLoad(true);
			
			string zoneId = string.Empty;
			zoneId = WPAdsPlacementInfo.getZoneId("Android");

			didCallLoadIncentivized = true;
			Cymetec.CymetecPlatform.Instance.AdsManager.LoadIncentivized(zoneId);
		}
		else
		{
			if (callback != null)
			{
				callback();
			}
		}
	}

	void LoadIncentivizedDone()
	{
		Singleton<ICWaitIndicator>.Instance.Hide(true);
		if (isVideoLoaded())
		{
			ShowIncentivizedVideoNow(loadingVideoSource);
			loadingVideoSource = WPAdsPlacementType.Invalid;
		}
	}

	private void OnIncentivizedLoaded(string adUnitId)
	{
		if (!didCallLoadIncentivized)
		{
			return;
		}
		videoLoadState = LoadingState.LOADED;
		didLastVideoLoadSucceed = true;
		WaitForVideoLoad(false);
		List<Action> loadCallbacks = new List<Action>(loadIncentivizedCallbacks); //make a copy 
		loadIncentivizedCallbacks.Clear();
		foreach (var callback in loadCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		triggerLoadStateChange();
	}

	private void OnIncentivizedLoadFailed(string reason)
	{
		videoLoadState = LoadingState.FAILED;
		didLastVideoLoadSucceed = false;
		WaitForVideoLoad(false);
		bool didTriggerCallback = (loadIncentivizedCallbacks.Count > 0);
		foreach (var callback in loadIncentivizedCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		loadIncentivizedCallbacks.Clear();
		triggerLoadStateChange();

		if (didTriggerCallback)
		{
			if (Singleton<SimplePopupController>.HasInstance)
			{
				Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
					LORNETIALocalization.Get("!!STORE_ADS_VIDEO_ERROR_TITLE"),
					LORNETIALocalization.Get("!!STORE_ADS_VIDEO_ERROR_BODY")
				);
			}
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrackAdNoFillSeen();
		}
	}

	private void OnIncentivizedShown()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrackAdWatch();
		Singleton<PlayerInfoScript>.Instance.SaveWP();

		videoLoadState = LoadingState.NONE;
		WaitForVideoLoad(false);
		triggerLoadStateChange();
		triggerAdvertShowing(true);
		Singleton<LORNETIAMusicController>.Instance.StopMusic();
	}
	
	private void OnIncentivizedShowFailed(string reason)
	{
        SessionManager.useResumeAnalytics = true;
        videoLoadState = LoadingState.FAILED;
		didLastVideoLoadSucceed = false;
		WaitForVideoLoad(false);
		
		LoadIncentivizedVideo(WPAdsPlacementType.Invalid);     // Try to prep have video ready next time
		triggerLoadStateChange();

		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_ERROR_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_ERROR_BODY"));
		}
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrackAdNoFillSeen();
		triggerAdvertShowing(false);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

    public void GrantVideoRewardCallback()
    {
        StartCoroutine(GrantVideoRewardCoroutine());
    }

	public IEnumerator GrantVideoRewardCoroutine()
	{
		SimplePopupController.PopupButtonCallback dismissAction = null;
		PVESidebarController presneter = Singleton<UIManager>.Instance.TryGetScreen<PVESidebarController>();
		if (presneter != null)
		{
			dismissAction = presneter.OnPopupClose;
		}
		else if (Singleton<BottomMenuController>.Instance != null)
		{
			dismissAction = Singleton<BottomMenuController>.Instance.CreateMapExpPresentationHardCurrency;	// it checks to see if it needs to clean up or not :)
		}

		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_VIEW_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_VIEW_BODY"),
				false, dismissAction);

            Singleton<TopMenuController>.Instance.StopUpdatingCurrenciesForAnimation();
        }
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();

		WaitForVideoReward(false);
		triggerRewardsEarned();
		yield break;
	}

	private void OnIncentivizedFinished()
	{
        SessionManager.useResumeAnalytics = true;
        // Always try to load next video promptly
        LoadIncentivizedVideo(WPAdsPlacementType.Invalid); 
        
		WaitForVideoReward(true);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	void WaitForVideoReward(bool startOrStop)
	{
		if (startOrStop)
		{
			if (WaitingForVideoReward == null)
			{
				WaitingForVideoReward = StartCoroutine(TimeoutWaitingForVideoReward());
			}
		}
		else
		{
			if (WaitingForVideoReward != null)
			{
				StopCoroutine(WaitingForVideoReward);
				WaitingForVideoReward = null;

				triggerAdvertShowing(false);
				Singleton<LORNETIAMusicController>.Instance.RestartMusic();
			}
		}
	}

	IEnumerator TimeoutWaitingForVideoReward()
	{
		yield return (new WaitForSeconds(5.0f));

		WaitingForVideoReward = null;
		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_VIEW_DELAY_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_VIDEO_VIEW_DELAY_BODY"));
		}
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
		triggerAdvertShowing(false);
	}

	void WaitForVideoLoad(bool startOrStop)
	{
		if (startOrStop)
		{
			if (WaitingForVideoLoad == null)
			{
				WaitingForVideoLoad = StartCoroutine(TimeoutWaitingForVideoLoad());
			}
		}
		else
		{
			if (WaitingForVideoLoad != null)
			{
				StopCoroutine(WaitingForVideoLoad);
				WaitingForVideoLoad = null;
			}
		}
	}

	IEnumerator TimeoutWaitingForVideoLoad()
	{
		yield return (new WaitForSeconds(5.0f));

		WaitingForVideoLoad = null;
		OnIncentivizedLoadFailed("timeout");
	}

	public bool IsIncentivizedAvailable()
	{
		string zoneId = string.Empty;
		zoneId = WPAdsPlacementInfo.getZoneId("Android");
		return Cymetec.CymetecPlatform.Instance.AdsManager.IsIncentivizedAvailable(zoneId);
	}

	#endregion
	#region OfferWall Service

	public void ShowOfferWall()
	{
		if (isOfferLoaded())
		{
			ShowOfferWallNow();
		}
		else
		{
			Singleton<ICWaitIndicator>.Instance.Show();
			LoadOfferWall(LoadOfferWallDone);
		}
	}

	private void ShowOfferWallNow()
	{
		Cymetec.CymetecPlatform.Instance.AdsManager.ShowOfferWall();
	}

	public void LoadOfferWall(Action callback = null)
	{
		if (!isOfferLoaded())
		{
			if (callback != null && loadOfferWallCallbacks.Contains(callback) == false)
			{
				loadOfferWallCallbacks.Add(callback);
			}
			if (isOfferLoading())
			{
				return;
			}
			offerLoadState = LoadingState.LOADING;
			triggerLoadStateChange();
			Cymetec.CymetecPlatform.Instance.AdsManager.LoadOfferWall();
		}
		else
		{
			if (callback != null)
			{
				callback();
			}
		}
	}

	void LoadOfferWallDone()
	{
		Singleton<ICWaitIndicator>.Instance.Hide(true);
		if (isOfferLoaded())
		{
			ShowOfferWallNow();
		}
	}

	private void OnOfferWallLoaded()
	{
		offerLoadState = LoadingState.LOADED;
		List<Action> loadCallbacks = new List<Action>(loadOfferWallCallbacks); //make a copy 
		loadOfferWallCallbacks.Clear();
		foreach (var callback in loadCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		triggerLoadStateChange();
	}

	private void OnOfferWallLoadFailed(string reason)
	{
		offerLoadState = LoadingState.FAILED;
		bool didTriggerCallback = (loadOfferWallCallbacks.Count > 0);
		foreach (var callback in loadOfferWallCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		loadOfferWallCallbacks.Clear();
		triggerLoadStateChange();

		if (didTriggerCallback)
		{
			if (Singleton<SimplePopupController>.HasInstance)
			{
				Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
					LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_TITLE"),
					LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_BODY"));
			}
		}
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	private void OnOfferWallShown()
	{
		offerLoadState = LoadingState.NONE;

		triggerLoadStateChange();
		triggerAdvertShowing(true);
	}

	private void OnOfferWallShowFailed(string reason)
	{
		offerLoadState = LoadingState.FAILED;
		LoadOfferWall();	// Try to load prep an ad for the next request.

		triggerLoadStateChange();

		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_BODY"));
		}
		triggerAdvertShowing(false);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	private void OnOfferWallFinished()
	{
		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_VIEW_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_VIEW_BODY"));
		}
        // Always try to load next offer wall promptly
        LoadOfferWall();
        
		triggerAdvertShowing(false);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	#endregion
	#region Interstitial
	
	public void ShowInterstitial()
	{
		if (isInterstitialLoaded())
		{
			ShowInterstitialNow();
		}
		else
		{
			Singleton<ICWaitIndicator>.Instance.Show();
			LoadInterstitial(LoadInterstitialDone);
		}
	}

	private void ShowInterstitialNow()
	{
		Cymetec.CymetecPlatform.Instance.AdsManager.ShowInterstitial();
	}

	public void LoadInterstitial(Action callback = null)
	{
		if (!isInterstitialLoaded())
		{
			if (callback != null && loadInterstitialCallbacks.Contains(callback) == false)
			{
				loadInterstitialCallbacks.Add(callback);
			}
			if (isInterstitialLoading())
			{
				return;
			}
			interstitialLoadState = LoadingState.LOADING;
			triggerLoadStateChange();

			Cymetec.CymetecPlatform.Instance.AdsManager.LoadInterstitial();
		}
		else
		{
			if (callback != null)
			{
				callback();
			}
		}
	}

	void LoadInterstitialDone()
	{
		Singleton<ICWaitIndicator>.Instance.Hide(true);
		if (isInterstitialLoaded())
		{
			ShowInterstitialNow();
		}
	}

	private void OnInterstitialLoaded()
	{
		interstitialLoadState = LoadingState.LOADED;
		List<Action> loadCallbacks = new List<Action>(loadInterstitialCallbacks); //make a copy 
		loadInterstitialCallbacks.Clear();
		foreach (var callback in loadCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		triggerLoadStateChange();
	}

	private void OnInterstitialLoadFailed(string reason)
	{
		interstitialLoadState = LoadingState.FAILED;
		bool didTriggerCallback = (loadInterstitialCallbacks.Count > 0);
		foreach (var callback in loadInterstitialCallbacks)
		{
			if (callback != null)
			{
				callback();
			}
		}
		loadInterstitialCallbacks.Clear();
		triggerLoadStateChange();

		if (didTriggerCallback)
		{
			if (Singleton<SimplePopupController>.HasInstance)
			{
				Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
					LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_TITLE"),
					LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_BODY"));
			}
		}
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	private void OnInterstitialShown()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.TrackAdWatch();
		Singleton<PlayerInfoScript>.Instance.SaveWP();

		interstitialLoadState = LoadingState.NONE;

		triggerLoadStateChange();
		triggerAdvertShowing(true);
	}

	private void OnInterstitialShowFailed(string reason)
	{
		interstitialLoadState = LoadingState.FAILED;
		LoadInterstitial();	// Try to load prep an ad for the next request.

		triggerLoadStateChange();

		if (Singleton<SimplePopupController>.HasInstance)
		{
			Singleton<SimplePopupController>.Instance.ShowMessageAfterTutorial(
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_TITLE"),
				LORNETIALocalization.Get("!!STORE_ADS_OFFER_ERROR_BODY"));
		}
		triggerAdvertShowing(false);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	private void OnInterstitialFinished()
	{
		LoadInterstitial(); //Always try to load next one.
        
		triggerAdvertShowing(false);
		Singleton<LORNETIAMusicController>.Instance.RestartMusic();
	}

	#endregion

	void OnLevelLoaded()
	{
		WaitForVideoReward(false);
		WaitForVideoLoad(false);
	}
}
