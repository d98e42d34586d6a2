using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of one era or stable a wrestler belongs to: its logo and name.
/// </summary>
public class EraAndStableTileScript : MonoBehaviour
{
	public Image LogoImage;
	public Text NameText;

	public void Populate(EraAndStableData data)
	{
		if (data == null)
		{
			return;
		}
		if (NameText != null)
		{
			NameText.text = LORNETIALocalization.Get(data.Name);
		}
		if (LogoImage != null)
		{
			LogoImage.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(data.LogoTexture, typeof(Sprite)) as Sprite;
		}
	}
}
