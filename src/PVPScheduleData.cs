using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One PvP season of the schedule table: its name and the time it runs (UTC).
/// </summary>
public class PVPScheduleData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the season's name.
	/// </summary>
	public string SeasonName { get; private set; }

	/// <summary>
	/// When the season starts; DateTime.MinValue when the row gives no start.
	/// </summary>
	public DateTime StartDate { get; private set; }

	/// <summary>
	/// When the season ends; DateTime.MaxValue when the row gives no end.
	/// </summary>
	public DateTime EndDate { get; private set; }

	/// <summary>
	/// Reads ID, SeasonName, StartDate and EndDate (UTC).
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		SeasonName = TFUtils.LoadString(dict, "SeasonName", string.Empty);
		StartDate = ParseTime(TFUtils.LoadString(dict, "StartDate", string.Empty), DateTime.MinValue);
		EndDate = ParseTime(TFUtils.LoadString(dict, "EndDate", string.Empty), DateTime.MaxValue);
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
