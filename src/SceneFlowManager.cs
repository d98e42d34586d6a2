using UnityEngine;

/// <summary>
/// Moves the game between its scenes (connect, front end, battle) through LORNETIASceneManager, and
/// remembers where the front end should return to after a battle and where a deep link jumps.
/// </summary>
public class SceneFlowManager : LORNETIASingleton<SceneFlowManager>
{
	public enum Scene
	{
		None,
		Connect,
		FrontEnd,
		Battle
	}

	public enum ReturnLocation
	{
		NotSet,
		MainMenu,
		Map,
		Map_FTUE_Backstage3,
		Map_FTUE_Backstage4,
		PVEPrep,
		Pvp,
		PvpPreMatch,
		PVPMain,
		FactionFeud,
		FactionFeudPrep,
		FightCardHub,
		FightMenu,
		GachaMain,
		Roster
	}

	private Scene currentScene = Scene.None;

	private ReturnLocation returnLocation = ReturnLocation.NotSet;

	private ReturnLocation deepLinkJumpLocation = ReturnLocation.NotSet;

	public Scene GetCurrentScene()
	{
		return currentScene;
	}

	public bool InFrontEnd()
	{
		return currentScene == Scene.FrontEnd;
	}

	public bool InBattleScene()
	{
		return currentScene == Scene.Battle;
	}

	public void SetReturnLocation(ReturnLocation location)
	{
		returnLocation = location;
	}

	/// <summary>
	/// Where the front end goes when it is next up (a battle's prep screen, map or hub); NotSet for
	/// the home screen.
	/// </summary>
	public ReturnLocation GetReturnLocation()
	{
		return returnLocation;
	}

	public void SetDeepLinkJumpLocation(ReturnLocation location)
	{
		deepLinkJumpLocation = location;
	}

	/// <summary>
	/// The screen a deep link jump opens past its menu (the PvP pre-match, the fight card hub, the
	/// faction feud), once; NotSet when there is none.
	/// </summary>
	public ReturnLocation TakeDeepLinkJumpLocation()
	{
		ReturnLocation location = deepLinkJumpLocation;
		deepLinkJumpLocation = ReturnLocation.NotSet;
		return location;
	}

	/// <summary>
	/// Loads the connect scene straight away, without a loading screen; async loads it in the
	/// background.
	/// </summary>
	public void LoadConnectSceneDirect(bool async)
	{
		Load(Scene.Connect, async);
	}

	public void LoadFrontEndScene()
	{
		Load(Scene.FrontEnd, true);
	}

	public void LoadBattleScene(bool async)
	{
		Load(Scene.Battle, async);
	}

	private void Load(Scene scene, bool async)
	{
		currentScene = scene;
		if (async)
		{
			LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevelAsync(scene.ToString());
		}
		else
		{
			LORNETIASingleton<LORNETIASceneManager>.Instance.LoadLevel(scene.ToString());
		}
	}
}
