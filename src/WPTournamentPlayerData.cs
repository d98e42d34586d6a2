/// <summary>
/// The player's standing in the PVP tournament as the server last sent it (GET_PVP).
/// </summary>
public class WPTournamentPlayerData
{
	public string playerName;

	/// <summary>
	/// The league the player is ranked in; "Unranked" before the first ranking.
	/// </summary>
	public string leagueID;

	public int battles;

	public int attackWins;

	public int defenseWins;

	public int winStreak;

	/// <summary>
	/// Server time (seconds) when the win streak is reset; 0 when it is not.
	/// </summary>
	public int winStreakResetTime;

	public int fame;

	/// <summary>
	/// The fame at which the last fame reward was reached.
	/// </summary>
	public int fameLastMilestone;

	/// <summary>
	/// The rating that matches are made on.
	/// </summary>
	public int rankpoint;

	/// <summary>
	/// Place on the leaderboard; 999 when the server gives none.
	/// </summary>
	public int currentRank;
}
