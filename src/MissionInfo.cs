/// <summary>
/// One mission the player has now, as the server reported it: its texts, progress towards its
/// target and the reward for finishing it. Its table row (what it counts) is Data.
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
	/// The mission's row in the mission table, or null when the table has none for this ID.
	/// </summary>
	public MissionDataData Data
	{
		get { return MissionDataDataManager.Instance.GetData(ID, true); }
	}
}
