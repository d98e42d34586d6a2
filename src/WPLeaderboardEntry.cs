/// <summary>
/// One row of a leaderboard: the player's name, rank, rank points, league and alliance.
/// </summary>
public class WPLeaderboardEntry
{
	public string playername;

	public int rank;

	public int rankpoint;

	public string currentleague;

	/// <summary>
	/// The player's alliance name; null when the row carries none.
	/// </summary>
	public string alliancename;
}
