using System.Collections;
using UnityEngine;

/// <summary>
/// The alliance menu screen (frontEnd_allianceMain): it holds the alliance top menu (the alliance's
/// name, logo, level and the join, leave and visibility buttons). InTransition is true while the
/// screen is being pushed or popped, so the top menu ignores presses meanwhile.
/// </summary>
public class AllianceMainController : UIScreen
{
	public const string prefabName = "frontEnd_allianceMain";

	public AllianceTopMenuController topMenu;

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
		yield return base.PushRoutine(info);
		InTransition = false;
	}

	public override IEnumerator PopRoutine()
	{
		InTransition = true;
		yield return base.PopRoutine();
		InTransition = false;
	}
}
