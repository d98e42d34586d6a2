using System;
using System.Collections.Generic;

/// <summary>
/// One special offer the server currently makes the player: the store package it sells
/// (HardCurrencyPackageID), how many are left, and when the player last looked at or bought it.
/// </summary>
public class OffersData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The ID of the store package (a StoreData row) bought through this offer.
	/// </summary>
	public string HardCurrencyPackageID { get; private set; }

	public OfferTypeEnum OfferType { get; private set; }

	/// <summary>
	/// Localization key of the name shown in the store.
	/// </summary>
	public string StoreItemName { get; private set; }

	/// <summary>
	/// True when the store shows how many are left.
	/// </summary>
	public bool ShowStock { get; private set; }

	/// <summary>
	/// How many of the offer are left.
	/// </summary>
	public int Stock { get; set; }

	/// <summary>
	/// When the player last opened the offer; null if never.
	/// </summary>
	public DateTime? OfferInteractedDate { get; set; }

	/// <summary>
	/// When the player last bought the offer; null if never.
	/// </summary>
	public DateTime? OfferLastPurchaseDate { get; set; }

	private string m_FeaturedItem;

	/// <summary>
	/// The ID of the item the offer puts forward, or empty.
	/// </summary>
	public string GetFeaturedItem()
	{
		return m_FeaturedItem;
	}

	/// <summary>
	/// Reads the server's offer object: id, hard_currency_package_id, offer_type (an
	/// OfferTypeEnum name, Standard when empty), store_item_name, show_stock, stock and
	/// featured_item. An unknown offer type throws.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "id", string.Empty);
		HardCurrencyPackageID = TFUtils.LoadString(dict, "hard_currency_package_id", string.Empty);
		StoreItemName = TFUtils.LoadString(dict, "store_item_name", string.Empty);
		ShowStock = TFUtils.LoadBool(dict, "show_stock", false);
		Stock = TFUtils.LoadInt(dict, "stock", 0);
		m_FeaturedItem = TFUtils.LoadString(dict, "featured_item", string.Empty);

		OfferType = OfferTypeEnum.Standard;
		string offerType = TFUtils.LoadString(dict, "offer_type", string.Empty);
		if (!string.IsNullOrEmpty(offerType))
		{
			OfferType = (OfferTypeEnum)Enum.Parse(typeof(OfferTypeEnum), offerType);
		}
	}
}
