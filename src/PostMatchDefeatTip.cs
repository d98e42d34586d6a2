/*
 * Drives a defeat-screen tip panel. Populate writes the optional icon, prompt texts and fight
 * count into their UI fields, moves an optional reward object under RewardTarget, and then starts
 * the icon pulse tween.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostMatchDefeatTip : MonoBehaviour {
	public Image TipIcon;
	public Text Val_Prompt;
	public Text Val_Prompt2;
	public Text Val_FightCount;

	public GameObject RewardTarget;

	public UITweenController ShowTween;
	public UITweenController PulseIconTween;

	private void Start () {
	
	}
	
	private void Update () {
	
	}

	/// <summary>
	/// Each argument is applied only when it is non-null or non-empty and its target field is
	/// assigned. For example, Populate(null, "", "3") changes only the fight count and leaves
	/// earlier text in place. SetParent with one argument keeps the reward's world position. The
	/// pulse tween plays on every call, even when nothing else changed.
	/// </summary>
	public void Populate (Sprite iconSprite = null, string promptText = "", string fightCountText = "", GameObject attachedReward = null, string promptText2 = "") {
		if (iconSprite != null && TipIcon != null) { TipIcon.sprite = iconSprite; }
		if (promptText != string.Empty && Val_Prompt != null) { Val_Prompt.text = promptText; }
		if (promptText2 != string.Empty && Val_Prompt2 != null) { Val_Prompt2.text = promptText2; }
		if (fightCountText != string.Empty && Val_FightCount != null) { Val_FightCount.text = fightCountText; }
		if (attachedReward != null && RewardTarget != null) {
			attachedReward.transform.SetParent(RewardTarget.transform);
		}

		if (PulseIconTween != null) { PulseIconTween.Play(); }
	}

	public void OnClickLevelUp () {}

	public void OnClickRequestHelp () {}

	public void OnClickUsePosters () {}
}
