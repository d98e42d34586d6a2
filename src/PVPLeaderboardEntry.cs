using System.Collections.Generic;

/// <summary>
/// One league's line of a tournament's end rewards: the league (its ID and data) and what its
/// players are given.
/// </summary>
public class PVPLeaderboardEntry
{
	/// <summary>
	/// The league's ID (as in the player's tournament data).
	/// </summary>
	public string LeaderboardID { get; private set; }

	public PVPLeaderboardData LeaderboardLeague { get; private set; }

	public List<RewardEntry> RewardEntries { get; private set; }

	public PVPLeaderboardEntry(string leaderboardId, PVPLeaderboardData league, List<RewardEntry> rewards)
	{
		LeaderboardID = leaderboardId;
		LeaderboardLeague = league;
		RewardEntries = rewards ?? new List<RewardEntry>();
	}
}
