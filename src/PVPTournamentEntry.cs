using System;
using System.Collections.Generic;

/// <summary>
/// A PvP tournament the player takes part in, as the server last reported it: the tournament and
/// the season it runs in, its art, the quest its matches are played as, the rewards per league at
/// its end, and when it ends.
/// </summary>
public class PVPTournamentEntry
{
	/// <summary>
	/// The rewards of a tournament, one entry per league.
	/// </summary>
	public class LeaderboardRewardData
	{
		public List<PVPLeaderboardEntry> LeaderboardEntries { get; private set; }

		public LeaderboardRewardData(List<PVPLeaderboardEntry> entries)
		{
			LeaderboardEntries = entries ?? new List<PVPLeaderboardEntry>();
		}
	}

	public string TournamentID { get; set; }

	public string SeasonID { get; set; }

	/// <summary>
	/// Localization key of the season's name.
	/// </summary>
	public string SeasonName { get; set; }

	/// <summary>
	/// The tournament's logo texture.
	/// </summary>
	public string LogoArt { get; set; }

	/// <summary>
	/// The quest (match type and rules) the tournament's matches are played as; null when none.
	/// </summary>
	public QuestData Quest { get; set; }

	public LeaderboardRewardData LeaderboardReward { get; set; }

	/// <summary>
	/// When the tournament ends (server time).
	/// </summary>
	public DateTime EndDate { get; set; }

	/// <summary>
	/// Whole seconds until the tournament ends (server time); 0 once it has ended.
	/// </summary>
	public int GetSecondsUntilTournamentEnd()
	{
		double seconds = (EndDate - TFUtils.ServerTimeUtc).TotalSeconds;
		if (seconds <= 0)
		{
			return 0;
		}
		return seconds >= int.MaxValue ? int.MaxValue : (int)seconds;
	}
}
