using System.Collections.Generic;

/// <summary>
/// One faction level of the faction perks table; the ID is the level.
/// </summary>
public class FactionPerksData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Reads "ID".
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
	}
}
