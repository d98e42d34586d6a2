using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The currency row as the JSON currency table gives it (see CurrencyDataManager): what kind of
/// currency it is, its icon, the localization key of its name, whether the inventory lists it and
/// how it regenerates.
/// </summary>
public partial class CurrencyData : ILoadableData
{
	/// <summary>
	/// The kind of currency; NormalCurrency when the row gives none.
	/// </summary>
	public CurrencyCategoryEnum CurrencyCategory;

	/// <summary>
	/// Resource path of the currency's icon.
	/// </summary>
	public string IconTexture;

	/// <summary>
	/// The localization key of the name, as reported to analytics.
	/// </summary>
	public string CurrencyNameUnlocalized;

	/// <summary>
	/// The name in the current language.
	/// </summary>
	public string CurrencyName
	{
		get { return LORNETIALocalization.Get(CurrencyNameUnlocalized); }
	}

	/// <summary>
	/// True for a currency the inventory does not list.
	/// </summary>
	public bool isHidden;

	/// <summary>
	/// For a currency that regenerates over time, the amount up to which it does; 0 for others.
	/// </summary>
	public int RegenerationMax;

	/// <summary>
	/// Minutes between two regenerated units; 0 for a currency that does not regenerate.
	/// </summary>
	public int RegenerationTimeInMin;

	private string mAlternateCurrencyID;

	/// <summary>
	/// The currency this one can be paid with instead (a gacha token's price in another
	/// currency), or null; looked up in the currency table on use.
	/// </summary>
	public CurrencyData AlternateCurrency
	{
		get { return string.IsNullOrEmpty(mAlternateCurrencyID) ? null : CurrencyDataManager.Instance.GetData(mAlternateCurrencyID, true); }
	}

	/// <summary>
	/// How much of AlternateCurrency one unit of this currency costs.
	/// </summary>
	public int AlternateCurrencyCost;

	/// <summary>
	/// Shows the currency's icon (IconTexture) in the image.
	/// </summary>
	public void LoadTextureToImage(Image image)
	{
		if (image == null || string.IsNullOrEmpty(IconTexture))
		{
			return;
		}
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(IconTexture, image);
	}

	/// <summary>
	/// Localization key of the description.
	/// </summary>
	public string Description
	{
		get { return description; }
	}

	/// <summary>
	/// Reads the columns ID, Name (a localization key), Description, Category (a
	/// CurrencyCategoryEnum name), IconTexture, Hidden, RegenerationMax, RegenerationTimeInMin,
	/// AlternateCurrency (a currency ID) and AlternateCurrencyCost.
	/// An unknown category throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		id = TFUtils.LoadString(dict, "ID", string.Empty);
		CurrencyNameUnlocalized = TFUtils.LoadString(dict, "Name", string.Empty);
		Name = CurrencyNameUnlocalized;
		description = TFUtils.LoadString(dict, "Description", string.Empty);
		IconTexture = TFUtils.LoadString(dict, "IconTexture", string.Empty);
		isHidden = TFUtils.LoadBool(dict, "Hidden", false);
		RegenerationMax = TFUtils.LoadInt(dict, "RegenerationMax", 0);
		RegenerationTimeInMin = TFUtils.LoadInt(dict, "RegenerationTimeInMin", 0);
		mAlternateCurrencyID = TFUtils.LoadString(dict, "AlternateCurrency", string.Empty);
		AlternateCurrencyCost = TFUtils.LoadInt(dict, "AlternateCurrencyCost", 0);

		CurrencyCategory = CurrencyCategoryEnum.NormalCurrency;
		string category = TFUtils.LoadString(dict, "Category", string.Empty);
		if (!string.IsNullOrEmpty(category))
		{
			CurrencyCategory = (CurrencyCategoryEnum)Enum.Parse(typeof(CurrencyCategoryEnum), category);
		}
	}
}
