using System.Collections.Generic;

/// <summary>
/// One gacha event row: its ID (such as "PremiumGacha"), the texts and art of its tile, what one
/// pull costs and in which currency, the pull buttons it offers (pack counts and discounts), the
/// weight table its pulls draw from, and the chapter from which its machine is shown.
/// </summary>
public class GachaEventData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the event's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Localization key of the event's description.
	/// </summary>
	public string Description { get; private set; }

	/// <summary>
	/// Resource name of the tile's art (a sprite, or else a streaming texture).
	/// </summary>
	public string GachaArt { get; private set; }

	/// <summary>
	/// Resource name of the box icon shown in the token-to-box formula.
	/// </summary>
	public string GachaBoxIconTexture { get; private set; }

	/// <summary>
	/// Resource name of the gacha screen's background while this limited-time event runs; empty
	/// to keep the default one.
	/// </summary>
	public string EventBackgroundTexture { get; private set; }

	/// <summary>
	/// The currency row one pull is paid in (the event's token).
	/// </summary>
	public string CurrencyID { get; private set; }

	/// <summary>
	/// Tokens of Currency that one pull costs.
	/// </summary>
	public int Cost { get; private set; }

	/// <summary>
	/// Packs bought by each of the three alternate-currency buttons; 0 hides the button.
	/// </summary>
	public int GachaPullOption1 { get; private set; }

	public int GachaPullOption2 { get; private set; }

	public int GachaPullOption3 { get; private set; }

	/// <summary>
	/// Fraction taken off the price of each pull button (0.15 is 15%).
	/// </summary>
	public float GachaPullOption1_Discount { get; private set; }

	public float GachaPullOption2_Discount { get; private set; }

	public float GachaPullOption3_Discount { get; private set; }

	/// <summary>
	/// The gacha pool row the pulls draw from.
	/// </summary>
	public string WeightTableID { get; private set; }

	/// <summary>
	/// The story chapter and sub-chapter from which the machine is shown; the gacha list is
	/// ordered by them.
	/// </summary>
	public int AvailableFromChapter { get; private set; }

	public int AvailableFromSubChapter { get; private set; }

	/// <summary>
	/// The currency one pull is paid in, or null when the row names none that exists.
	/// </summary>
	public CurrencyData Currency
	{
		get { return string.IsNullOrEmpty(CurrencyID) ? null : CurrencyDataManager.Instance.GetData(CurrencyID, true); }
	}

	/// <summary>
	/// The pool the pulls draw from, or null when the row names none that exists.
	/// </summary>
	public GachaPoolData WeightTable
	{
		get { return string.IsNullOrEmpty(WeightTableID) ? null : GachaPoolDataManager.Instance.GetData(WeightTableID); }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		Description = TFUtils.LoadString(dict, "Description", string.Empty);
		GachaArt = TFUtils.LoadString(dict, "GachaArt", string.Empty);
		GachaBoxIconTexture = TFUtils.LoadString(dict, "GachaBoxIconTexture", string.Empty);
		EventBackgroundTexture = TFUtils.LoadString(dict, "EventBackgroundTexture", string.Empty);
		CurrencyID = TFUtils.LoadString(dict, "Currency", string.Empty);
		Cost = TFUtils.LoadInt(dict, "Cost", 1);
		GachaPullOption1 = TFUtils.LoadInt(dict, "GachaPullOption1", 0);
		GachaPullOption2 = TFUtils.LoadInt(dict, "GachaPullOption2", 0);
		GachaPullOption3 = TFUtils.LoadInt(dict, "GachaPullOption3", 0);
		GachaPullOption1_Discount = TFUtils.LoadFloat(dict, "GachaPullOption1_Discount", 0f);
		GachaPullOption2_Discount = TFUtils.LoadFloat(dict, "GachaPullOption2_Discount", 0f);
		GachaPullOption3_Discount = TFUtils.LoadFloat(dict, "GachaPullOption3_Discount", 0f);
		WeightTableID = TFUtils.LoadString(dict, "WeightTable", string.Empty);
		AvailableFromChapter = TFUtils.LoadInt(dict, "AvailableFromChapter", 0);
		AvailableFromSubChapter = TFUtils.LoadInt(dict, "AvailableFromSubChapter", 0);
	}
}
