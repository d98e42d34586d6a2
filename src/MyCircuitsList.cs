/*
 * Holds star progress and league data for circuit tiles, and derives, for a league, a recommended
 * talent range and a list of featured rewards. CircuitTileCell builds its CircuitTileInfo lazily
 * from its League. CircuitTileInfo widens the talent range over every circuit of the league's book
 * when that book is registered in LeagueDataManager.BookDict.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using DG.Tweening;

public class StarProgress
{
	public int TotalStars;
	public int CurrentStars;
}

/// <summary>
/// 统计每个circuit中的各个achievement性质的seal的star信息，存为这个类型的object
/// </summary>
public class CircuitProgressInfo
{
	public bool Unlocked;
	public Dictionary<string, StarProgress> Progress;
	public int BookTotalStars;
	public int BookCurrentStars;
	public int NewQuestStackCount;
	public LeagueData League;

}

public class CircuitTileCell : ScrollerDataBase
{
	public bool Unlocked = false;
	public StarProgress Progress = new StarProgress();
	public bool Complete = false;
	public bool Book = false;
	public LeagueData League;
	public int TotalNewQuestStackCount = 0;
	public string LeagueNameForUnlock;
	
	/// <summary>
	/// key是新版circut的id
	/// </summary>
	public Dictionary<string, CircuitProgressInfo> ProgressInfo;
	private CircuitTileInfo mInfo;

	/// <summary>
	/// Built once on first read. It stays null while League is null, and later changes to League do
	/// not rebuild it.
	/// </summary>
	public CircuitTileInfo info
	{
		get
		{
			if (mInfo == null && League != null)
			{
				mInfo = new CircuitTileInfo(League);
			}
			return mInfo;
		}
	}
}

public class CircuitTileInfo {
	public int talentMin = System.Int32.MaxValue;
	public int talentMax = System.Int32.MinValue;

	public RewardEntry[] rewards;

	public CircuitTileInfo(LeagueData League)
	{
		List<LeagueData> bookCircuits = null;
		if (!string.IsNullOrEmpty(League.BookID) && LeagueDataManager.BookDict.ContainsKey(League.BookID))
		{
			bookCircuits = LeagueDataManager.BookDict[League.BookID];
		}

		// If no book circuit yields a range, talentMin stays Int32.MaxValue and talentMax stays
		// Int32.MinValue.
		if (bookCircuits != null)
		{
			foreach (LeagueData bookCircuit in bookCircuits)
			{
				int min;
				int max;
				if (GetRecommendedTalent(bookCircuit, out min, out max))
				{
					talentMin = Mathf.Min(talentMin, min, max);
					talentMax = Mathf.Max(talentMax, min, max);
				}
			}
		}
		else
		{
			GetRecommendedTalent(League, out talentMin, out talentMax);
		}

		// One reward per featured item ID, or an empty array when there are none, so rewards is
		// never null.
		if (League.BookFeatureItemIDs != null)
		{
			rewards = new RewardEntry[League.BookFeatureItemIDs.Length];
			for (int i = 0; i < rewards.Length; i++)
			{
				rewards[i] = new RewardEntry(League.BookFeatureItemIDs[i], 1, 0, -1, null);
			}
		}
		else
		{
			rewards = new RewardEntry[0];
		}
	}

	/// <summary>
	/// Returns false, with both outputs at their extremes, when there are no difficulty tiers or
	/// tier 0 is null or empty. Otherwise the range spans the first quest of tier 0 plus one more
	/// score. That score comes from the last quest of the highest non-empty tier above 0 whose last
	/// score is nonzero, or else from the last quest of tier 0. With tier 0 at 100, 200 and tier 1
	/// at 300, 400, the range is 100 to 400; if tier 1 ended in 0, it would be 100 to 200.
	/// </summary>
	public bool GetRecommendedTalent(LeagueData league, out int minTalent, out int maxTalent)
	{
		minTalent = int.MaxValue;
		maxTalent = int.MinValue;
		if (league.QuestsWithDifficulty == null || league.QuestsWithDifficulty.Length == 0)
		{
			return false;
		}
		if (league.QuestsWithDifficulty[0] == null || league.QuestsWithDifficulty[0].Count == 0)
		{
			return false;
		}

		int talent = league.QuestsWithDifficulty[0][0].GetRecommendedTalentScore();
		maxTalent = Mathf.Max(maxTalent, talent);
		minTalent = Mathf.Min(minTalent, talent);
		bool bossQuest = false;
		if (league.QuestsWithDifficulty.Length > 1)
		{
			for (int i = league.QuestsWithDifficulty.Length - 1; i > 0; i--)
			{
				if (league.QuestsWithDifficulty[i] != null && league.QuestsWithDifficulty[i].Count > 0)
				{
					talent = league.QuestsWithDifficulty[i][league.QuestsWithDifficulty[i].Count - 1].GetRecommendedTalentScore();
					if (talent == 0)
					{
						continue;
					}
					maxTalent = Mathf.Max(maxTalent, talent);
					minTalent = Mathf.Min(minTalent, talent);
					bossQuest = true;
					break;
				}
			}
		}
		if (!bossQuest && league.QuestsWithDifficulty[0].Count > 1)
		{
			talent = league.QuestsWithDifficulty[0][league.QuestsWithDifficulty[0].Count - 1].GetRecommendedTalentScore();
			maxTalent = Mathf.Max(maxTalent, talent);
			minTalent = Mathf.Min(minTalent, talent);
		}

		return true;
	}
}
