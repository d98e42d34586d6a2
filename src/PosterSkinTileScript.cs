using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One look of a wrestler on the poster detail screen: the look's icon and name, a lock when
/// the player does not own the skin, and a marker on the look the wrestler wears.
/// </summary>
public class PosterSkinTileScript : MonoBehaviour
{
	public Image SkinImage;
	public Text SkinNameLabel;
	public GameObject LockedOverlay;
	public GameObject EquippedMarker;

	/// <summary>
	/// Shows one look of the wrestler. The group's own look (no skin ID) is always owned.
	/// </summary>
	public void Populate(WrestlerItem wrestler, SkinVisualData visual)
	{
		if (visual == null)
		{
			return;
		}
		if (SkinImage != null && !string.IsNullOrEmpty(visual.SkinIcon))
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(visual.SkinIcon, SkinImage);
		}
		if (SkinNameLabel != null)
		{
			SkinNameLabel.text = LORNETIALocalization.Get(visual.SkinName);
		}

		string skinID = visual.GetSkinDataID();
		bool owned = string.IsNullOrEmpty(skinID);
		if (!owned && wrestler != null && wrestler.acquiredSkinIDs != null)
		{
			owned = System.Array.IndexOf(wrestler.acquiredSkinIDs, skinID) >= 0;
		}
		if (LockedOverlay != null)
		{
			LockedOverlay.SetActive(!owned);
		}
		if (EquippedMarker != null)
		{
			bool equipped = wrestler != null && (wrestler.EquipedSkinVisual == null ? string.IsNullOrEmpty(visual.ID) : wrestler.EquipedSkinVisual.ID == visual.ID);
			EquippedMarker.SetActive(equipped);
		}
	}
}
