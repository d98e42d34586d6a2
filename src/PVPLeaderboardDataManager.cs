using System.IO;

/// <summary>
/// The PvP league table (Blueprints/db_PVPLeaderboard.json), keyed by the league IDs the server
/// reports ("Unranked" for a player in no league yet). A league may have a second row, its ID
/// followed by "_3Stars", with the look it has in the three-star ranking.
/// </summary>
public class PVPLeaderboardDataManager : DataManager<PVPLeaderboardData>
{
	private const string THREE_STARS_SUFFIX = "_3Stars";

	private static PVPLeaderboardDataManager _instance;

	public PVPLeaderboardDataManager(string path)
	{
		FilePath = path;
	}

	public static PVPLeaderboardDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PVPLeaderboardDataManager(Path.Combine("Blueprints", "db_PVPLeaderboard.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The league's row; with useThreeStars its three-star row when it has one. Null (with a
	/// warning) when the league has no row.
	/// </summary>
	public new PVPLeaderboardData GetData(string leagueID, bool useThreeStars)
	{
		if (useThreeStars && leagueID != null)
		{
			PVPLeaderboardData threeStars = base.GetData(leagueID + THREE_STARS_SUFFIX, true);
			if (threeStars != null)
			{
				return threeStars;
			}
		}
		return base.GetData(leagueID);
	}
}
