using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The PvP tournament running now (GET_TOURNAMENTS) and the player's battle log (GET_BATTLE_LOG),
/// as the server sends them.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// The device's record of the tournament and season the player last heard of, so a new one is
	/// announced once (PVPNewNotification).
	/// </summary>
	private const string LAST_TOURNAMENT_KEY = "PVPLastTournamentID";
	private const string LAST_SEASON_KEY = "PVPLastSeasonID";

	/// <summary>
	/// The tournament, {"tournament_id", "season_id", "season_name", "logo_art", "quest_id",
	/// "end_date" (seconds since 1970), "rewards" (one row a league: "ID" and its Reward1, Reward2
	/// ...)}, becomes lastActiveTournamentEntry; a refusal (no tournament running) clears it. A
	/// tournament the device has not heard of is announced, as a new season when its season is new
	/// too.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_TOURNAMENTS)]
	protected void ProcessGetTournaments(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			lastActiveTournamentEntry = null;
			return;
		}

		Dictionary<string, object> raw = (Dictionary<string, object>)dataEnumerator.Current;
		PVPTournamentEntry entry = new PVPTournamentEntry();
		entry.TournamentID = TFUtils.LoadString(raw, "tournament_id", string.Empty);
		entry.SeasonID = TFUtils.LoadString(raw, "season_id", string.Empty);
		entry.SeasonName = TFUtils.LoadString(raw, "season_name", string.Empty);
		entry.LogoArt = TFUtils.LoadString(raw, "logo_art", string.Empty);
		entry.Quest = QuestDataManager.Instance.GetData(TFUtils.LoadString(raw, "quest_id", string.Empty), true);
		entry.EndDate = TFUtils.ServerTimestamp(TFUtils.LoadLong(raw, "end_date", 0) * 1000L);

		List<PVPLeaderboardEntry> rewards = new List<PVPLeaderboardEntry>();
		foreach (object row in TFUtils.LoadList<object>(raw, "rewards") ?? new List<object>())
		{
			Dictionary<string, object> league = (Dictionary<string, object>)row;
			string leagueID = TFUtils.LoadString(league, "ID", string.Empty);
			rewards.Add(new PVPLeaderboardEntry(leagueID, PVPLeaderboardDataManager.Instance.GetData(leagueID, false), RBEMilestoneEntry.LoadRewards(league)));
		}
		entry.LeaderboardReward = new PVPTournamentEntry.LeaderboardRewardData(rewards);
		lastActiveTournamentEntry = entry;

		if (PlayerPrefs.GetString(LAST_TOURNAMENT_KEY) != entry.TournamentID)
		{
			PVPNewNotification.GenerateNewTournament(PlayerPrefs.GetString(LAST_SEASON_KEY) != entry.SeasonID);
			PlayerPrefs.SetString(LAST_TOURNAMENT_KEY, entry.TournamentID);
			PlayerPrefs.SetString(LAST_SEASON_KEY, entry.SeasonID);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The log, {"log": [entry...]} newest first, each {"defender", "time" (seconds since 1970),
	/// "win", "opponent" (as REQUEST_OPPONENTS gives one), "opponent_elo", "elo_snapshot",
	/// "total_player_talent", "league_id", "wrestlers", "elo_delta", "revenge_id"}, becomes the hub's
	/// battle log. An entry whose opponent can't be read is left out.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_BATTLE_LOG)]
	protected void ProcessGetBattleLog(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}

		List<WPBattleLogEntry> entries = new List<WPBattleLogEntry>();
		foreach (object item in TFUtils.LoadList<object>((Dictionary<string, object>)dataEnumerator.Current, "log") ?? new List<object>())
		{
			Dictionary<string, object> raw = (Dictionary<string, object>)item;
			WPOpponentData opponent = ParseOpponentData((Dictionary<string, object>)raw["opponent"]);
			if (opponent == null)
			{
				continue;
			}
			WPBattleLogEntry entry = new WPBattleLogEntry();
			entry.defender = TFUtils.LoadBool(raw, "defender", false);
			entry.battleTime = TFUtils.ServerTimestamp(TFUtils.LoadLong(raw, "time", 0) * 1000L);
			entry.win = TFUtils.LoadBool(raw, "win", false);
			entry.opponent = opponent;
			entry.opponentrankpoint = TFUtils.LoadInt(raw, "opponent_elo", 0);
			entry.elosnapshot = TFUtils.LoadInt(raw, "elo_snapshot", 0);
			entry.totalplayertalent = TFUtils.LoadInt(raw, "total_player_talent", 0);
			entry.currentLeagueName = TFUtils.LoadString(raw, "league_id", string.Empty);
			entry.wrestlers = (TFUtils.LoadList<string>(raw, "wrestlers") ?? new List<string>()).ToArray();
			entry.rankpointdelta = TFUtils.LoadInt(raw, "elo_delta", 0);
			entry.revengeId = TFUtils.LoadString(raw, "revenge_id", string.Empty);
			entries.Add(entry);
		}
		Singleton<PVPHubController>.Instance.BattleLog.Entries = entries;
	}
}
