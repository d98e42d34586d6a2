using System.Collections.Generic;

/// <summary>
/// One rank of the player rank reward table; the ID is the rank.
/// </summary>
public class PlayerRankRewardsData : ILoadableData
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
