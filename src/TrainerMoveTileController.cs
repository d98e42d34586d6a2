using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of one move in the moves tooltip: its gem frame, icon, name, level and description. Given
/// the same move after a change (previewAbility), it shows the level the move goes to and that
/// level's description.
/// </summary>
public class TrainerMoveTileController : MonoBehaviour
{
	public Image MoveImage;
	public Image AbilityIcon;
	public Text NameText;
	public Text LevelText;
	public Text DescText;

	/// <summary>
	/// Shows the move (and its change to previewAbility, when given). The state tells how the move
	/// changes: LEVEL_UP when the preview has a higher level, else NO_CHANGE.
	/// </summary>
	public void Populate(AbilityItem ability, AbilityItem previewAbility, string highlightColor, out AbilityItem.AbilityPreviewState state)
	{
		state = AbilityItem.AbilityPreviewState.NO_CHANGE;
		if (ability == null || ability.Form == null)
		{
			return;
		}
		MoveTileScript.ShowMoveCard(MoveImage, AbilityIcon, NameText, ability.Form);
		if (NameText != null)
		{
			NameText.color = ability.Form.GetGemColorForText();
		}

		AbilityItem shown = ability;
		string level = LORNETIALocalization.Get("!!LV") + ability.AbilityLevel.ToString();
		if (previewAbility != null && previewAbility.AbilityLevel != ability.AbilityLevel)
		{
			shown = previewAbility;
			if (previewAbility.AbilityLevel > ability.AbilityLevel)
			{
				state = AbilityItem.AbilityPreviewState.LEVEL_UP;
			}
			string newLevel = previewAbility.AbilityLevel.ToString();
			if (!string.IsNullOrEmpty(highlightColor))
			{
				newLevel = "<color=" + highlightColor + ">" + newLevel + "</color>";
			}
			level += " > " + newLevel;
		}
		if (LevelText != null)
		{
			LevelText.text = level;
		}
		if (DescText != null)
		{
			DescText.text = shown.GetParsedDescription();
		}
	}
}
