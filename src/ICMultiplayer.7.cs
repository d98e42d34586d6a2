using System;
using System.Collections.Generic;

/// <summary>
/// The handlers' event backing fields whose types belong to the leaderboard and faction data, and
/// the leaderboard event the leaderboard screen listens to.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	private Action<ICMultiplayer.LeaderboardType, WPLeaderboard> bbo;
	private Action<AllianceUserData, string> bcd;
	private Action<AllianceUserData> bci;
	private Action<List<AllianceData>> bcl;
	private Action<List<AllianceData>> bcm;

	/// <summary>
	/// Raised with each leaderboard the server sends, after the rank changes are worked into it.
	/// </summary>
	public event Action<ICMultiplayer.LeaderboardType, WPLeaderboard> onProcessLeaderboard
	{
		add { bbo += value; }
		remove { bbo -= value; }
	}
}
