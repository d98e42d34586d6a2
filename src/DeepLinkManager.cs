using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Takes the player to a place in the front end: the place a battle returns to (a PvE league's
/// map, the PvP hub), a menu asked for from outside the front end, or the target of a deep link
/// (the game's URL scheme and an action, such as "dat.Action.alliance" or "loot/event"). The jump runs once
/// the front end's menus are up, over a dark panel if asked, and JumpActive is set while it runs.
/// A link that comes from outside the game while the front end is not up is kept
/// (CachedTargetURI) and followed when it is.
/// </summary>
public class DeepLinkManager : Singleton<DeepLinkManager>
{
	private enum Target
	{
		None,
		PvELeague,
		Menu
	}

	/// <summary>
	/// How long a jump waits for the front end's menus before it gives up, in seconds.
	/// </summary>
	private const float MENU_WAIT_SECONDS = 30f;

	private const string ACTION_PREFIX = "dat.action.";

	/// <summary>
	/// A deep link waiting for the front end; null when none is.
	/// </summary>
	public static Uri CachedTargetURI { get; private set; }

	/// <summary>
	/// Set while a jump is running.
	/// </summary>
	public bool JumpActive { get; private set; }

	/// <summary>
	/// Set by a jump into the faction home that should not start the heal request tutorial; the
	/// faction home clears it.
	/// </summary>
	public bool mShouldSkipFactionHealTutorial;

	private Target m_Target = Target.None;
	private MenuType m_TargetMenu = MenuType.None;
	private LeagueData m_TargetLeague;

	/// <summary>
	/// A quest whose prep screen opens over its league's map; null for the map alone.
	/// </summary>
	private QuestData m_TargetQuest;

	protected override void Awake()
	{
		base.Awake();
		if (KeepOnlyFirst())
		{
			// A push notification's deep link is followed as any link from outside the game.
			Cymetec.UrbanAirship.UrbanAirship.Instance.OnDeepLinkRequested += delegate(Uri uri) { HandleOnDeepLinkRequested(uri); };
		}
	}

	private void Update()
	{
		// A kept link is followed once the front end's menus are up and no jump is running.
		if (CachedTargetURI != null && !JumpActive && IsFrontEndUp())
		{
			Uri uri = CachedTargetURI;
			CachedTargetURI = null;
			HandleOnDeepLinkRequested(uri);
		}

		// Back from a battle, the front end goes where the battle was started from, once.
		SceneFlowManager sceneFlow = LORNETIASingleton<SceneFlowManager>.Instance;
		if (sceneFlow.GetReturnLocation() != SceneFlowManager.ReturnLocation.NotSet && !JumpActive && IsFrontEndUp())
		{
			SceneFlowManager.ReturnLocation location = sceneFlow.GetReturnLocation();
			sceneFlow.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
			JumpToReturnLocation(location);
		}
	}

	/// <summary>
	/// Jumps to a place a battle returns to: the map of the league of the quest last played (and
	/// for PVEPrep that quest's prep screen, for FightCardHub the fight card hub), the league select
	/// where the tutorial's backstage steps go on, the PvP hub, the loot or the roster menu. The
	/// home screen (MainMenu) needs no jump.
	/// </summary>
	private void JumpToReturnLocation(SceneFlowManager.ReturnLocation location)
	{
		SceneFlowManager sceneFlow = LORNETIASingleton<SceneFlowManager>.Instance;
		switch (location)
		{
			case SceneFlowManager.ReturnLocation.Map:
			case SceneFlowManager.ReturnLocation.PVEPrep:
			case SceneFlowManager.ReturnLocation.FightCardHub:
				string questID = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest;
				QuestData quest = QuestDataManager.Instance.GetDataWithDifficulty(questID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
				if (quest == null || quest.League == null)
				{
					return;
				}
				JumpToPvELeague(quest.League, questID);
				m_TargetQuest = location == SceneFlowManager.ReturnLocation.PVEPrep ? quest : null;
				if (location == SceneFlowManager.ReturnLocation.FightCardHub)
				{
					sceneFlow.SetDeepLinkJumpLocation(location);
				}
				break;
			case SceneFlowManager.ReturnLocation.Map_FTUE_Backstage3:
			case SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4:
				SetMenuTarget(MenuType.PVELeague);
				break;
			case SceneFlowManager.ReturnLocation.Pvp:
			case SceneFlowManager.ReturnLocation.PVPMain:
				JumpToPvPTournament();
				break;
			case SceneFlowManager.ReturnLocation.GachaMain:
				SetMenuTarget(MenuType.Gacha);
				break;
			case SceneFlowManager.ReturnLocation.Roster:
				SetMenuTarget(MenuType.Roster);
				break;
			default:
				return;
		}
		StartDeepLinkJump();
	}

	/// <summary>
	/// The next jump goes to the map of this PvE league (the map shows the quest the player last
	/// played, questID after a battle).
	/// </summary>
	public void JumpToPvELeague(LeagueData league, string questID)
	{
		m_Target = Target.PvELeague;
		m_TargetLeague = league;
		m_TargetQuest = null;
	}

	/// <summary>
	/// The next jump goes to the PvP hub.
	/// </summary>
	public void JumpToPvPTournament()
	{
		SetMenuTarget(MenuType.PVPHub);
	}

	/// <summary>
	/// Starts the jump to the place set last (the home screen when none is), over a dark panel
	/// unless useDarkPanel is false. The dark panel is taken down when the jump ends.
	/// </summary>
	public void StartDeepLinkJump(bool useDarkPanel = true)
	{
		JumpActive = true;
		if (useDarkPanel)
		{
			Singleton<ICWaitIndicator>.Instance.ShowDarkPanelWithoutInputlock();
		}
		StartCoroutine(JumpRoutine());
	}

	/// <summary>
	/// Goes to a menu from where the bottom menu is not up: with loadFrontEnd the front end is
	/// loaded first when it is not the scene.
	/// </summary>
	public void StartMenuTransition(MenuType menu, bool loadFrontEnd)
	{
		SetMenuTarget(menu);
		SceneFlowManager sceneFlow = LORNETIASingleton<SceneFlowManager>.Instance;
		if (loadFrontEnd && !sceneFlow.InFrontEnd())
		{
			sceneFlow.LoadFrontEndScene();
		}
		StartDeepLinkJump();
	}

	/// <summary>
	/// Follows a deep link. Its action (the host, after "dat.Action.") is "alliance", "loot" or
	/// "grabbag" (the loot menu), or the name of a menu (MenuType). While the front end is not up,
	/// a link from outside the game is kept for later and one from the game's own screens
	/// (fromGame) is dropped.
	/// </summary>
	public void HandleOnDeepLinkRequested(Uri uri, bool fromGame = false)
	{
		if (uri == null)
		{
			return;
		}

		MenuType menu = GetLinkMenu(uri);
		if (menu == MenuType.None)
		{
			Debug.LogWarning("DeepLinkManager: no place for link " + uri);
			return;
		}

		if (JumpActive || !IsFrontEndUp())
		{
			if (!fromGame)
			{
				CachedTargetURI = uri;
			}
			return;
		}

		SetMenuTarget(menu);
		StartDeepLinkJump(false);
	}

	private void SetMenuTarget(MenuType menu)
	{
		m_Target = Target.Menu;
		m_TargetMenu = menu;
		m_TargetLeague = null;
		m_TargetQuest = null;
	}

	private static bool IsFrontEndUp()
	{
		return LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd() && Singleton<BottomMenuController>.HasInstance;
	}

	private static MenuType GetLinkMenu(Uri uri)
	{
		string action = uri.Host.ToLowerInvariant();
		if (action.StartsWith(ACTION_PREFIX))
		{
			action = action.Substring(ACTION_PREFIX.Length);
		}

		switch (action)
		{
			case "alliance":
				return MenuType.Alliance;
			case "loot":
			case "grabbag":
				return MenuType.Gacha;
		}

		MenuType menu;
		if (Enum.TryParse<MenuType>(action, true, out menu))
		{
			return menu;
		}
		return MenuType.None;
	}

	private IEnumerator JumpRoutine()
	{
		float waited = 0f;
		while (!IsFrontEndUp() && waited < MENU_WAIT_SECONDS)
		{
			waited += Time.deltaTime;
			yield return null;
		}

		if (IsFrontEndUp())
		{
			BottomMenuController bottomMenu = Singleton<BottomMenuController>.Instance;
			switch (m_Target)
			{
				case Target.PvELeague:
					UIManager ui = Singleton<UIManager>.Instance;
					WaitUntil screensUp = new WaitUntil(() => !ui.isScreenBusy && ui.QueueCount == 0);
					if (m_TargetLeague != null)
					{
						// A circuit's league: its map over the circuit select and its tours, as the
						// player's own way (its menu, the circuit's tile, the tour's tile) leaves it.
						MenuType circuits = PVECircuitSelectController.GetMode(m_TargetLeague);
						PVECircuitSelectController circuitSelect = null;
						if (circuits != MenuType.None)
						{
							bottomMenu.OnClickButton(circuits);
							yield return screensUp;
							circuitSelect = ui.TryGetScreen<PVECircuitSelectController>();
						}
						if (circuitSelect != null && circuitSelect.OpenCircuitOf(m_TargetLeague))
						{
							yield return screensUp;
							ui.TryGetScreen<TourSelectController>().SetTourSelected(m_TargetLeague.ID);
							TourSelectController.ProceedToCylinderMap(m_TargetLeague, MenuType.PVETourSelect);
						}
						else
						{
							UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
							info.Add("League", m_TargetLeague);
							bottomMenu.OnClickButtonScreenInfo(MenuType.PVECylinderMap, info, null);
						}
					}
					if (m_TargetQuest != null)
					{
						// The quest's prep screen, as its map node opens it once the map (and the
						// sidebar it shows) is up.
						yield return screensUp;
						Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(m_TargetQuest, m_TargetLeague);
						UIScreen.ScreenInfo prep = new UIScreen.ScreenInfo();
						prep.Add("isPVE", true);
						prep.Add("Quest", m_TargetQuest);
						Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_event"), prep);
					}
					break;
				case Target.Menu:
					bottomMenu.OnClickButton(m_TargetMenu);
					break;
			}

			// The screen past the menu that the jump was asked to open.
			switch (LORNETIASingleton<SceneFlowManager>.Instance.TakeDeepLinkJumpLocation())
			{
				case SceneFlowManager.ReturnLocation.PvpPreMatch:
					bottomMenu.OnClickButton(MenuType.PVPOffensiveSS);
					break;
				case SceneFlowManager.ReturnLocation.FightCardHub:
					bottomMenu.OnClickButton(MenuType.FightCardHub);
					break;
				case SceneFlowManager.ReturnLocation.FactionFeud:
				case SceneFlowManager.ReturnLocation.FactionFeudPrep:
					Singleton<UIManager>.Instance.QueuePush(FactionFeudController.prefabName);
					break;
			}
		}
		else
		{
			Debug.LogWarning("DeepLinkManager: the front end's menus did not come up; the jump is dropped");
		}

		m_Target = Target.None;
		m_TargetMenu = MenuType.None;
		m_TargetLeague = null;
		m_TargetQuest = null;
		Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock(true);
		JumpActive = false;
	}
}
