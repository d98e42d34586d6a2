/*
 * Shows one selectable alliance logo tile. It binds to a FactionLogoTileData and toggles the
 * selection marker whenever that data's selection event fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionLogoTileController : MonoBehaviour
{
	[SerializeField]
	private Image logoImage;
	[SerializeField]
	private GameObject selected;

	private FactionLogoTileData data;

	private void OnDestroy ()
	{
		if (this.data != null)
			this.data.onTileSelected -= this.onTileSelected;
	}

	public void Populate (FactionLogoTileData data)
	{
		// Unsubscribe from the previous data first, so a reused tile stops reacting to its old
		// item's selection changes.
		if (this.data != null)
			this.data.onTileSelected -= this.onTileSelected;

		this.data = data;
		this.data.onTileSelected += this.onTileSelected;
		this.logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(this.data.logoData);
		this.selected.SetActive(data.isSelected);
	}

	private void onTileSelected (FactionLogoTileData tileData)
	{
		if (this.data == tileData)
			this.selected.SetActive(tileData.isSelected);
	}

	public void OnClickTile ()
	{
		// Setting isSelected raises onTileSelected, which turns the marker on through the handler
		// above; nothing here deselects other tiles.
		this.data.isSelected = true;
	}
}
