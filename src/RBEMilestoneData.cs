using System.Collections.Generic;

/// <summary>
/// One milestone of the rules-based event milestone table, keyed by its number (MilestoneNumID,
/// unique over all events).
/// </summary>
public class RBEMilestoneData : ILoadableData
{
	public string ID { get; private set; }

	public RBEMilestoneEntry Milestone { get; private set; }

	/// <summary>
	/// Reads the milestone (MilestoneNumID, MilestoneIndex, MilestonePoint, Reward1, Reward2, ...);
	/// the ID is the number as text.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		Milestone = new RBEMilestoneEntry(dict);
		ID = Milestone.MilestoneNumID.ToString();
	}
}
