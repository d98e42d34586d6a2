using System;
using System.Collections.Generic;

/// <summary>
/// One row of db_Boost.json: a boost a wrestler group can carry into matches, with its effect
/// (BoostResultType and values), the events it counts in, and how long it lasts.
/// </summary>
public class BoostData : ILoadableData
{
	public string ID { get; private set; }
	public string Name { get; private set; }
	public string Description { get; private set; }
	public string BoostType { get; private set; }
	public string BoostResultType { get; private set; }
	public string BoostResultValue1 { get; private set; }
	public string BoostResultValue2 { get; private set; }
	public string EventAffected { get; private set; }
	public string WrestlerGroupID { get; private set; }
	public string DurationType { get; private set; }
	public int Duration { get; private set; }

	/// <summary>
	/// The window (server time, UTC) in which a timed boost is live.
	/// </summary>
	public DateTime StartTime { get; private set; }
	public DateTime EndTime { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", null);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		Description = TFUtils.LoadString(dict, "Description", string.Empty);
		BoostType = TFUtils.LoadString(dict, "BoostType", string.Empty);
		BoostResultType = TFUtils.LoadString(dict, "BoostResultType", string.Empty);
		BoostResultValue1 = TFUtils.LoadString(dict, "BoostResultValue1", string.Empty);
		BoostResultValue2 = TFUtils.LoadString(dict, "BoostResultValue2", string.Empty);
		EventAffected = TFUtils.LoadString(dict, "EventAffected", string.Empty);
		WrestlerGroupID = TFUtils.LoadString(dict, "WrestlerGroupID", string.Empty);
		DurationType = TFUtils.LoadString(dict, "DurationType", string.Empty);
		Duration = TFUtils.LoadInt(dict, "Duration", 0);
		StartTime = ParseTime(TFUtils.LoadString(dict, "StartTime", null), DateTime.MinValue);
		EndTime = ParseTime(TFUtils.LoadString(dict, "EndTime", null), DateTime.MaxValue);
	}

	private static DateTime ParseTime(string text, DateTime fallback)
	{
		DateTime value;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out value))
		{
			return value;
		}
		return fallback;
	}
}
