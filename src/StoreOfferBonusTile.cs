using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One bonus item in the grid of the store's offer modal: its picture, name and count, marked when
/// it is a faction bonus.
/// </summary>
public class StoreOfferBonusTile : MonoBehaviour
{
	public Image ItemImage;

	public Text ItemName;

	public Text ItemCount;

	/// <summary>
	/// The faction bonus label, shown on gifts.
	/// </summary>
	public GameObject FactionBonusLabel;

	/// <summary>
	/// Shows the reward; the count shows only above 1.
	/// </summary>
	public void Populate(RewardEntry entry)
	{
		if (entry == null)
		{
			return;
		}
		if (ItemImage != null)
		{
			entry.LoadItemTextureToImage(ItemImage);
		}
		if (ItemName != null)
		{
			ItemName.text = LORNETIALocalization.Get(entry.GetItemName());
		}
		if (ItemCount != null)
		{
			ItemCount.enabled = entry.Amount > 1;
			ItemCount.text = LORNETIALocalization.GetFormattedNumber(entry.Amount);
		}
		SetFactionBonusLabel(false);
	}

	public void SetFactionBonusLabel(bool show)
	{
		if (FactionBonusLabel != null)
		{
			FactionBonusLabel.SetActive(show);
		}
	}
}
