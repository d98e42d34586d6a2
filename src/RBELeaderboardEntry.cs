using System.Collections.Generic;

/// <summary>
/// One reward tier of a rules-based event leaderboard: the ranks from MinimumRank down to the next
/// tier's are given its rewards.
/// </summary>
public class RBELeaderboardEntry
{
	/// <summary>
	/// The best (lowest) rank of the tier.
	/// </summary>
	public int MinimumRank { get; private set; }

	public List<RewardEntry> RewardEntries { get; private set; }

	/// <summary>
	/// Reads a row: MinimumRank and the rewards Reward1, Reward2, ... (each "itemId:amount", the
	/// amount 1 when left out) up to the first one missing or empty.
	/// </summary>
	public RBELeaderboardEntry(Dictionary<string, object> dict)
	{
		MinimumRank = TFUtils.LoadInt(dict, "MinimumRank", 0);

		RewardEntries = RBEMilestoneEntry.LoadRewards(dict);
	}
}
