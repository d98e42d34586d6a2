using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The feud fight's post-match (frontEnd_factionfeud_postmatch), pushed by the legacy post-match's
/// exit. It shows the fight's result and the war score it earned, and leaves through the
/// post-match controller it is given, back to the feud.
/// </summary>
public class FactionFeudPostMatchScript : UIScreen
{
	public const string prefabName = "frontEnd_factionfeud_postmatch";
	public const string infoMatchVictory = "infoMatchVictory";
	public const string infoWarScore = "infoWarScore";
	public const string infoPostMatchCon = "infoPostMatchCon";

	public GameObject VictoryRoot;
	public GameObject DefeatRoot;
	public Text val_WarScore;

	private PostMatchController mPostMatchCon;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		bool isVictory = info.TryGet<bool>(infoMatchVictory);
		VictoryRoot.SetActive(isVictory);
		DefeatRoot.SetActive(!isVictory);
		val_WarScore.text = info.TryGet<int>(infoWarScore).ToString();
		mPostMatchCon = info.TryGet<PostMatchController>(infoPostMatchCon);

		return base.PushRoutine(info);
	}

	public void OnClickContinue()
	{
		mPostMatchCon.OnClickExitFactionFeud();
	}

	public override void Back()
	{
		OnClickContinue();
	}
}
