using System.Collections.Generic;

/// <summary>
/// One player segment of a rules-based event. Each segment has its own milestone ladder, so
/// players of different strength aim at different points.
/// </summary>
public class RBESegmentEntry
{
	/// <summary>
	/// A segment's milestones, in rising points.
	/// </summary>
	public class MilestoneRewardData
	{
		private readonly List<RBEMilestoneEntry> m_Milestones = new List<RBEMilestoneEntry>();

		public MilestoneRewardData(List<RBEMilestoneEntry> milestones)
		{
			if (milestones != null)
			{
				m_Milestones.AddRange(milestones);
			}
			m_Milestones.Sort((a, b) => a.MilestonePoint.CompareTo(b.MilestonePoint));
		}

		/// <summary>
		/// The highest milestone below point (strictly), or null when there is none: for the points
		/// of the next milestone to claim, the one before it.
		/// </summary>
		public RBEMilestoneEntry GetPreviousMilestoneEntry(int point)
		{
			RBEMilestoneEntry previous = null;
			foreach (RBEMilestoneEntry milestone in m_Milestones)
			{
				if (milestone.MilestonePoint >= point)
				{
					break;
				}
				previous = milestone;
			}
			return previous;
		}
	}

	/// <summary>
	/// The segment's name, as the player's progress names it.
	/// </summary>
	public string SegmentID { get; private set; }

	public MilestoneRewardData MilestoneReward { get; private set; }

	/// <summary>
	/// Reads SegmentID and Milestones, a list of milestone objects (see RBEMilestoneEntry).
	/// </summary>
	public RBESegmentEntry(Dictionary<string, object> dict)
	{
		SegmentID = TFUtils.LoadString(dict, "SegmentID", string.Empty);

		List<RBEMilestoneEntry> milestones = new List<RBEMilestoneEntry>();
		List<object> list = dict.ContainsKey("Milestones") ? dict["Milestones"] as List<object> : null;
		if (list != null)
		{
			foreach (object item in list)
			{
				Dictionary<string, object> milestone = item as Dictionary<string, object>;
				if (milestone != null)
				{
					milestones.Add(new RBEMilestoneEntry(milestone));
				}
			}
		}
		MilestoneReward = new MilestoneRewardData(milestones);
	}
}
