using System.IO;
using UnityEngine;

/// <summary>
/// The faction perks table (Blueprints/db_FactionPerks.json), one row per faction level, and the
/// faction XP bar's text and fill.
/// </summary>
public class FactionPerksDataManager : DataManager<FactionPerksData>
{
	private static FactionPerksDataManager _instance;

	public FactionPerksDataManager(string path)
	{
		FilePath = path;
	}

	public static FactionPerksDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FactionPerksDataManager(Path.Combine("Blueprints", "db_FactionPerks.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The XP bar's text, the XP earned into the level over the level's total, e.g. "250/1000" for
	/// 250 earned and 750 still needed; "MAX" (localized) at the top level, where nothing is needed.
	/// </summary>
	public string GetFactionExpStrings(int xp, int xpToNext)
	{
		if (xpToNext <= 0)
		{
			return LORNETIALocalization.Get("!!MAX");
		}
		return xp + "/" + (xp + xpToNext);
	}

	/// <summary>
	/// How full the XP bar is, from 0 to 1; full at the top level.
	/// </summary>
	public float GetFactionExpPercent(int xp, int xpToNext)
	{
		if (xpToNext <= 0)
		{
			return 1f;
		}
		return Mathf.Clamp01((float)Mathf.Max(xp, 0) / (Mathf.Max(xp, 0) + xpToNext));
	}
}
