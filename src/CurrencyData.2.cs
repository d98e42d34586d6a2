using System;
using System.Collections.Generic;

/// <summary>
/// The currency row as the JSON currency table gives it (see CurrencyDataManager): what kind of
/// currency it is, its icon and the localization key of its name.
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
	/// Localization key of the description.
	/// </summary>
	public string Description
	{
		get { return description; }
	}

	/// <summary>
	/// Reads the columns ID, Name (a localization key), Description, Category (a
	/// CurrencyCategoryEnum name) and IconTexture. An unknown category throws, stopping the
	/// table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		id = TFUtils.LoadString(dict, "ID", string.Empty);
		CurrencyNameUnlocalized = TFUtils.LoadString(dict, "Name", string.Empty);
		Name = CurrencyNameUnlocalized;
		description = TFUtils.LoadString(dict, "Description", string.Empty);
		IconTexture = TFUtils.LoadString(dict, "IconTexture", string.Empty);

		CurrencyCategory = CurrencyCategoryEnum.NormalCurrency;
		string category = TFUtils.LoadString(dict, "Category", string.Empty);
		if (!string.IsNullOrEmpty(category))
		{
			CurrencyCategory = (CurrencyCategoryEnum)Enum.Parse(typeof(CurrencyCategoryEnum), category);
		}
	}
}
