using System.Collections.Generic;

/// <summary>
/// Keeps the leaderboards the server sends in step with the player's newest match. A leaderboard
/// can be a snapshot taken before the player's last PVP match was counted; the rank points that
/// match changed (ICMultiplayer.lastPVPBattleReward) are then added to the player's own row.
/// </summary>
public static class PVPLeaderboardCache
{
	/// <summary>
	/// Adds the last match's rank point change to the player's own row when the row still shows the
	/// points from before that match. The rows' ranks are kept as the server gave them.
	/// </summary>
	public static void ApplyRankDelta(List<WPLeaderboardEntry> leaderboard)
	{
		WPBattleReward reward = ICMultiplayer.lastPVPBattleReward;
		if (leaderboard == null || reward == null || reward.rankpointdelta == 0)
		{
			return;
		}
		string playerName = GetPlayerName();
		if (string.IsNullOrEmpty(playerName))
		{
			return;
		}
		int pointsBeforeMatch = reward.rankpoint - reward.rankpointdelta;
		foreach (WPLeaderboardEntry entry in leaderboard)
		{
			if (entry != null && entry.playername == playerName && entry.rankpoint == pointsBeforeMatch)
			{
				entry.rankpoint = reward.rankpoint;
			}
		}
	}

	/// <summary>
	/// The name the player's rows carry: the tournament data's, else the multiplayer name.
	/// </summary>
	private static string GetPlayerName()
	{
		if (ICMultiplayer.lastTournamentPlayerData != null && !string.IsNullOrEmpty(ICMultiplayer.lastTournamentPlayerData.playerName))
		{
			return ICMultiplayer.lastTournamentPlayerData.playerName;
		}
		if (Singleton<PlayerInfoScript>.HasInstance && Singleton<PlayerInfoScript>.Instance.SaveData != null && Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData != null)
		{
			return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;
		}
		return null;
	}
}
