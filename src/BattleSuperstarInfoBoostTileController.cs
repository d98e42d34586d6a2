/*
 * Fills one boost tile with an icon, a description and a row of rarity stars tinted for the
 * wrestler tier.
 */
using UnityEngine;
using LORNETIALite;

public class BattleSuperstarInfoBoostTileController : MonoBehaviour {
	public LORNETIAText			BoostText;
	public UnityEngine.UI.Image BoostIcon;
	public GameObject		StarsGridObject;
	public UnityEngine.UI.Image[] RarityStars;
	
	/// <summary>
	/// A null sprite hides the icon object, and a rarity of 0 or less hides the whole star grid.
	/// </summary>
	public void Populate(Sprite i, string t, int rarity = 0, WrestlerTier tier = WrestlerTier.Gold) {
		BoostIcon.sprite = i;
		if (i == null) {
			BoostIcon.gameObject.SetActive(false);
		}
		BoostText.text = t;
		if(rarity > 0) {
			StarsGridObject.SetActive(true);
			for (int index = 0; index < RarityStars.Length; index++ ) {
				// The first `rarity` stars are shown and the rest hidden; with five stars and
				// rarity 3, indices 0–2 show and 3–4 hide, and only the shown ones get the tier
				// sprite.
				RarityStars[index].gameObject.SetActive(index < rarity);
				if (RarityStars[index].gameObject.activeSelf) {
					RarityStars[index].sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(tier);
				}
			}
		} else {
			StarsGridObject.SetActive(false);
		}


	}
}
