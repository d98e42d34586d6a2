/*
 * Drives the top bar of the home menu. Once the session is ready, each frame fills the currency,
 * level and XP fields from the player's save data, populating once and then refreshing. Currency
 * text is held back while the lock is set or a currency animation is running.
 * StopUpdatingCurrenciesForAnimation starts that pause, and PulseHardCurrency ends it after a
 * short delay, with a frame counter as a fallback. Click handlers open the more menu or the store
 * through the UI manager and bottom menu, and helpers map a MenuType to an icon sprite and a
 * localized label.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Controller of the top menu in the home menu.
/// </summary>
public class TopMenuController : Singleton<TopMenuController> {
	[SerializeField] private Text HardCurrency = null;
	[SerializeField] private Text SoftCurrency = null;
	public Image PlayerXpBar = null;
	public Text PlayerLevel = null;
	public Text PlayerXpCount = null;

	public bool isHeadingHome = false;

	/// <summary>
	/// While true, Update skips the currency text refresh; the safety tick below counts the frames
	/// spent in that state.
	/// </summary>
	private bool isAnimatingCurrency = false;
	private int isAnimatingCurrencySafetyTick = 0;

	public UITweenController PulseHardCurrencyTween = null;

	public UIToolTipController.Config TotalSCTipConfig = null;
	public UIToolTipController.Config TotalHCTipConfig = null;
    public GameObject TotalSCTipTarget = null;
    public GameObject TotalHCTipTarget = null;

    private TopMenuStatus mStatus;
    private bool mIsLockCurrency = false;

	private bool mPopulated = false;
	private bool mInTransition = false;

	public Sprite HomeSprite = null;
	public Sprite RosterSprite = null;
	public Sprite GachaSprite = null;
	public Sprite StoreSprite = null;
	public Sprite AllianceSprite = null;
	public Sprite MoreSprite = null;
	public Sprite InventorySprite = null;
	private enum TopMenuStatus {
		MailboxActive,
		BackbuttonActive
	}

	/// <summary>
	/// The setter acts only on a real change. On unlocking it writes the current totals at once, so
	/// the display catches up without waiting for Update.
	/// </summary>
	public bool isLockCurrency {
		get{
			return this.mIsLockCurrency;
		}
		set{
			if(this.mIsLockCurrency != value)
			{
				this.mIsLockCurrency = value;
				if(!this.mIsLockCurrency)
				{
					PlayerSaveData data = Singleton<PlayerInfoScript>.Instance.SaveData;
					//PlayerInfo update the values as is
					HardCurrency.text = UnityUtils.FormatTruncateLargeNum(data.ResourcesData.HardCurrency);
					SoftCurrency.text = UnityUtils.FormatTruncateLargeNum(data.ResourcesData.SoftCurrency);
				}
			}
		}
	}

	/// <summary>
	/// The totals are shown in the truncated form from FormatTruncateLargeNum; the tooltips further
	/// down show full numbers.
	/// </summary>
	private void UpdateCurrencies()
	{
		//We shouldn't update the values if we are locked
		if (!this.mIsLockCurrency)
		{
			PlayerSaveData data = Singleton<PlayerInfoScript>.Instance.SaveData;
			//PlayerInfo update the values as is
			HardCurrency.text = UnityUtils.FormatTruncateLargeNum(data.ResourcesData.HardCurrency);
			SoftCurrency.text = UnityUtils.FormatTruncateLargeNum(data.ResourcesData.SoftCurrency);			
		}
	}

	public void PopulatePlayerInfo()
	{
		PlayerSaveData data = Singleton<PlayerInfoScript>.Instance.SaveData;
		XPLevelData xpLevelData = data.PlayerData.RankXpLevelData;
		xpLevelData.PopulateUI(false, this.PlayerLevel, this.PlayerXpCount, null, PlayerXpBar);		
	}

	public void OnClickSettings()
	{
		// Because && binds tighter than ||, the IsMenuChanging check still applies when no UI
		// manager exists.
		if(Singleton<PlayerInfoScript>.Instance.StateData.ActiveTutorialState != null ||
		   (Singleton<UIManager>.HasInstance && (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0) ||
			Singleton<BottomMenuController>.Instance.IsMenuChanging))
		{
			return;
		}
		
		UIScreen.ScreenInfo screenInfo = new UIScreen.ScreenInfo();
		screenInfo.Add("MenuType", MenuType.More);
		Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_more_menu"), screenInfo);		
	}

	public void OnClickHome()
	{
		Singleton<BottomMenuController>.Instance.OnClickButton(MenuType.Main);
	}

	public void ShowStore(string storeTab)
	{
		if (Singleton<UIManager>.HasInstance)
		{
			if (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
			{
				return;
			}
		}

		// If the store is already on screen, only the tab changes and no new screen is pushed.
		if (Singleton<StoreMain>.Instance.IsShown())
		{
			Singleton<StoreMain>.Instance.OnClickTab(storeTab);
			return;
		}

		UIScreen.ScreenInfo storeScreenInfo = new UIScreen.ScreenInfo();
		// The parse ignores case, so "gems" matches a tab named Gems. A name that is not a TabType
		// member makes Enum.Parse throw ArgumentException.
		storeScreenInfo.Add("tab", (StoreMain.TabType)System.Enum.Parse(typeof(StoreMain.TabType), storeTab, true));
		Singleton<BottomMenuController>.Instance.OnClickButtonScreenInfo(MenuType.Store, storeScreenInfo, null);
	}

	private void PopulateIfReady()
	{
		if (this.mPopulated)
		{
			return;
		}
		// The flag is set before the work runs, so the first population happens only once.
		this.mPopulated = true;

		UpdateCurrencies();
		PopulatePlayerInfo();
		
	}

	private void Update () {

		// Nothing in the bar updates until the session reports ready.
		if(!Singleton<SessionManager>.Instance.IsReady())
		{
			return;
		}

		if (!this.mPopulated)
		{					
			PopulateIfReady();
		}
		
		// IsAnimatingCurrency also advances the safety counter, so it is called exactly once per
		// frame here.
		if (!IsAnimatingCurrency())
		{
			UpdateCurrencies();						
		}


		// Level and XP are refreshed every frame, whatever the currency lock or animation state.
		PopulatePlayerInfo();

		// Determine if chat is open or not
		if(!this.mInTransition)
		{
			bool isChatOpen = false;
			if(WLUIChatController.Instance != null)
			{
				//check if chat is open
				isChatOpen = WLUIChatController.Instance.IsChatOpen();
			}
			
			bool isStoreActive = false;
			if (Singleton<StoreMain>.HasInstance)
			{
				isStoreActive = Singleton<StoreMain>.Instance.IsStoreMenuActive();
			}
		}
	}

	private void TweenCallback()
	{
		this.mInTransition = false;
	}

	public void UpdateTopIconSprite(MenuType type) {

	}

	/// <summary>
	/// Types without a case, such as FightModal or Mailbox, fall back to HomeSprite. So does a
	/// mapped type whose sprite field is unassigned.
	/// </summary>
	public Sprite TopMenuIconSprite(MenuType type) {
		Sprite iconSprite = null;
		
		switch (type)
		{
		case MenuType.Main:
			iconSprite = HomeSprite;
			break;
		case MenuType.Roster:
			iconSprite = RosterSprite;
			break;
		case MenuType.Gacha:
			iconSprite = GachaSprite;
			break;
		case MenuType.Store:
			iconSprite = StoreSprite;
			break;
		case MenuType.Alliance:
			iconSprite = AllianceSprite;
			break;
		case MenuType.More:
			iconSprite = MoreSprite;
			break;
		case MenuType.Inventory:
			iconSprite = InventorySprite;
			break;
		default:
			break;
			
		}
		
		if (!iconSprite) 
		{
			iconSprite = HomeSprite;
		}
		
		return iconSprite;
	}

	/// <summary>
	/// The three mailbox types share the upper-cased mail title, No_Alliance reuses the alliance
	/// label, and any other type gets an empty string.
	/// </summary>
	public string TopMenuLabelValue(MenuType type) {
		switch (type)
		{
		case MenuType.Main:
			return LORNETIALocalization.Get("!!BUTTON_HOME");
		case MenuType.FightModal:
			return LORNETIALocalization.Get("!!BUTTON_FIGHT");
		case MenuType.Roster:
			return LORNETIALocalization.Get("!!BUTTON_ROSTER");
		case MenuType.Gacha:
			return LORNETIALocalization.Get("!!BUTTON_GACHA");
		case MenuType.Store:
			return LORNETIALocalization.Get("!!BUTTON_STORE");
		case MenuType.Alliance:
			return LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
		case MenuType.More:
			return LORNETIALocalization.Get("!!BUTTON_MORE");
		case MenuType.MailboxViewMessage:
		case MenuType.MailboxRewardEarned:
		case MenuType.Mailbox:
			return LORNETIALocalization.Get("!!MAIL_TITLE").ToUpper();
		case MenuType.No_Alliance:
			return LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
		case MenuType.Inventory:
			return LORNETIALocalization.Get("!!BUTTON_INVENTORY");
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Resetting the tick makes the 1000-frame fallback count from this call.
	/// </summary>
	public void StopUpdatingCurrenciesForAnimation()
	{
		this.isAnimatingCurrency = true;
		this.isAnimatingCurrencySafetyTick = 0;
	}
	
	private bool IsAnimatingCurrency()
	{
		if (this.isAnimatingCurrency)
		{
			this.isAnimatingCurrencySafetyTick ++;
			// The counter reaches 1001 on the 1001st call, which still returns true but clears the
			// flag, so the next frame refreshes the currencies again.
			if (this.isAnimatingCurrencySafetyTick > 1000) // "safety valve" :) If we have spent 1000 frames trying to animate currency.. we probably had to stop for some reason. 
			{
				this.isAnimatingCurrencySafetyTick = 0;
				this.isAnimatingCurrency = false;
			}

			return true;
		}
		return false;
	}

	public IEnumerator PulseHardCurrencySequence()
	{
		if (this.PulseHardCurrencyTween != null)
		{
			PulseHardCurrencyTween.Play();			
		}

		// The tween starts first, and the short wait lets it run before Update resumes writing the
		// currency text.
		yield return new WaitForSeconds(0.05f);
		this.isAnimatingCurrency = false;
	}

	public void PulseHardCurrency()
	{		
		StartCoroutine(PulseHardCurrencySequence()); // call this coroutine, so we can have a little frame delay. 
	}
	
	public void OnClickTotalSC()
	{
		// The "N0" format prints the full value with group separators, for example 1234567 becomes
		// "1,234,567" in an en-US culture.
		string sc = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency.ToString("N0");
		string text = LORNETIALocalization.Get("!!TOTAL_SC") + " " + sc;
		Singleton<UIToolTipController>.Instance.Show(TotalSCTipTarget, TotalSCTipConfig, text, 300);
	}

	public void OnClickTotalHC()
	{
		string hc = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency.ToString("N0");

		string text = LORNETIALocalization.Get("!!TOTAL_HC") + " " + hc;
		Singleton<UIToolTipController>.Instance.Show(TotalHCTipTarget, TotalHCTipConfig, text, 300);
	}
}
