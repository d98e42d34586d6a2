using System.IO;

/// <summary>
/// The survival match table of difficulty 0 (Blueprints/db_SurvivalMatch.json): the turn limit
/// and starting move points of each survival match quest, keyed by quest ID.
/// </summary>
public class SurvivalMatchDataManager : DifficultyDataManager<SurvivalMatchData>
{
	private static SurvivalMatchDataManager _instance;

	public SurvivalMatchDataManager(string path, int difficultyType)
		: base(path, difficultyType)
	{
	}

	public static SurvivalMatchDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SurvivalMatchDataManager(Path.Combine("Blueprints", "db_SurvivalMatch.json"), 0);
			}
			return _instance;
		}
	}
}
