using System.Collections.Generic;
using System.IO;

/// <summary>
/// The league table, Blueprints/db_League.json, in map order.
/// </summary>
public class LeagueDataManager : DataManager<LeagueData>
{
	private static LeagueDataManager _instance;

	/// <summary>
	/// The leagues of each book, by book ID, in table order; rebuilt each time the table loads.
	/// </summary>
	public static Dictionary<string, List<LeagueData>> BookDict = new Dictionary<string, List<LeagueData>>();

	public static LeagueDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new LeagueDataManager(Path.Combine("Blueprints", "db_League.json"));
			}
			return _instance;
		}
	}

	public LeagueDataManager(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// True when the league can be played now: it exists and either has no time limit or is
	/// inside its open time.
	/// </summary>
	public static bool IsLeagueActive(LeagueData league)
	{
		return league != null && (!league.LimitedTimeLeague || league.Active);
	}

	protected override void PostLoad()
	{
		BookDict.Clear();
		foreach (LeagueData league in DatabaseArray)
		{
			if (string.IsNullOrEmpty(league.BookID))
			{
				continue;
			}
			List<LeagueData> book;
			if (!BookDict.TryGetValue(league.BookID, out book))
			{
				book = new List<LeagueData>();
				BookDict[league.BookID] = book;
			}
			book.Add(league);
		}
	}

	public override void Unload()
	{
		base.Unload();
		BookDict.Clear();
	}
}
