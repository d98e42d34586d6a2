/*
 * Reads one map reward row: an ID, up to four reward strings parsed into entries, and a league
 * that the row adds itself to. A blank League column reuses the league of the previously populated
 * row through a static field, so results depend on row order. A PVP league clears that field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapRewardData : ILoadableData
{
	private string _ID;
	public string ID
	{
		get { return _ID; }
	}

	private LeagueData _League;
	public LeagueData League
	{
		get { return _League; }
	}

	private List<RewardEntry> _RewardLooted = new List<RewardEntry>();
	public List<RewardEntry> RewardLooted
	{
		get { return _RewardLooted; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.LoadString(dict, "MapRewardID", string.Empty);
		
		for (int i = 1; i < 5; i++)
		{
			string rewardStr = TFUtils.LoadString(dict, "Reward" + i, string.Empty);

			if (rewardStr != string.Empty)
			{
				AddRewardEntry(rewardStr);
			}
		}

		string league = TFUtils.LoadString(dict, "League", string.Empty);
		if (league == "PVP")
		{
			mLastLeague = null;
		}
		else if (league != string.Empty)
		{
			//this is a performance optimization where sequential rows usually have same league
			mLastLeague = LeagueDataManager.Instance.GetData(league, true);
		}

		_League = mLastLeague;
		
		if (_League != null)
		{
			_League.MapRewards.Add(this);
		}
	}

	private void AddRewardEntry(string str)
	{
		string[] parts = str.Split(new char[]{':'});
		int count = 1;
		if (parts.Length > 1)
		{
			// An entry like "gold:5" gives count 5. Without a colon the count stays 1, and an
			// unparsable count becomes 0.
			int.TryParse(parts[1], out count);
		}
		
		RewardEntry item = new RewardEntry(parts[0], count, 0, -1);
		_RewardLooted.Add(item);
	}

	static private LeagueData mLastLeague = null;
}
