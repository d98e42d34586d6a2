/*
 * Shows a link bonus item's logo and description, and toggles the description in and out with a
 * pair of tweens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LinkBonusTileScript : MonoBehaviour
{
	public Text NameText;
	public Image LogoImage;
	public Text DescriptionText;
	public UITweenController ShowDescriptionTween;
	public UITweenController HideDescriptionTween;

	bool DescriptionShowing = false;

	public void PopulateData(LinkBonusItem item)
	{
		if(item == null)
		{
			return;
		}

		// The portrait is first looked up by the logo with its path prefix removed. Only if that
		// gives no sprite is the full path loaded as a resource.
		string logo = item.link_logo.Replace("UI/Wrestlers/", string.Empty);
		Sprite sprite = Singleton<SharedSpritesHolder>.Instance.GetWrestlerPortrait(logo);
		if (sprite == null)
		{
			sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(item.link_logo, typeof(Sprite)) as Sprite;
		}
		LogoImage.sprite = sprite;
		DescriptionText.text = item.link_description;
	}

	public void OnClickShowDesc()
	{
		// The opposite tween is stopped first so both never run at once. The flag flips as soon as
		// the tween starts, so a click during the animation reverses it.
		if(DescriptionShowing == false)
		{
			//We are currently hidden
			if(HideDescriptionTween.AnyTweenPlaying())
			{
				HideDescriptionTween.StopAndReset();
			}

			ShowDescriptionTween.Play();
			DescriptionShowing = true;
		}
		else
		{
			//We are currently showing
			if(ShowDescriptionTween.AnyTweenPlaying())
			{
				ShowDescriptionTween.StopAndReset();
			}

			HideDescriptionTween.Play();
			DescriptionShowing = false;
		}
	}
}
