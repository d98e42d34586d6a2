using System.Collections.Generic;

/// <summary>
/// One trophy a faction can win in a feud, a row of the trophy table: its ID, its art and the IDs
/// of the boosts it gives the faction's members (separated by ';' or ',').
/// </summary>
public class FactionFeudTrophyData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The trophy's art, downloaded on demand.
	/// </summary>
	public string trophyArt { get; private set; }

	public string trophyBoost { get; private set; }

	/// <summary>
	/// Reads "ID", "TrophyArt" and "TrophyBoost".
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		trophyArt = TFUtils.LoadString(dict, "TrophyArt", string.Empty);
		trophyBoost = TFUtils.LoadString(dict, "TrophyBoost", string.Empty);
	}
}
