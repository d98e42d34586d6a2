using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of the trainer skills a wrestler unlocks at one talent score: the talent and the buffs'
/// texts, one a line.
/// </summary>
public class TrainerSkillTileController : MonoBehaviour
{
	public Image Icon;
	public Text TalentText;
	public Text DescText;

	public void Populate(TrainerBuffs buffs)
	{
		if (buffs == null)
		{
			return;
		}
		if (Icon != null)
		{
			Icon.sprite = Singleton<SharedSpritesHolder>.Instance.GetSSEnhanceTypeIcon(EnhanceInfo.InfoType.NewTrainerSkill);
		}
		if (TalentText != null)
		{
			TalentText.text = LORNETIALocalization.Get("!!TALENT_TITLE") + " " + buffs.Talent.ToString();
		}
		if (DescText != null)
		{
			StringBuilder text = new StringBuilder();
			foreach (BuffData buff in buffs.Buffs)
			{
				if (text.Length > 0)
				{
					text.Append('\n');
				}
				text.Append(LORNETIALocalization.Get(buff.Desc));
			}
			DescText.text = text.ToString();
		}
	}
}
