using System;

/// <summary>
/// The leaderboard event's backing field and the event the leaderboard screen listens to.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	private Action<ICMultiplayer.LeaderboardType, WPLeaderboard> bbo;

	/// <summary>
	/// Raised with each leaderboard the server sends, after the rank changes are worked into it.
	/// </summary>
	public event Action<ICMultiplayer.LeaderboardType, WPLeaderboard> onProcessLeaderboard
	{
		add { bbo += value; }
		remove { bbo -= value; }
	}
}
