using System.Collections.Generic;

/// <summary>
/// The PvP state the PvP screens share: the opponents the server last offered, the one the player
/// picked, the revenge opponent, the battle log and the tournament running now. It also sends the
/// player's PvP data (the defensive lineup) to the server.
/// </summary>
public class PVPHubController : Singleton<PVPHubController>
{
	/// <summary>
	/// The player's PvP battle log.
	/// </summary>
	public class BattleLogData
	{
		/// <summary>
		/// The battles, newest first; null until a log came.
		/// </summary>
		public List<WPBattleLogEntry> Entries;
	}

	/// <summary>
	/// The opponents of the last REQUEST_OPPONENTS reply.
	/// </summary>
	public List<WPOpponentData> RequestedOpponents { get; set; } = new List<WPOpponentData>();

	/// <summary>
	/// The opponent the player chose to fight; null when none.
	/// </summary>
	public WPOpponentData SelectedOpponent { get; set; }

	/// <summary>
	/// The opponent of the last MATCH_REVENGE reply; null when there is none.
	/// </summary>
	public WPOpponentData RevengeOpponent { get; set; }

	public BattleLogData BattleLog { get; private set; } = new BattleLogData();

	/// <summary>
	/// The tournament running now, as the server last reported it; null when none.
	/// </summary>
	public PVPTournamentEntry ActiveTournament
	{
		get { return ICMultiplayer.lastActiveTournamentEntry; }
	}

	/// <summary>
	/// Sends the player's PvP data (the defensive lineup under playerName) to the server; with
	/// showConfirm the player is told when it is saved. Nothing is sent, and false is returned,
	/// when there is no name, no wrestler in the defensive lineup, or (onlyWhenLoggedIn) no session
	/// ready to send it with.
	/// </summary>
	public bool SetPVPData(string playerName, bool onlyWhenLoggedIn = false, bool showConfirm = true)
	{
		if (string.IsNullOrEmpty(playerName))
		{
			return false;
		}
		if (onlyWhenLoggedIn && (!Singleton<SessionManager>.HasInstance || !Singleton<SessionManager>.Instance.IsReady()))
		{
			return false;
		}

		List<WrestlerItem> defense = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS;
		if (defense == null || !defense.Exists(w => w != null))
		{
			return false;
		}

		Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(showConfirm, null);
		return true;
	}
}
