using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The front end's bottom navigation. A menu button opens its menu: a menu that has a screen goes
/// back to the home screen and pushes that screen by its prefab short name through UIManager;
/// a menu without one is shown as its menu panel (MenuBaseScript) when the scene has it. A menu the
/// player has not unlocked yet says why in a popup instead. It also keeps the menu panels' tree
/// and history (current menu, back to the previous menu or to the layer above), shows and hides
/// the button bar, and flies map rewards (MapExperienceController) to their menu items. In the
/// front-end scene it pushes the home screen when it starts.
/// </summary>
public class BottomMenuController : Singleton<BottomMenuController>
{
	/// <summary>
	/// The bottom-menu items a map reward flies to.
	/// </summary>
	public enum MapExperienceType
	{
		FactionXP,
		Mail
	}

	/// <summary>
	/// A bottom-menu item a map reward flies to, with the tweens it plays as the reward arrives.
	/// </summary>
	[Serializable]
	public class MapExpMenuItem
	{
		public MapExperienceType Type;

		/// <summary>
		/// Where the reward flies to; the bottom menu's own position when left empty.
		/// </summary>
		public Transform Target;

		public UITweenController OpenTween;
		public UITweenController PulseTween;
		public UITweenController CloseTween;
	}

	/// <summary>
	/// What a menu waits for before it opens: the player's rank. A menu with no entry is always
	/// open.
	/// </summary>
	[Serializable]
	public class MenuUnlock
	{
		public MenuType Type;

		/// <summary>
		/// The player rank from which the menu opens.
		/// </summary>
		public int PlayerRank;

		/// <summary>
		/// Localization key of the locked message's body, in which "&lt;rank&gt;" is replaced by
		/// PlayerRank; the default key when empty.
		/// </summary>
		public string LockedMessageKey;

		/// <summary>
		/// Shown while the menu is locked (a lock on its button); may be left empty.
		/// </summary>
		public GameObject LockedIcon;
	}

	/// <summary>
	/// A menu and the screen it opens by prefab short name.
	/// </summary>
	private struct MenuScreen
	{
		public readonly MenuType Type;
		public readonly string ScreenName;

		public MenuScreen(MenuType type, string screenName)
		{
			Type = type;
			ScreenName = screenName;
		}
	}

	/// <summary>
	/// An entry of the menu history: a menu panel, or a menu's screen (bound once it is seen on top
	/// of the stack, and forgotten when it is destroyed).
	/// </summary>
	private class MenuEntry
	{
		public MenuType Type;

		/// <summary>
		/// The short name of the screen the menu opened; null for a menu panel.
		/// </summary>
		public string ScreenName;

		public UIScreen Screen;
		public bool Bound;
	}

	/// <summary>
	/// Prefab short name of the home screen (TopMenuTitleBarController.HomeScreenName).
	/// </summary>
	public const string HomeScreenName = "frontEnd_main_menu_root";

	/// <summary>
	/// The front end's scene (SceneFlowManager.Scene.FrontEnd), where the home screen is pushed on
	/// start.
	/// </summary>
	private const string FrontEndSceneName = "FrontEnd";

	/// <summary>
	/// Title of the locked-menu message.
	/// </summary>
	private const string LockedTitleKey = "!!LOCKED";

	/// <summary>
	/// Body of the locked-menu message when the menu's entry names none.
	/// </summary>
	private const string LockedMessageDefaultKey = "!!MENU_LOCKED_RANK";

	/// <summary>
	/// The screen each menu opens. Names come from src: the screens' prefabName constants
	/// (AllianceSearchController, AllianceCreateController, AllianceChooseLogoController), the
	/// pushes of the same menu elsewhere (TopMenuController, MoreMenuController,
	/// TourSelectController, FightCardSelectTile), the home screen's name in
	/// TopMenuTitleBarController, the screens the title bar ties to each hub, and the screen named
	/// after the menu (Roster_Move_Default, frontEnd_roster_move_default; Inventory,
	/// frontEnd_inventory_menu, InventoryMenuScript's screen), and the store named like its pack
	/// popup (frontEnd_store_pack_popup), which TopMenuController.ShowStore opens with screen
	/// values. The missions screen (MissionMainController) has no name in src: it is
	/// frontEnd_missions. Other menus whose screen src does not name (Mailbox, Poster,
	/// PVPLeaderboard, ...) are left out and open their menu panel.
	/// </summary>
	private static readonly MenuScreen[] sMenuScreens =
	{
		new MenuScreen(MenuType.Main, HomeScreenName),
		new MenuScreen(MenuType.Roster, "frontEnd_roster_default"),
		new MenuScreen(MenuType.Gacha, "frontEnd_gacha_main"),
		new MenuScreen(MenuType.Store, "frontEnd_store"),
		new MenuScreen(MenuType.Alliance, "frontEnd_allianceMain"),
		new MenuScreen(MenuType.More, "frontEnd_more_menu"),
		new MenuScreen(MenuType.Inventory, "frontEnd_inventory_menu"),
		new MenuScreen(MenuType.PVPHub, "frontEnd_pvp_hub"),
		new MenuScreen(MenuType.PVECircuitSelect, "frontEnd_circuit"),
		new MenuScreen(MenuType.PVECircuitSelect_Missions, "frontEnd_circuit"),
		new MenuScreen(MenuType.PVETourSelect, "frontEnd_tour_select"),
		new MenuScreen(MenuType.PVECylinderMap, "frontEnd_cylinder"),
		new MenuScreen(MenuType.FightCardHub, "frontEnd_fight_card_hub"),
		new MenuScreen(MenuType.Blocked_Users, "frontEnd_blocked_user"),
		new MenuScreen(MenuType.Roster_Default, "frontEnd_roster_default"),
		new MenuScreen(MenuType.Roster_SS, "frontEnd_roster_ss"),
		new MenuScreen(MenuType.Roster_Move_Default, "frontEnd_roster_move_default"),
		new MenuScreen(MenuType.Roster_Move_Equip, "frontEnd_roster_move_equip"),
		new MenuScreen(MenuType.Roster_Move_Upgrade, "frontEnd_roster_move_upgrade"),
		new MenuScreen(MenuType.Poster_Detail, "frontEnd_poster_detail"),
		new MenuScreen(MenuType.Alliance_Search, "frontEnd_allianceSearch"),
		new MenuScreen(MenuType.Alliance_Create, "frontEnd_allianceCreate"),
		new MenuScreen(MenuType.Alliance_ChooseLogo, "frontEnd_allianceChooseLogo"),
		new MenuScreen(MenuType.PVPOffensiveSS, "frontEnd_pvp_offensive"),
		new MenuScreen(MenuType.PVPLeaderboardReward, "frontEnd_pvp_leaderboard_rewards"),
		new MenuScreen(MenuType.PVPMilestoneReward, "frontEnd_pvp_milestone_rewards"),
		new MenuScreen(MenuType.RBEEvent_Detail, "frontEnd_rbe_event_details"),
		new MenuScreen(MenuType.Missions, "frontEnd_missions"),
	};

	/// <summary>
	/// The chat menus, for IsChatMenuActive.
	/// </summary>
	private static readonly MenuType[] sChatMenus =
	{
		MenuType.Chat,
		MenuType.Alliance_Chat,
		MenuType.Alliance_Chat_InBottomMenu,
		MenuType.Alliance_Chat_World_InBottomMenu,
		MenuType.Alliance_Chat_Alliance_InBottomMenu,
		MenuType.Alliance_Chat_Private_InBottomMenu,
		MenuType.Alliance_Chat_Room_InBottomMenu,
	};

	/// <summary>
	/// The menu panels of the scene; panels elsewhere (in pushed screens) are found when asked for.
	/// </summary>
	public MenuBaseScript[] Menus;

	/// <summary>
	/// What each menu waits for before it opens.
	/// </summary>
	public MenuUnlock[] MenuUnlocks;

	/// <summary>
	/// The object holding the menu buttons, shown and hidden with the bar.
	/// </summary>
	public GameObject ButtonsRoot;

	public UITweenController ShowButtonsTween;
	public UITweenController HideButtonsTween;

	public MapExpMenuItem[] MapExpMenuItems;

	/// <summary>
	/// The map reward that flies to a menu item, copied for each reward.
	/// </summary>
	public MapExperienceController MapExperiencePrefab;

	/// <summary>
	/// Where map rewards are placed; this object when left empty.
	/// </summary>
	public Transform MapExperienceRoot;

	/// <summary>
	/// Set by a screen that leaves by Back: at the next change of the top screen the current menu
	/// follows the screen then on top, and the menus recorded after that screen's menu are
	/// dropped. It clears itself then.
	/// </summary>
	public bool OverrideCurrentFocusedMenuForTopIcon;

	private readonly Dictionary<MenuType, MenuBaseScript> mMenus = new Dictionary<MenuType, MenuBaseScript>();
	private readonly List<MenuBaseScript> mActiveMenus = new List<MenuBaseScript>();
	private readonly List<MenuEntry> mHistory = new List<MenuEntry>();

	private UIScreen mLastTopScreen;
	private UIScreen mHomeScreen;
	private bool mHomeQueued;
	private bool mButtonsShown = true;
	private bool mHistorySuppressed;
	private int mMenuScanFrame = -1;

	public static BottomMenuController INST
	{
		get { return Instance; }
	}

	/// <summary>
	/// True while the button bar or a shown menu panel is still playing its show or hide tweens.
	/// </summary>
	public bool IsMenuChanging
	{
		get
		{
			if (IsPlaying(ShowButtonsTween) || IsPlaying(HideButtonsTween))
			{
				return true;
			}
			mActiveMenus.RemoveAll(menu => menu == null);
			foreach (MenuBaseScript menu in mActiveMenus)
			{
				if (AnyPlaying(menu.ShowTweens) || AnyPlaying(menu.HideTweens))
				{
					return true;
				}
			}
			return false;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (Menus != null)
		{
			foreach (MenuBaseScript menu in Menus)
			{
				RegisterMenu(menu);
			}
		}

		// Each menu button opens its menu.
		foreach (MenuButtonObject button in GetComponentsInChildren<MenuButtonObject>(true))
		{
			if (button.ButtonObject != null)
			{
				MenuType type = button.Type;
				button.ButtonObject.onClick.AddListener(delegate { OnClickButton(type); });
			}
		}
	}

	private void Start()
	{
		RefreshMenuUnlockStatus();

		// The front end opens on the home screen.
		if (gameObject.scene.name == FrontEndSceneName && !IsHomeOnStack())
		{
			QueueHomeScreen(Singleton<UIManager>.Instance);
		}
	}

	private void Update()
	{
		SyncWithScreens();
	}

	#region Menu buttons
	/// <summary>
	/// Opens the menu: see OnClickButtonScreenInfo.
	/// </summary>
	public void OnClickButton(MenuType type)
	{
		OnClickButtonScreenInfo(type, null, null);
	}

	/// <summary>
	/// Opens the menu of this name (a MenuType name, as UI events give it); other names are
	/// ignored.
	/// </summary>
	public void OnClickButton(string type)
	{
		MenuType menu;
		if (TryParseMenu(type, out menu))
		{
			OnClickButton(menu);
		}
	}

	/// <summary>
	/// Opens the menu with these screen values, pushing prefabShortName instead of the menu's own
	/// screen when one is given. A locked menu says why instead. Main goes back to the home screen;
	/// another menu with a screen goes back to the home screen and pushes its screen (its values
	/// get "MenuType" when they lack it); a menu without a screen shows its menu panel.
	/// </summary>
	public void OnClickButtonScreenInfo(MenuType type, UIScreen.ScreenInfo info, string prefabShortName)
	{
		if (!IsMenuUnlocked(type))
		{
			HandleOnClickLockedMenu(type);
			return;
		}

		SyncWithScreens();
		UIManager ui = Singleton<UIManager>.Instance;
		if (type == MenuType.Main)
		{
			GoHome(ui);
			return;
		}

		string screenName = !string.IsNullOrEmpty(prefabShortName) ? prefabShortName : GetScreenName(type);
		if (string.IsNullOrEmpty(screenName))
		{
			if (GetMenuBase(type) != null)
			{
				ShowSingleMenu(type);
			}
			else
			{
				Debug.LogWarning("BottomMenuController: menu " + type + " has no screen and no menu panel");
			}
			return;
		}

		// A second click on the menu that is already open, or still opening, does nothing.
		MenuEntry current = CurrentEntry();
		if (current != null && current.Type == type && current.ScreenName == screenName &&
			(!current.Bound || ui.TopScreen() == current.Screen))
		{
			return;
		}

		if (UIPrefabs.GetPrefab<UIScreen>(screenName) == null)
		{
			Debug.LogWarning("BottomMenuController: menu " + type + " opens " + screenName + ", which is not in the build");
			return;
		}

		if (info == null)
		{
			info = new UIScreen.ScreenInfo();
		}
		if (!info.KeyExists("MenuType"))
		{
			info.Add("MenuType", type);
		}

		LeaveMenusForHome();
		if (IsHomeOnStack())
		{
			ui.QueueHome();
		}
		else
		{
			QueueHomeScreen(ui);
		}
		ui.QueuePush(screenName, info);
		mHistory.Add(new MenuEntry { Type = type, ScreenName = screenName });
		ShowBottomMenuButtons();
	}

	/// <summary>
	/// Opens the alliance menu.
	/// </summary>
	public void OnClickAllianceMenu()
	{
		OnClickButton(MenuType.Alliance);
	}

	/// <summary>
	/// Pops every screen above the home screen (pushing it when it is missing) and hides the menu
	/// panels; the current menu is Main again.
	/// </summary>
	private void GoHome(UIManager ui)
	{
		LeaveMenusForHome();
		if (IsHomeOnStack())
		{
			UIScreen top = ui.TopScreen();
			if (top != mHomeScreen || ui.QueueCount > 0)
			{
				ui.QueueHome();
			}
		}
		else
		{
			QueueHomeScreen(ui);
		}
		ShowBottomMenuButtons();
	}

	/// <summary>
	/// Clears the stack and queues the push of the home screen.
	/// </summary>
	private void QueueHomeScreen(UIManager ui)
	{
		if (ui.TopScreen() != null)
		{
			ui.QueuePopToClearStack();
		}
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add("MenuType", MenuType.Main);
		ui.QueuePush(HomeScreenName, info);
		mHomeQueued = true;
		mHistory.Clear();
		mHistory.Add(new MenuEntry { Type = MenuType.Main, ScreenName = HomeScreenName });
	}

	/// <summary>
	/// Hides the shown menu panels and forgets the history above the home screen.
	/// </summary>
	private void LeaveMenusForHome()
	{
		foreach (MenuEntry entry in mHistory)
		{
			if (entry.ScreenName == null && entry.Type != MenuType.Main)
			{
				MenuBaseScript menu = GetMenuBase(entry.Type);
				if (menu != null && menu.IsActive)
				{
					menu.Hide();
					mActiveMenus.Remove(menu);
				}
			}
		}
		int home = mHistory.FindIndex(entry => entry.Type == MenuType.Main);
		if (home >= 0)
		{
			mHistory.RemoveRange(home + 1, mHistory.Count - home - 1);
		}
		else
		{
			mHistory.Clear();
		}
	}

	private bool IsHomeOnStack()
	{
		return mHomeScreen != null || mHomeQueued;
	}

	private static string GetScreenName(MenuType type)
	{
		foreach (MenuScreen route in sMenuScreens)
		{
			if (route.Type == type)
			{
				return route.ScreenName;
			}
		}
		return null;
	}
	#endregion

	#region Locks
	/// <summary>
	/// True when the player may open the menu: it has no unlock entry, or the player has reached
	/// its rank.
	/// </summary>
	public bool IsMenuUnlocked(MenuType type)
	{
		MenuUnlock unlock = GetUnlock(type);
		return unlock == null || GetPlayerRank() >= unlock.PlayerRank;
	}

	/// <summary>
	/// Says in a popup why the menu is locked (the rank it opens at).
	/// </summary>
	public void HandleOnClickLockedMenu(MenuType type)
	{
		MenuUnlock unlock = GetUnlock(type);
		string key = unlock != null && !string.IsNullOrEmpty(unlock.LockedMessageKey) ? unlock.LockedMessageKey : LockedMessageDefaultKey;
		string rank = unlock != null ? unlock.PlayerRank.ToString() : string.Empty;
		string title = LORNETIALocalization.Get(LockedTitleKey);
		string body = LORNETIALocalization.Get(key).Replace("<rank>", rank);
		SimplePopupController.Instance.ShowMessage(title, body);
	}

	/// <summary>
	/// Shows or hides each menu's lock after the player's rank has changed.
	/// </summary>
	public void RefreshMenuUnlockStatus()
	{
		if (MenuUnlocks == null)
		{
			return;
		}
		foreach (MenuUnlock unlock in MenuUnlocks)
		{
			if (unlock != null && unlock.LockedIcon != null)
			{
				unlock.LockedIcon.SetActive(!IsMenuUnlocked(unlock.Type));
			}
		}
	}

	private MenuUnlock GetUnlock(MenuType type)
	{
		if (MenuUnlocks != null)
		{
			foreach (MenuUnlock unlock in MenuUnlocks)
			{
				if (unlock != null && unlock.Type == type)
				{
					return unlock;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The player's rank; 0 until the player's data is ready.
	/// </summary>
	private static int GetPlayerRank()
	{
		if (!Singleton<PlayerInfoScript>.HasInstance || !Singleton<PlayerInfoScript>.Instance.IsReady())
		{
			return 0;
		}
		return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetPlayerRank();
	}
	#endregion

	#region Menu panels
	/// <summary>
	/// The menu panel of this type: one listed in Menus or found among the live ones; null when
	/// there is none.
	/// </summary>
	public MenuBaseScript GetMenuBase(MenuType type)
	{
		MenuBaseScript menu;
		if (mMenus.TryGetValue(type, out menu))
		{
			if (menu != null)
			{
				return menu;
			}
			mMenus.Remove(type);
		}

		// Menu panels inside pushed screens come and go: look for them once a frame at most.
		if (mMenuScanFrame != Time.frameCount)
		{
			mMenuScanFrame = Time.frameCount;
			foreach (MenuBaseScript found in FindObjectsOfType<MenuBaseScript>())
			{
				RegisterMenu(found);
			}
			if (mMenus.TryGetValue(type, out menu) && menu != null)
			{
				return menu;
			}
		}
		return null;
	}

	private void RegisterMenu(MenuBaseScript menu)
	{
		if (menu == null)
		{
			return;
		}
		MenuBaseScript known;
		if (!mMenus.TryGetValue(menu.MenuType, out known) || known == null)
		{
			mMenus[menu.MenuType] = menu;
		}
	}

	/// <summary>
	/// Shows the menu panel at its own layer, first hiding the current menu panel when
	/// hideCurrentMenu is set; forceTween replays its show tweens even when it is already shown.
	/// </summary>
	public void ShowSingleMenu(MenuType type, bool hideCurrentMenu = true, bool forceTween = false)
	{
		MenuBaseScript menu = GetMenuBase(type);
		if (menu == null)
		{
			Debug.LogWarning("BottomMenuController: no menu panel " + type);
			return;
		}

		if (hideCurrentMenu)
		{
			MenuEntry current = CurrentEntry();
			MenuBaseScript shown = current != null && current.ScreenName == null ? GetMenuBase(current.Type) : null;
			if (shown != null && shown != menu && shown.IsActive)
			{
				shown.Hide();
				mActiveMenus.Remove(shown);
			}
		}

		if (forceTween)
		{
			menu.ShowMenuWithLayerDepthForceTween(0);
		}
		else
		{
			menu.ShowMenuWithLayerDepth(0);
		}
	}

	/// <summary>
	/// ShowSingleMenu by MenuType name; other names are ignored.
	/// </summary>
	public void ShowSingleMenu(string type, bool hideCurrentMenu = true, bool forceTween = false)
	{
		MenuType menu;
		if (TryParseMenu(type, out menu))
		{
			ShowSingleMenu(menu, hideCurrentMenu, forceTween);
		}
	}

	/// <summary>
	/// Shows the menu panel over the current one, which stays shown beneath it.
	/// </summary>
	public void ShowSingleMenuOverlapOnExistingMenu(MenuType type)
	{
		ShowSingleMenu(type, false, false);
	}

	/// <summary>
	/// Shows the tab menu of this name, hiding the other tabs of its parent.
	/// </summary>
	public void ShowTabMenu(string type)
	{
		MenuType tab;
		if (TryParseMenu(type, out tab))
		{
			MenuBaseScript menu = GetMenuBase(tab);
			if (menu != null)
			{
				menu.ShowTabMenu();
			}
		}
	}

	/// <summary>
	/// Shows the menu panel of this name on its own: the shown menus stay, and the menu history
	/// does not record it.
	/// </summary>
	public void ShowIndependentMenu(string type)
	{
		MenuType independent;
		if (!TryParseMenu(type, out independent))
		{
			return;
		}
		MenuBaseScript menu = GetMenuBase(independent);
		if (menu == null)
		{
			return;
		}
		mHistorySuppressed = true;
		try
		{
			menu.ShowMenuWithLayerDepth(0);
		}
		finally
		{
			mHistorySuppressed = false;
		}
	}

	/// <summary>
	/// Hides the menu panel and drops it from the history.
	/// </summary>
	public void HideMenu(MenuType type)
	{
		MenuBaseScript menu = GetMenuBase(type);
		if (menu != null)
		{
			menu.Hide();
			mActiveMenus.Remove(menu);
		}
		mHistory.RemoveAll(entry => entry.ScreenName == null && entry.Type == type);
	}

	/// <summary>
	/// HideMenu by MenuType name; other names are ignored.
	/// </summary>
	public void HideMenu(string type)
	{
		MenuType menu;
		if (TryParseMenu(type, out menu))
		{
			HideMenu(menu);
		}
	}

	/// <summary>
	/// Notes a menu panel that is playing its show tweens (IsMenuChanging).
	/// </summary>
	public void AddMenuToActiveMenuList(MenuBaseScript menu)
	{
		if (menu != null && !mActiveMenus.Contains(menu))
		{
			mActiveMenus.Add(menu);
		}
	}

	/// <summary>
	/// True while a chat menu panel is shown.
	/// </summary>
	public bool IsChatMenuActive()
	{
		foreach (MenuType type in sChatMenus)
		{
			MenuBaseScript menu = GetMenuBase(type);
			if (menu != null && menu.IsActive)
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	#region History
	/// <summary>
	/// The menu the player is in: the last one opened that is still shown, Main on the home screen.
	/// </summary>
	public MenuType GetCurrentMenu()
	{
		SyncWithScreens();
		MenuEntry current = CurrentEntry();
		return current != null ? current.Type : MenuType.Main;
	}

	/// <summary>
	/// Records the shown menu panel as the current menu. A menu already in the history becomes
	/// current again and the ones after it are forgotten; a tab replaces its sibling tab before
	/// it, and replaceCurrent replaces the current menu panel.
	/// </summary>
	public void SetMenuHistory(MenuBaseScript menu, bool replaceCurrent)
	{
		if (menu != null)
		{
			RecordMenu(menu.MenuType, menu, replaceCurrent);
		}
	}

	/// <summary>
	/// Records the menu as the current menu (see SetMenuHistory).
	/// </summary>
	public void SetMenuHistory(MenuType type)
	{
		if (type != MenuType.None)
		{
			RecordMenu(type, GetMenuBase(type), false);
		}
	}

	/// <summary>
	/// Goes up one layer of the menu tree: the current menu panel (with its tab's parent, for a
	/// tab) is hidden and its parent shown. Without a parent it goes back to the previous menu.
	/// </summary>
	public void BackToAboveLayerMenu()
	{
		SyncWithScreens();
		MenuEntry current = CurrentEntry();
		MenuBaseScript menu = current != null && current.ScreenName == null ? GetMenuBase(current.Type) : null;
		if (menu != null)
		{
			MenuBaseScript layer = menu;
			if (menu.IsTabMenu)
			{
				MenuBaseScript tabParent = GetMenuBase(menu.MenuParent);
				if (tabParent != null)
				{
					layer = tabParent;
				}
			}

			MenuBaseScript above = layer.MenuParent != MenuType.None ? GetMenuBase(layer.MenuParent) : null;
			if (above != null && above != layer)
			{
				layer.Hide();
				mActiveMenus.Remove(layer);
				mActiveMenus.Remove(menu);
				ForgetFrom(layer.MenuType, current);

				if (above.IsActive)
				{
					RecordMenu(above.MenuType, above, false);
				}
				else
				{
					above.ShowMenuWithLayerDepth(0);
				}
				if (above.MenuType == MenuType.Main)
				{
					ShowBottomMenuButtons();
				}
				return;
			}
		}
		BackToPreviousMenu();
	}

	/// <summary>
	/// Leaves the current menu (hiding its panel, or closing its screen) and goes back to the one
	/// before it. Nothing happens on the home screen.
	/// </summary>
	public void BackToPreviousMenu()
	{
		SyncWithScreens();
		MenuEntry current = CurrentEntry();
		if (current == null || (mHistory.Count == 1 && current.Type == MenuType.Main))
		{
			return;
		}
		mHistory.RemoveAt(mHistory.Count - 1);

		if (current.ScreenName != null)
		{
			if (current.Bound && current.Screen != null)
			{
				current.Screen.CloseScreen();
			}
		}
		else
		{
			MenuBaseScript menu = GetMenuBase(current.Type);
			if (menu != null)
			{
				menu.Hide();
				mActiveMenus.Remove(menu);
			}
		}

		MenuEntry previous = CurrentEntry();
		if (previous == null)
		{
			return;
		}
		if (previous.ScreenName == null)
		{
			MenuBaseScript menu = GetMenuBase(previous.Type);
			if (menu != null && !menu.IsActive)
			{
				menu.ShowMenuWithLayerDepth(0);
			}
		}
		if (previous.Type == MenuType.Main)
		{
			ShowBottomMenuButtons();
		}
	}

	private void RecordMenu(MenuType type, MenuBaseScript menu, bool replaceCurrent)
	{
		if (mHistorySuppressed)
		{
			return;
		}

		int index = mHistory.FindLastIndex(entry => entry.Type == type);
		if (index >= 0)
		{
			mHistory.RemoveRange(index + 1, mHistory.Count - index - 1);
			return;
		}

		MenuEntry current = CurrentEntry();
		bool replace = false;
		if (current != null && current.ScreenName == null)
		{
			if (replaceCurrent)
			{
				replace = true;
			}
			else if (menu != null && menu.IsTabMenu)
			{
				MenuBaseScript currentMenu = GetMenuBase(current.Type);
				replace = currentMenu != null && currentMenu.IsTabMenu && currentMenu.MenuParent == menu.MenuParent;
			}
		}

		MenuEntry recorded = new MenuEntry { Type = type };
		if (replace)
		{
			mHistory[mHistory.Count - 1] = recorded;
		}
		else
		{
			mHistory.Add(recorded);
		}
	}

	/// <summary>
	/// Drops the last entry of this menu and every entry after it; only the given entry when the
	/// menu is not in the history.
	/// </summary>
	private void ForgetFrom(MenuType type, MenuEntry fallback)
	{
		int index = mHistory.FindLastIndex(entry => entry.Type == type);
		if (index >= 0)
		{
			mHistory.RemoveRange(index, mHistory.Count - index);
		}
		else
		{
			mHistory.Remove(fallback);
		}
	}

	private MenuEntry CurrentEntry()
	{
		return mHistory.Count > 0 ? mHistory[mHistory.Count - 1] : null;
	}

	/// <summary>
	/// Follows the screen stack: menus whose screens were destroyed are forgotten, a menu's screen
	/// is bound when it reaches the top, a screen that some menu opens becomes the current menu
	/// when it comes on top, and the home screen on top makes Main current and shows the bar.
	/// </summary>
	private void SyncWithScreens()
	{
		if (!Singleton<UIManager>.HasInstance)
		{
			return;
		}
		UIManager ui = Singleton<UIManager>.Instance;

		mHistory.RemoveAll(entry => entry.Bound && entry.Screen == null);

		UIScreen top = ui.TopScreen();
		if (top != mLastTopScreen)
		{
			mLastTopScreen = top;
			if (top != null)
			{
				OnTopScreenChanged(top);
			}
		}

		// The home screen may be covered in the frame it arrives.
		UIScreen under = ui.UnderTopScreen();
		if (mHomeScreen == null && under != null && under.m_PrefabShortName == HomeScreenName)
		{
			mHomeScreen = under;
			mHomeQueued = false;
		}

		if (!ui.isScreenBusy && ui.QueueCount == 0)
		{
			// A push that never reached the stack is forgotten.
			string topName = top != null ? top.m_PrefabShortName : null;
			mHistory.RemoveAll(entry => entry.ScreenName != null && !entry.Bound && entry.ScreenName != topName);
			mHomeQueued = false;
		}
	}

	private void OnTopScreenChanged(UIScreen top)
	{
		string name = top.m_PrefabShortName;
		if (name == HomeScreenName)
		{
			mHomeScreen = top;
			mHomeQueued = false;
			int home = mHistory.FindIndex(entry => entry.Type == MenuType.Main);
			if (home >= 0)
			{
				mHistory.RemoveRange(home + 1, mHistory.Count - home - 1);
				mHistory[home].ScreenName = HomeScreenName;
			}
			else
			{
				mHistory.Clear();
				mHistory.Add(new MenuEntry { Type = MenuType.Main, ScreenName = HomeScreenName });
				home = 0;
			}
			mHistory[home].Screen = top;
			mHistory[home].Bound = true;
			OverrideCurrentFocusedMenuForTopIcon = false;
			ShowBottomMenuButtons();
			return;
		}

		int index = mHistory.FindLastIndex(entry => entry.Bound && entry.Screen == top);
		if (index < 0)
		{
			index = mHistory.FindLastIndex(entry => !entry.Bound && entry.ScreenName == name);
			if (index >= 0)
			{
				mHistory[index].Screen = top;
				mHistory[index].Bound = true;
			}
		}
		if (index < 0)
		{
			MenuType type;
			if (TryGetMenuOfScreen(name, out type))
			{
				mHistory.Add(new MenuEntry { Type = type, ScreenName = name, Screen = top, Bound = true });
			}
		}
		else if (OverrideCurrentFocusedMenuForTopIcon)
		{
			mHistory.RemoveRange(index + 1, mHistory.Count - index - 1);
		}
		OverrideCurrentFocusedMenuForTopIcon = false;
	}

	/// <summary>
	/// The menu that opens this screen: the current menu when it does, else the first one.
	/// </summary>
	private bool TryGetMenuOfScreen(string screenName, out MenuType type)
	{
		type = MenuType.None;
		if (string.IsNullOrEmpty(screenName))
		{
			return false;
		}
		MenuEntry current = CurrentEntry();
		if (current != null && GetScreenName(current.Type) == screenName)
		{
			type = current.Type;
			return true;
		}
		foreach (MenuScreen route in sMenuScreens)
		{
			if (route.ScreenName == screenName)
			{
				type = route.Type;
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Button bar
	/// <summary>
	/// Brings the button bar back if it is hidden.
	/// </summary>
	public void ShowBottomMenuButtons()
	{
		if (mButtonsShown)
		{
			return;
		}
		mButtonsShown = true;
		if (ButtonsRoot != null)
		{
			ButtonsRoot.SetActive(true);
		}
		if (ShowButtonsTween != null)
		{
			ShowButtonsTween.Play();
		}
		RefreshMenuUnlockStatus();
	}

	/// <summary>
	/// Hides the button bar if it is shown (for a menu that covers it).
	/// </summary>
	public void HideMenuIfShowing()
	{
		if (!mButtonsShown)
		{
			return;
		}
		mButtonsShown = false;
		if (HideButtonsTween != null)
		{
			HideButtonsTween.PlayWithCallback(delegate
			{
				if (!mButtonsShown && ButtonsRoot != null)
				{
					ButtonsRoot.SetActive(false);
				}
			});
		}
		else if (ButtonsRoot != null)
		{
			ButtonsRoot.SetActive(false);
		}
	}
	#endregion

	#region Map rewards
	/// <summary>
	/// Starts a map reward that waits, pops in and flies to its menu item (hard currency to Mail,
	/// faction XP to FactionXP).
	/// </summary>
	public void CreateMapExpPresentation(float wait, int amount, MapExperienceController.RewardType rewardType)
	{
		if (MapExperiencePrefab == null)
		{
			Debug.LogWarning("BottomMenuController: no map reward to present");
			return;
		}
		Transform parent = MapExperienceRoot != null ? MapExperienceRoot : transform;
		MapExperienceController reward = Instantiate(MapExperiencePrefab, parent, false);
		reward.gameObject.SetActive(true);
		reward.Populate(wait, amount, rewardType);
	}

	/// <summary>
	/// A popup's close callback: presents a hard-currency reward (its amount not shown) while the
	/// bottom menu is on screen, and does nothing otherwise.
	/// </summary>
	public void CreateMapExpPresentationHardCurrency()
	{
		if (isActiveAndEnabled)
		{
			CreateMapExpPresentation(0f, 0, MapExperienceController.RewardType.HardCurrency);
		}
	}

	public void OpenMapExpMenuItem(MapExperienceType type)
	{
		PlayMapExpTween(type, 0);
	}

	public void PulseMapExpMenuItem(MapExperienceType type)
	{
		PlayMapExpTween(type, 1);
	}

	public void CloseMapExpMenuItem(MapExperienceType type)
	{
		PlayMapExpTween(type, 2);
	}

	/// <summary>
	/// Where a reward for this menu item flies to, in world space.
	/// </summary>
	public Vector3 GetMapExpMenuItemPosition(MapExperienceType type)
	{
		MapExpMenuItem item = GetMapExpMenuItem(type);
		return item != null && item.Target != null ? item.Target.position : transform.position;
	}

	/// <summary>
	/// Plays the item's open (0), pulse (1) or close (2) tween.
	/// </summary>
	private void PlayMapExpTween(MapExperienceType type, int step)
	{
		MapExpMenuItem item = GetMapExpMenuItem(type);
		if (item == null)
		{
			return;
		}
		UITweenController tween = step == 0 ? item.OpenTween : step == 1 ? item.PulseTween : item.CloseTween;
		if (tween != null)
		{
			tween.Play();
		}
	}

	private MapExpMenuItem GetMapExpMenuItem(MapExperienceType type)
	{
		if (MapExpMenuItems != null)
		{
			foreach (MapExpMenuItem item in MapExpMenuItems)
			{
				if (item != null && item.Type == type)
				{
					return item;
				}
			}
		}
		return null;
	}
	#endregion

	/// <summary>
	/// A MenuType by name; false for null, empty or unknown names.
	/// </summary>
	private static bool TryParseMenu(string name, out MenuType type)
	{
		type = MenuType.None;
		if (string.IsNullOrEmpty(name) || !Enum.IsDefined(typeof(MenuType), name))
		{
			return false;
		}
		type = (MenuType)Enum.Parse(typeof(MenuType), name);
		return true;
	}

	private static bool IsPlaying(UITweenController tween)
	{
		return tween != null && tween.AnyTweenPlaying();
	}

	private static bool AnyPlaying(UITweenController[] tweens)
	{
		if (tweens != null)
		{
			foreach (UITweenController tween in tweens)
			{
				if (IsPlaying(tween))
				{
					return true;
				}
			}
		}
		return false;
	}
}
