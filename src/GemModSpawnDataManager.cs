/*
 * Loads gem-modifier spawn tables, one file per difficulty, and files each loaded table in a
 * static dictionary shared by every manager. The base class and its two subclasses each keep their
 * own lazily created instance with their own file and DifficultyType of 0, 1 or 2.
 * GetDataWithDifficulty then finds an entry by difficulty and ID.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;

public class GemModSpawnDataManager : DataManager<GemModSpawnData>
{
	public int DifficultyType;
	
	protected static GemModSpawnDataManager _instance = null;
	/// <summary>
	/// Maps a difficulty string to that difficulty's table, keyed by entry ID. It is static, so all
	/// three managers fill and clear the same dictionary.
	/// </summary>
	public static Dictionary<string, Dictionary<string,GemModSpawnData>> DataDict = new Dictionary<string, Dictionary<string,GemModSpawnData>>();
	public static int LoadingDifficultyType = 0;
	
    public GemModSpawnDataManager() {  }

    public GemModSpawnDataManager(string path)
    {
        this.FilePath = path;
    }

    public static GemModSpawnDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
                string path = Path.Combine("Blueprints", "db_GemModSpawn.json");
                _instance = new GemModSpawnDataManager(path);

				_instance.DifficultyType = 0;
            }
            return _instance;
        }
    }

	/// <summary>
	/// Returns null when the difficulty has no table yet or the ID is not in it.
	/// </summary>
	public GemModSpawnData GetDataWithDifficulty(string _id, int _difficulty)
	{
		Dictionary<string,GemModSpawnData> dic = null;
		string difficultyStr = _difficulty.ToString();
		if (DataDict.ContainsKey(difficultyStr) )
		{
			dic = DataDict[difficultyStr];
		}
			
        if(dic == null)
        {
            return null;
        }
        if (dic.ContainsKey(_id) )
        {
            return dic[_id];
        }

		return null;
	}

	protected override void PostLoad()
	{	
		// The key is the number of tables already stored, not DifficultyType: the first load is
		// filed under "0" and the next under "1". A difficulty therefore matches its key only if
		// the tables load in the order 0, 1, 2.
		int count = DataDict.Count;
		LoadingDifficultyType = DifficultyType + 1;

		DataDict.Add( count.ToString(), Database);
	}

	public override void Unload()
	{
		// Clearing the shared dictionary drops the tables of every difficulty, not only this
		// manager's.
		base.Unload ();
		LoadingDifficultyType = 0;
		DataDict.Clear();
	}
}

public class GemModSpawnDataManager_1 : GemModSpawnDataManager
{
	protected static GemModSpawnDataManager _instance_1;

    public GemModSpawnDataManager_1(string path)
    {
        this.FilePath = path;
    }

    /// <summary>
    /// new hides the base Instance. This returns the difficulty-1 manager typed as the base class,
    /// while GemModSpawnDataManager.Instance still returns the difficulty-0 manager.
    /// </summary>
    public static new GemModSpawnDataManager Instance
    {
        get
        {
            if (_instance_1 == null)
            {
                string path = Path.Combine("Blueprints", "db_GemModSpawn_1.json");
                _instance_1 = new GemModSpawnDataManager_1(path);

				_instance_1.DifficultyType = 1;
            }
            return _instance_1;
        }
    }
}
public class GemModSpawnDataManager_2 : GemModSpawnDataManager
{
	protected static GemModSpawnDataManager _instance_2;

    public GemModSpawnDataManager_2(string path)
    {
        this.FilePath = path;
    }

    /// <summary>
    /// Same pattern for difficulty 2, with its own file and static field.
    /// </summary>
    public static new GemModSpawnDataManager Instance
    {
        get
        {
            if (_instance_2 == null)
            {
                string path = Path.Combine("Blueprints", "db_GemModSpawn_2.json");
                _instance_2 = new GemModSpawnDataManager_2(path);

				_instance_2.DifficultyType = 2;
            }
            return _instance_2;
        }
    }
}
