using System.Collections.Generic;

/// <summary>
/// One milestone of a rules-based event: the points that reach it and the rewards it gives.
/// </summary>
public class RBEMilestoneEntry
{
	/// <summary>
	/// The milestone's number, unique over all events (the server names claimable milestones by it).
	/// </summary>
	public int MilestoneNumID { get; private set; }

	/// <summary>
	/// The milestone's place in its segment's list, from 0.
	/// </summary>
	public int MilestoneIndex { get; private set; }

	/// <summary>
	/// The event points that reach the milestone.
	/// </summary>
	public int MilestonePoint { get; private set; }

	public List<RewardEntry> RewardEntries { get; private set; }

	/// <summary>
	/// Reads MilestoneNumID, MilestoneIndex, MilestonePoint and the rewards Reward1, Reward2, ...
	/// (each "itemId:amount", the amount 1 when left out) up to the first one missing or empty.
	/// </summary>
	public RBEMilestoneEntry(Dictionary<string, object> dict)
	{
		MilestoneNumID = TFUtils.LoadInt(dict, "MilestoneNumID", 0);
		MilestoneIndex = TFUtils.LoadInt(dict, "MilestoneIndex", 0);
		MilestonePoint = TFUtils.LoadInt(dict, "MilestonePoint", 0);

		RewardEntries = RBEMilestoneEntry.LoadRewards(dict);
	}

	/// <summary>
	/// The rewards of a row's Reward1, Reward2, ... columns ("id" or "id:amount"), up to the first
	/// empty one.
	/// </summary>
	public static List<RewardEntry> LoadRewards(Dictionary<string, object> dict)
	{
		List<RewardEntry> rewards = new List<RewardEntry>();
		for (int i = 1; ; i++)
		{
			string reward = TFUtils.LoadString(dict, "Reward" + i, string.Empty).Trim();
			if (reward.Length == 0)
			{
				return rewards;
			}
			rewards.Add(new RewardEntry(reward));
		}
	}
}
