using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The home screen (prefab frontEnd_main_menu_root), the bottom screen of the front end's stack,
/// pushed by BottomMenuController. Once the player's data is ready it fills its side-bar links
/// (isPopulated) and keeps them up to date as offers change, and it retries loading the rewarded
/// video its links wait for. It makes the server requests the game notices queue on entering the
/// front end (the cash contract check, the rules-based events and their progress), and shows the
/// daily reward once the home screen is on top of an idle stack.
/// </summary>
public class MainMenuController : UIScreen
{
	/// <summary>
	/// The side-bar link buttons at SidebarLinkLocation.Home and Home2.
	/// </summary>
	public SidebarLinkButton HomeLinkButton;
	public SidebarLinkButton HomeLinkButton2;

	/// <summary>
	/// Seconds between tries to load the rewarded video while a link waits for one.
	/// </summary>
	public float AdvertLoadRetrySeconds = 10f;

	/// <summary>
	/// Test switch: a cash contract's bag opens on the device (GrabBagModalScript) instead of
	/// being claimed from the server.
	/// </summary>
	public bool TestRevealContract;

	private Coroutine mAdvertLoadRetry;
	private bool mDailyRewardPending;

	/// <summary>
	/// The home screen on the stack, else any live one; null when there is none.
	/// </summary>
	public static MainMenuController Instance
	{
		get
		{
			if (Singleton<UIManager>.HasInstance)
			{
				MainMenuController home = Singleton<UIManager>.Instance.TryGetScreen<MainMenuController>();
				if (home != null)
				{
					return home;
				}
			}
			return FindObjectOfType<MainMenuController>();
		}
	}

	/// <summary>
	/// True once the home screen has been filled from the player's data.
	/// </summary>
	public bool isPopulated { get; private set; }

	public override void Setup()
	{
		base.Setup();
		SetupLink(HomeLinkButton);
		SetupLink(HomeLinkButton2);
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		TryPopulate();
		return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		base.OnFocus();
		if (isPopulated)
		{
			UpdateOffers(false);
		}
	}

	/// <summary>
	/// The home screen stays: back on it does nothing.
	/// </summary>
	public override void Back()
	{
	}

	private void Update()
	{
		if (!isPopulated)
		{
			TryPopulate();
		}
		if (isPopulated)
		{
			UpdateLink(HomeLinkButton);
			UpdateLink(HomeLinkButton2);
		}

		if (mDailyRewardPending && IsHomeOnTop() && !IsTutorialActive())
		{
			mDailyRewardPending = false;
			Singleton<GameNoticeManager>.Instance.ProcessDailyRewardNotices();
		}

		// The first-time tutorial's home-screen steps start here, in turn, once the home is idle.
		if (IsHomeOnTop() && !IsTutorialActive() && !Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			Singleton<TutorialController>.Instance.StartNextFrontEndStep();
		}
	}

	private void OnDisable()
	{
		// Deactivation stops the coroutine; the next request starts it again.
		mAdvertLoadRetry = null;
	}

	#region Server requests
	/// <summary>
	/// The request for the player's cash contract and its offers (the reply updates them), which
	/// calls back when done; null when hard-currency contracts are off.
	/// </summary>
	public TFServerOp CashContractCheck(Action callback)
	{
		if (!Singleton<UIManager>.Instance.HCContracts_Active)
		{
			return null;
		}
		return Multiplayer.Multiplayer.GetPlayerCashContractInfo(Singleton<SessionManager>.Instance.theSession, delegate(bool success, Dictionary<string, object> dict)
		{
			if (callback != null)
			{
				callback();
			}
		});
	}

	/// <summary>
	/// The request for the active rules-based events.
	/// </summary>
	public TFServerOp GetRBEEvents(MessageCallback callback)
	{
		return Multiplayer.Multiplayer.GetRulesBasedEvents(Singleton<SessionManager>.Instance.theSession, callback);
	}

	/// <summary>
	/// The request for the player's progress in the rules-based events.
	/// </summary>
	public TFServerOp GetRBEEventProgress(MessageCallback callback)
	{
		return Multiplayer.Multiplayer.GetRulesBasedEventsProgress(Singleton<SessionManager>.Instance.theSession, callback);
	}
	#endregion

	/// <summary>
	/// Shows the daily reward once the home screen is on top of an idle stack and no tutorial is
	/// running.
	/// </summary>
	public void StartDailyRewardSequence()
	{
		mDailyRewardPending = true;
	}

	/// <summary>
	/// Refills the side-bar links of the home screens after the offers changed; resetLinks makes
	/// each link take its data again even when it is unchanged.
	/// </summary>
	public void UpdateOffers(bool resetLinks)
	{
		// The game notices may reach a home made on demand; the home screen on the stack is
		// refreshed as well.
		foreach (MainMenuController home in FindObjectsOfType<MainMenuController>())
		{
			home.PopulateLinks(resetLinks);
		}
		if (!isActiveAndEnabled)
		{
			PopulateLinks(resetLinks);
		}
	}

	/// <summary>
	/// Retries loading the rewarded video every AdvertLoadRetrySeconds until one is ready; a retry
	/// already running is left alone.
	/// </summary>
	public void StartAdvertLoadRetryCoroutine()
	{
		if (mAdvertLoadRetry != null || !isActiveAndEnabled)
		{
			return;
		}
		mAdvertLoadRetry = StartCoroutine(AdvertLoadRetry());
	}

	private IEnumerator AdvertLoadRetry()
	{
		WPAdsManager ads = LORNETIASingleton<WPAdsManager>.Instance;
		while (ads != null && !ads.IsIncentivizedAvailable())
		{
			yield return new WaitForSeconds(AdvertLoadRetrySeconds);
			if (ads != null && !ads.isVideoLoading())
			{
				ads.LoadIncentivizedVideo(WPAdsPlacementType.Home);
			}
		}
		mAdvertLoadRetry = null;
	}

	private void TryPopulate()
	{
		if (isPopulated || !Singleton<PlayerInfoScript>.HasInstance || !Singleton<PlayerInfoScript>.Instance.IsReady())
		{
			return;
		}
		PopulateLinks(true);
		isPopulated = true;
	}

	private void PopulateLinks(bool resetLinks)
	{
		PopulateLink(HomeLinkButton, SidebarLinkLocation.Home, resetLinks);
		PopulateLink(HomeLinkButton2, SidebarLinkLocation.Home2, resetLinks);
	}

	/// <summary>
	/// Gives the link the first active link data of its place, or none.
	/// </summary>
	private static void PopulateLink(SidebarLinkButton link, SidebarLinkLocation location, bool reset)
	{
		if (link == null)
		{
			return;
		}
		if (reset)
		{
			link.ForceDataReset();
		}
		SidebarLinkData data = null;
		if (SidebarLinkDataManager.Instance != null)
		{
			List<SidebarLinkData> links = SidebarLinkDataManager.Instance.GetActiveLinks(location, SidebarLinkType.All);
			if (links != null && links.Count > 0)
			{
				data = links[0];
			}
		}
		link.Populate(data, location);
	}

	/// <summary>
	/// A link starts hidden and opens its link when clicked; an offer's link opens the offer's
	/// purchase modal instead, as the map's sidebar does (PVESidebarController).
	/// </summary>
	private static void SetupLink(SidebarLinkButton link)
	{
		if (link == null)
		{
			return;
		}
		if (link.button != null)
		{
			link.button.onClick.AddListener(delegate
			{
				if (link.data != null && link.data.Type == SidebarLinkType.Offer && !string.IsNullOrEmpty(link.data.OfferId))
				{
					Singleton<StoreMain>.Instance.OpenOfferModal(link.GetOfferID());
				}
				else
				{
					link.OpenUriLink();
				}
			});
		}
		if (link.ButtonParent != null)
		{
			link.ButtonParent.SetActive(false);
		}
	}

	private static void UpdateLink(SidebarLinkButton link)
	{
		if (link != null && link.ButtonParent != null)
		{
			link.Update();
		}
	}

	private static bool IsHomeOnTop()
	{
		if (!Singleton<UIManager>.HasInstance)
		{
			return false;
		}
		UIManager ui = Singleton<UIManager>.Instance;
		return ui.TopScreen() is MainMenuController && !ui.isScreenBusy && ui.QueueCount == 0;
	}

	private static bool IsTutorialActive()
	{
		return Singleton<PlayerInfoScript>.HasInstance && Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState != null;
	}
}
