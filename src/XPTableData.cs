using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One XP table row: the total XP needed to reach each level, level 1 first (normally 0). The
/// row's "XP" cell lists the totals separated by commas, e.g. "0,100,250" for three levels.
/// Leveling a wrestler costs soft currency one for one with the XP bought.
/// </summary>
public class XPTableData : ILoadableData
{
	private string _ID;
	private List<int> _XpToReachLevel = new List<int>();

	public string ID
	{
		get { return _ID; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.TryLoadString(dict, "ID");
		_XpToReachLevel.Clear();

		string cell = TFUtils.TryLoadString(dict, "XP");
		if (!string.IsNullOrEmpty(cell))
		{
			foreach (string part in cell.Split(','))
			{
				int xp;
				if (int.TryParse(part.Trim(), out xp))
				{
					_XpToReachLevel.Add(xp);
				}
				else
				{
					Debug.LogWarning("XPTableData: bad XP value '" + part + "' in " + _ID);
				}
			}
		}

		if (_XpToReachLevel.Count == 0)
		{
			_XpToReachLevel.Add(0);
		}
	}

	/// <summary>
	/// The highest level of the table.
	/// </summary>
	private int MaxLevel
	{
		get { return _XpToReachLevel.Count; }
	}

	/// <summary>
	/// The level reached with this much XP, from 1 to the table's top level.
	/// </summary>
	public int GetCurrentLevel(int xp)
	{
		int level = 1;
		for (int i = 1; i < _XpToReachLevel.Count; i++)
		{
			if (xp < _XpToReachLevel[i])
			{
				break;
			}
			level = i + 1;
		}
		return level;
	}

	/// <summary>
	/// The total XP needed to reach this level; levels past the top give the top level's total.
	/// </summary>
	public int GetXpToReachLevel(int level)
	{
		int index = Mathf.Clamp(level, 1, MaxLevel) - 1;
		return _XpToReachLevel[index];
	}

	/// <summary>
	/// Level, XP inside the level and XP still needed for the next level, for this much XP.
	/// </summary>
	public XPLevelData GetLevelData(int xp)
	{
		int level = GetCurrentLevel(xp);
		int levelStart = GetXpToReachLevel(level);
		int earned = Math.Max(0, xp - levelStart);
		int remaining = 0;
		if (level < MaxLevel)
		{
			int nextLevelStart = GetXpToReachLevel(level + 1);
			earned = Math.Min(earned, nextLevelStart - levelStart);
			remaining = Math.Max(0, nextLevelStart - Math.Max(xp, levelStart));
		}
		else
		{
			earned = 0;
		}
		return new XPLevelData(level, earned, remaining);
	}

	/// <summary>
	/// The highest level, up to maxLevel, that the given soft currency can buy from the current
	/// XP (one currency per XP). Never below the current level.
	/// </summary>
	public int GetMaxLevelWithCurrentInventory(int xp, int softCurrency, int maxLevel)
	{
		int currentLevel = GetCurrentLevel(xp);
		int best = currentLevel;
		int top = Math.Min(maxLevel, MaxLevel);
		for (int level = currentLevel + 1; level <= top; level++)
		{
			if (GetXpToReachLevel(level) - xp > softCurrency)
			{
				break;
			}
			best = level;
		}
		return best;
	}
}
