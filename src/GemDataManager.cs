/*
 * Loads gem blueprints from Blueprints/db_Gem.json into one lazily created instance and finds a
 * gem by its color. It also keeps per-color weight bonus percentages, which GemData reads every
 * time a weight is computed.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;

public class GemDataManager : DataManager<GemData>
{
    private static GemDataManager _instance;

    /// <summary>
    /// Values are whole percentages (20 means 20%). A color with no entry reads as 0.
    /// </summary>
    private Dictionary<GemType, float> weightBonusPercentages = new Dictionary<GemType, float>();

    public GemDataManager(string path)
    {
        this.FilePath = path;
    }

    public static GemDataManager Instance
    {
        get
        {
            if (_instance == null)
            {
                string path = Path.Combine("Blueprints", "db_Gem.json");
                _instance = new GemDataManager(path);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Linear scan that returns the first entry with this color, or null when none has it.
    /// </summary>
    public GemData GetDataByGemType(GemType gt)
    {
        List<GemData> database = GetDatabase();
        foreach (GemData data in database)
        {
            if (data.BlockColor == gt)
                return data;
        }

        return null;
    }

    public void SetWeightBonusPercentage(GemType gemType, float percent)
    {
        this.weightBonusPercentages[gemType] = percent;
    }

	/// <summary>
	/// Adds to any existing value: adding 10 and then 5 leaves 15. A later SetWeightBonusPercentage
	/// replaces the total, and ClearWeightBonus makes it read as 0.
	/// </summary>
	public void AddWeightBonusPercentage(GemType gemType, float percent)
	{
		if(weightBonusPercentages.ContainsKey(gemType))
		{
			weightBonusPercentages[gemType] += percent;
		}
		else
		{
			weightBonusPercentages[gemType] = percent;
		}
	}

    public void ClearWeightBonus(GemType gemType)
    {
        if (weightBonusPercentages.ContainsKey(gemType))
        {
            weightBonusPercentages.Remove(gemType);
        }
    }

    public float GetWeightBonusPercentage(GemType gemType)
    {
        if (weightBonusPercentages.ContainsKey(gemType))
        {
            return weightBonusPercentages[gemType];
        }
        return 0f;
    }
}
