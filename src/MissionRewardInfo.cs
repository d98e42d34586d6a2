using System.Collections.Generic;

/// <summary>
/// The player's missions as the server last reported them: the current missions, and the grab
/// bag won by completing enough of them with how many are completed so far.
/// </summary>
public class MissionRewardInfo
{
	/// <summary>
	/// The grab bag row given once Progress reaches the number of missions to complete.
	/// </summary>
	public string RewardID;

	/// <summary>
	/// Missions completed toward the reward bag.
	/// </summary>
	public int Progress;

	public List<MissionInfo> Missions = new List<MissionInfo>();
}
