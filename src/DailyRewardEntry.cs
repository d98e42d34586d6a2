/*
 * Builds one reward row from a dictionary: the Featured flag plus rewards read from Reward1
 * through Reward4, skipping empty ones.
 */
using System;
using System.Collections.Generic;

public class DailyRewardEntry
{
	private bool _Featured = false;

	private List<RewardEntry> _RewardEntries = new List<RewardEntry>();

	public DailyRewardEntry(Dictionary<string, object>dict)
	{
		_Featured = TFUtils.LoadBool(dict, "Featured", false);
		for (int i = 1; i < 5; i++)
		{
			string rewardString = TFUtils.LoadString(dict, "Reward" + i, string.Empty); 
			if (rewardString != string.Empty)
			{
				AddRewardEntry(rewardString);
			}
		}
	}

	#region public methods / fields
	public List<RewardEntry> RewardEntries{ get { return _RewardEntries; } }

	public bool Featured{ get { return _Featured; } }
	#endregion

	#region private methods
	private void AddRewardEntry(string str)
	{
		// Format is "name:amount". "gold:50" gives gold with 50. "gold" alone gives 1. An
		// unparsable amount gives 0.
		string[] tokens = str.Split(':'); 
		int amount = 1;
		if (tokens.Length > 1)
		{
			amount = 0;
			Int32.TryParse(tokens[1], out amount);
		}
		RewardEntry entry = new RewardEntry(tokens[0], amount, 0, -1, null);
		_RewardEntries.Add(entry);
	}
	#endregion
}
