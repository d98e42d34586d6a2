using System.Collections;
using UnityEngine;

/// <summary>
/// The alliance menu screen (frontEnd_allianceMain): it holds the alliance top menu (the alliance's
/// name, logo, level and the join, leave and visibility buttons) and the alliance's roster. Without
/// an alliance its buttons open the alliance search and the create form above it; in one, a button
/// opens the faction home (its chat). InTransition is true while the screen is being pushed or
/// popped, so the top menu ignores presses meanwhile.
/// </summary>
public class AllianceMainController : UIScreen
{
	public const string prefabName = "frontEnd_allianceMain";

	/// <summary>
	/// Prefab short name of the faction home (FactionHomeController).
	/// </summary>
	public const string FactionHomeScreenName = "frontEnd_faction_home";

	public AllianceTopMenuController topMenu;

	public AllianceRosterController roster;

	/// <summary>
	/// True while the screen's push or pop is running.
	/// </summary>
	public bool InTransition { get; private set; }

	/// <summary>
	/// Takes the player to the alliance menu (through the bottom menu), for example after the
	/// player has been removed from their alliance.
	/// </summary>
	public static void AllianceMainMenu()
	{
		Singleton<BottomMenuController>.Instance.OnClickAllianceMenu();
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		InTransition = true;
		ShowPlayerAlliance();
		yield return base.PushRoutine(info);
		InTransition = false;
	}

	public override IEnumerator PopRoutine()
	{
		InTransition = true;
		yield return base.PopRoutine();
		InTransition = false;
	}

	public override void OnFocus()
	{
		ShowPlayerAlliance();
		base.OnFocus();
	}

	public void OnClickSearch()
	{
		Singleton<UIManager>.Instance.QueuePush(AllianceSearchController.prefabName);
	}

	public void OnClickCreate()
	{
		Singleton<UIManager>.Instance.QueuePush(AllianceCreateController.prefabName);
	}

	public void OnClickFactionHome()
	{
		if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
		{
			Singleton<UIManager>.Instance.QueuePush(FactionHomeScreenName);
		}
	}

	/// <summary>
	/// The top menu shows the player's alliance (or that there is none) and the roster its members.
	/// </summary>
	private void ShowPlayerAlliance()
	{
		if (topMenu != null)
		{
			topMenu.ApplyPlayerAlliance();
		}
		AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		if (roster != null && alliance.hasRealAllianceName())
		{
			roster.refreshRosterList(alliance);
		}
	}
}
