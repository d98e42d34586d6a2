using System.Collections.Generic;

/// <summary>
/// One store package: what the player gives (CurrencyCountFrom of CurrencyConvertFrom, or real
/// money through ProductID) and what they get for it (CurrencyCountTo of CurrencyConvertTo).
/// </summary>
public class StoreData : ILoadableData
{
	private string m_ConfirmButtonKey;

	private string m_NameKey;

	private string m_DescriptionKey;

	private string m_UpsellTextKey;

	private string m_TaglineKey;

	public string ID { get; private set; }

	/// <summary>
	/// The package name, localized (the screens show it as it is).
	/// </summary>
	public string Name
	{
		get { return Localize(m_NameKey); }
	}

	/// <summary>
	/// The package description, localized (the screens show it as it is).
	/// </summary>
	public string Description
	{
		get { return Localize(m_DescriptionKey); }
	}

	/// <summary>
	/// The line that urges the player to buy, localized (the screens show it as it is).
	/// </summary>
	public string UpsellText
	{
		get { return Localize(m_UpsellTextKey); }
	}

	/// <summary>
	/// The platform store's product ID for a real-money package; empty for a currency exchange.
	/// </summary>
	public string ProductID { get; private set; }

	/// <summary>
	/// The short line shown under the package name, localized (the screens show it as it is).
	/// </summary>
	public string Tagline
	{
		get { return Localize(m_TaglineKey); }
	}

	/// <summary>
	/// Text of the confirm button of the package's buy prompt, localized; the generic buy text
	/// when the row names none.
	/// </summary>
	public string ConfirmButtonText
	{
		get { return LORNETIALocalization.Get(string.IsNullOrEmpty(m_ConfirmButtonKey) ? "!!BUTTON_BUY" : m_ConfirmButtonKey); }
	}

	public string PackageImage { get; private set; }

	/// <summary>
	/// Price in US cents of a real-money package.
	/// </summary>
	public int PriceInUSD { get; private set; }

	/// <summary>
	/// The currency ID paid.
	/// </summary>
	public string CurrencyConvertFrom { get; private set; }

	/// <summary>
	/// The currency ID received.
	/// </summary>
	public string CurrencyConvertTo { get; private set; }

	public int CurrencyCountFrom { get; private set; }

	public int CurrencyCountTo { get; private set; }

	/// <summary>
	/// How much of CurrencyConvertFrom the package costs.
	/// </summary>
	public int GetCostCurrencyQuantity()
	{
		return CurrencyCountFrom;
	}

	/// <summary>
	/// How much of CurrencyConvertTo the package gives.
	/// </summary>
	public int GetBenefitCurrencyQuantity()
	{
		return CurrencyCountTo;
	}

	/// <summary>
	/// The name of the currency the package gives; empty when that currency is not known.
	/// </summary>
	public string GetBenefitCurrencyName()
	{
		CurrencyData currency = CurrencyDataManager.Instance.GetData(CurrencyConvertTo, true);
		return currency != null ? currency.CurrencyName : string.Empty;
	}

	private static string Localize(string key)
	{
		return string.IsNullOrEmpty(key) ? string.Empty : LORNETIALocalization.Get(key);
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		m_NameKey = TFUtils.LoadString(dict, "Name", string.Empty);
		m_DescriptionKey = TFUtils.LoadString(dict, "Description", string.Empty);
		m_UpsellTextKey = TFUtils.LoadString(dict, "UpsellText", string.Empty);
		m_TaglineKey = TFUtils.LoadString(dict, "Tagline", string.Empty);
		m_ConfirmButtonKey = TFUtils.LoadString(dict, "ConfirmButtonText", string.Empty);
		ProductID = TFUtils.LoadString(dict, "ProductID", string.Empty);
		PackageImage = TFUtils.LoadString(dict, "PackageImage", string.Empty);
		PriceInUSD = TFUtils.LoadInt(dict, "PriceInUSD", 0);
		CurrencyConvertFrom = TFUtils.LoadString(dict, "CurrencyConvertFrom", string.Empty);
		CurrencyConvertTo = TFUtils.LoadString(dict, "CurrencyConvertTo", string.Empty);
		CurrencyCountFrom = TFUtils.LoadInt(dict, "CurrencyCountFrom", 0);
		CurrencyCountTo = TFUtils.LoadInt(dict, "CurrencyCountTo", 0);
	}
}
