using System.Collections.Generic;

/// <summary>
/// One row of the stable advantage table: the damage bonus, in whole percent, that a wrestler whose
/// base stable is the row ID (a colour class such as Color_Red) deals to an opponent it is strong
/// against.
/// </summary>
public class RPSData : ILoadableData
{
	public string ID { get; private set; }

	public float Bonus { get; private set; }

	/// <summary>
	/// Reads "ID" and "Bonus" (0 when missing).
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Bonus = TFUtils.LoadFloat(dict, "Bonus", 0f);
	}
}
