using System.Collections.Generic;

/// <summary>
/// One row of the mission table: which mission system it belongs to (Category, e.g. "base"), the
/// condition it counts, and two parameters whose meaning depends on the mission type (Y and Z,
/// e.g. a superstar ID or a kind of action).
/// </summary>
public class MissionDataData : ILoadableData
{
	public string ID { get; private set; }

	public string Category { get; private set; }

	public string Condition { get; private set; }

	public string Y { get; private set; }

	public string Z { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Category = TFUtils.LoadString(dict, "Category", string.Empty);
		Condition = TFUtils.LoadString(dict, "Condition", string.Empty);
		Y = TFUtils.LoadString(dict, "Y", string.Empty);
		Z = TFUtils.LoadString(dict, "Z", string.Empty);
	}
}
