using System.Collections.Generic;
using System.IO;

/// <summary>
/// The alternate gem weight table of difficulty 0 (Blueprints/db_AlternateGemWeight.json): the gem
/// colour weights of each quest that spawns gems at other rates, keyed by quest ID. Each game
/// difficulty has its own table and manager (AlternateGemWeightDataManager_1 and _2 for
/// difficulties 1 and 2); GetDataWithDifficulty on any of them reads the table of the difficulty
/// asked for.
/// </summary>
public class AlternateGemWeightDataManager : DataManager<AlternateGemWeightData>
{
	/// <summary>
	/// The loaded table of each difficulty, by difficulty.
	/// </summary>
	private static Dictionary<int, Dictionary<string, AlternateGemWeightData>> s_TablesByDifficulty = new Dictionary<int, Dictionary<string, AlternateGemWeightData>>();

	private static AlternateGemWeightDataManager _instance;

	/// <summary>
	/// The game difficulty whose table this manager loads.
	/// </summary>
	public int DifficultyType { get; private set; }

	public AlternateGemWeightDataManager(string path, int difficultyType)
	{
		FilePath = path;
		DifficultyType = difficultyType;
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

	/// <summary>
	/// The quest's row in the table of the difficulty; null when that table is not loaded or has
	/// no row for the quest.
	/// </summary>
	public AlternateGemWeightData GetDataWithDifficulty(string questID, int difficulty)
	{
		Dictionary<string, AlternateGemWeightData> table;
		AlternateGemWeightData data;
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
