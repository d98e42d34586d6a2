/*
 * Fills a link tile with a localized name and description and an icon sprite; a null argument
 * leaves that field as it was.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LinkInfoTileScript : MonoBehaviour
{
	[SerializeField]
	private Text LinkName;
	[SerializeField]
	private Text LinkDesc;
	[SerializeField]
	private Image LinkIcon;

	public void Populate (string linkName, string linkDesc, string linkIcon)
	{
		if(linkName != null)
		{
			LinkName.text = LORNETIALocalization.Get(linkName);
		}
		if (linkDesc != null)
		{
			LinkDesc.text = LORNETIALocalization.Get(linkDesc);
		}
		if (linkIcon != null)
		{
			string logo = linkIcon.Replace("UI/Wrestlers/", string.Empty);
			// The icon is loaded from the full path it was given; the as-cast gives null if the
			// resource is not a Sprite.
			LinkIcon.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(linkIcon, typeof(Sprite)) as Sprite;
		}
	}
}
