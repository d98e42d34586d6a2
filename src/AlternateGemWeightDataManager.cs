using System.IO;

/// <summary>
/// The alternate gem weight table of difficulty 0 (Blueprints/db_AlternateGemWeight.json): the gem
/// colour weights of each quest that spawns gems at other rates, keyed by quest ID.
/// </summary>
public class AlternateGemWeightDataManager : DifficultyDataManager<AlternateGemWeightData>
{
	private static AlternateGemWeightDataManager _instance;

	public AlternateGemWeightDataManager(string path, int difficultyType)
		: base(path, difficultyType)
	{
	}

	public static AlternateGemWeightDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AlternateGemWeightDataManager(Path.Combine("Blueprints", "db_AlternateGemWeight.json"), 0);
			}
			return _instance;
		}
	}
}
