using System.Collections.Generic;
using System.IO;

/// <summary>
/// The survival match table of difficulty 0 (Blueprints/db_SurvivalMatch.json): the turn limit
/// and starting move points of each survival match quest, keyed by quest ID. Each game difficulty
/// has its own table and manager (SurvivalMatchDataManager_1 and _2 for difficulties 1 and 2);
/// GetDataWithDifficulty on any of them reads the table of the difficulty asked for.
/// </summary>
public class SurvivalMatchDataManager : DataManager<SurvivalMatchData>
{
	/// <summary>
	/// The loaded table of each difficulty, by difficulty.
	/// </summary>
	private static Dictionary<int, Dictionary<string, SurvivalMatchData>> s_TablesByDifficulty = new Dictionary<int, Dictionary<string, SurvivalMatchData>>();

	private static SurvivalMatchDataManager _instance;

	/// <summary>
	/// The game difficulty whose table this manager loads.
	/// </summary>
	public int DifficultyType { get; private set; }

	public SurvivalMatchDataManager(string path, int difficultyType)
	{
		FilePath = path;
		DifficultyType = difficultyType;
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

	/// <summary>
	/// The quest's row in the table of the difficulty; null when that table is not loaded or has
	/// no row for the quest.
	/// </summary>
	public SurvivalMatchData GetDataWithDifficulty(string questID, int difficulty)
	{
		Dictionary<string, SurvivalMatchData> table;
		SurvivalMatchData data;
		if (questID != null && s_TablesByDifficulty.TryGetValue(difficulty, out table) && table.TryGetValue(questID, out data))
		{
			return data;
		}
		return null;
	}

	public override void Unload()
	{
		base.Unload();
		s_TablesByDifficulty.Remove(DifficultyType);
	}

	protected override void PostLoad()
	{
		s_TablesByDifficulty[DifficultyType] = Database;
	}
}
