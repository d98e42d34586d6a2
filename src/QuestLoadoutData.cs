using System.Collections.Generic;

/// <summary>
/// One opponent a quest sets: the wrestler row, and the factors its stats are scaled by, one per
/// stat slot (0 health, then the gem colours).
/// </summary>
public class QuestLoadoutData
{
	public string WrestlerID { get; private set; }

	public List<float> AIStatsFactors { get; private set; } = new List<float>();

	/// <summary>
	/// Reads a loadout object of the quest table: WrestlerID and AIStatsFactors (a list of
	/// numbers).
	/// </summary>
	public QuestLoadoutData(Dictionary<string, object> dict)
	{
		WrestlerID = TFUtils.LoadString(dict, "WrestlerID", string.Empty);
		List<object> factors = TFUtils.LoadList<object>(dict, "AIStatsFactors");
		if (factors != null)
		{
			foreach (object factor in factors)
			{
				AIStatsFactors.Add(System.Convert.ToSingle(factor, System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}
}
