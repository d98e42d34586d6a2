using System.IO;

/// <summary>
/// The league table, Blueprints/db_League.json, in map order.
/// </summary>
public class LeagueDataManager : DataManager<LeagueData>
{
	private static LeagueDataManager _instance;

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
}
