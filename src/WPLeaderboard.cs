using System.Collections.Generic;

/// <summary>
/// One leaderboard as the server sends it: its rows and the player's own rank on it.
/// </summary>
public class WPLeaderboard
{
	public List<WPLeaderboardEntry> leaderboard;

	public int myrank;
}
