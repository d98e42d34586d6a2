using System.Collections.Generic;

/// <summary>
/// One PvP league: its name, icon and gem art, and the range of rank points it covers.
/// </summary>
public class PVPLeaderboardData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the league's name.
	/// </summary>
	public string LeagueName { get; private set; }

	public string IconTexture { get; private set; }

	/// <summary>
	/// The gem-shaped background art behind the league's name.
	/// </summary>
	public string GemTexture { get; private set; }

	/// <summary>
	/// The lowest rank points of the league.
	/// </summary>
	public int RankPointRangeStart { get; private set; }

	/// <summary>
	/// The highest rank points of the league; 0 for the top league, which has no upper bound.
	/// </summary>
	public int RankPointRangeEnd { get; private set; }

	/// <summary>
	/// Reads a row: ID, LeagueName, IconTexture, GemTexture, RankPointRangeStart and
	/// RankPointRangeEnd.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		LeagueName = TFUtils.LoadString(dict, "LeagueName", string.Empty);
		IconTexture = TFUtils.LoadString(dict, "IconTexture", string.Empty);
		GemTexture = TFUtils.LoadString(dict, "GemTexture", string.Empty);
		RankPointRangeStart = TFUtils.LoadInt(dict, "RankPointRangeStart", 0);
		RankPointRangeEnd = TFUtils.LoadInt(dict, "RankPointRangeEnd", 0);
	}
}
