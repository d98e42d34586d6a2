using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One superstar preview row: a wrestler (by superstar group, stars and tier) shown in the
/// rotating preview of a set, with its sales texts, the deep link its button follows and the
/// time the set runs. Tier counts down from gold: 1 is gold, 2 silver, 3 bronze.
/// </summary>
public class SSPreviewData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The set the row belongs to; "DefaultSet" is shown when no other set runs.
	/// </summary>
	public string SetID { get; private set; }

	/// <summary>
	/// When the set starts and ends (server time, UTC); no start or end given means no limit.
	/// </summary>
	public DateTime StartTime { get; private set; }

	public DateTime EndTime { get; private set; }

	public string WrestlerGroupID { get; private set; }

	public int Stars { get; private set; }

	public int Tier { get; private set; }

	/// <summary>
	/// Localization keys of the three sales lines.
	/// </summary>
	public string SalesText1 { get; private set; }

	public string SalesText2 { get; private set; }

	public string SalesText3 { get; private set; }

	/// <summary>
	/// Where the button goes, as a deep link without its scheme; empty for no button.
	/// </summary>
	public string DeeplinkUri { get; private set; }

	/// <summary>
	/// Localization key of the button's label.
	/// </summary>
	public string ButtonText { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		SetID = TFUtils.LoadString(dict, "SetID", string.Empty);
		StartTime = ParseTime(TFUtils.LoadString(dict, "StartTime", string.Empty), DateTime.MinValue);
		EndTime = ParseTime(TFUtils.LoadString(dict, "EndTime", string.Empty), DateTime.MaxValue);
		WrestlerGroupID = TFUtils.LoadString(dict, "WrestlerGroupID", string.Empty);
		Stars = TFUtils.LoadInt(dict, "Stars", 1);
		Tier = TFUtils.LoadInt(dict, "Tier", 3);
		SalesText1 = TFUtils.LoadString(dict, "SalesText1", string.Empty);
		SalesText2 = TFUtils.LoadString(dict, "SalesText2", string.Empty);
		SalesText3 = TFUtils.LoadString(dict, "SalesText3", string.Empty);
		DeeplinkUri = TFUtils.LoadString(dict, "DeeplinkUri", string.Empty);
		ButtonText = TFUtils.LoadString(dict, "ButtonText", string.Empty);
	}

	private static DateTime ParseTime(string text, DateTime fallback)
	{
		DateTime value;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
		{
			return value;
		}
		return fallback;
	}
}
