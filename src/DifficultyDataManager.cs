using System.Collections.Generic;

/// <summary>
/// A table kept once per game difficulty, each loaded by its own manager (the plain one for
/// difficulty 0, the _1 and _2 subclasses for 1 and 2); GetDataWithDifficulty on any of them reads
/// the table of the difficulty asked for.
/// </summary>
public class DifficultyDataManager<T> : DataManager<T> where T : class, ILoadableData
{
	/// <summary>
	/// The loaded table of each difficulty, by difficulty.
	/// </summary>
	private static Dictionary<int, Dictionary<string, T>> s_TablesByDifficulty = new Dictionary<int, Dictionary<string, T>>();

	/// <summary>
	/// The game difficulty whose table this manager loads.
	/// </summary>
	public int DifficultyType { get; private set; }

	public DifficultyDataManager(string path, int difficultyType)
	{
		FilePath = path;
		DifficultyType = difficultyType;
	}

	/// <summary>
	/// The quest's row in the table of the difficulty; null when that table is not loaded or has
	/// no row for the quest.
	/// </summary>
	public T GetDataWithDifficulty(string questID, int difficulty)
	{
		Dictionary<string, T> table;
		T data;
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
