/// <summary>
/// One mission the player has now, as the server reported it: its texts, progress towards its
/// target and the reward for finishing it. Its table row (what it counts) is Data. Times are the
/// server's seconds since 1970.
/// </summary>
public class MissionInfo
{
	public string ID { get; set; }

	public string Title { get; set; }

	public string Description { get; set; }

	public MissionType Type { get; set; }

	/// <summary>
	/// How far the player has come, out of Target.
	/// </summary>
	public int Progress { get; set; }

	public int Target { get; set; }

	public RewardEntry rewardEntry { get; set; }

	/// <summary>
	/// When a limited-time mission ends; 0 for a mission with no time limit.
	/// </summary>
	public long TimeLimit { get; set; }

	/// <summary>
	/// When a dumped mission's slot gets a new mission; 0 while the mission was not dumped.
	/// </summary>
	public long DumpTimer { get; set; }

	/// <summary>
	/// Hard currency that refills a dumped mission's slot at once.
	/// </summary>
	public int SpeedupCost { get; set; }

	/// <summary>
	/// Whether the mission runs out at TimeLimit.
	/// </summary>
	public bool IsLimitedTime
	{
		get { return TimeLimit > 0; }
	}

	/// <summary>
	/// Whether the target is reached, so the reward can be claimed.
	/// </summary>
	public bool CanClaim
	{
		get { return Target > 0 && Progress >= Target; }
	}

	/// <summary>
	/// The mission's row in the mission table, or null when the table has none for this ID.
	/// </summary>
	public MissionDataData Data
	{
		get { return MissionDataDataManager.Instance.GetData(ID, true); }
	}
}
