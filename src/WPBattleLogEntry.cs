using System;

/// <summary>
/// One PVP battle in the player's battle log: who the opponent was, whether the player attacked
/// or defended, the outcome and the rank points it moved. A defence that can be answered carries
/// a revenge ID.
/// </summary>
public class WPBattleLogEntry
{
	/// <summary>
	/// True when the player was attacked (a defence); false for the player's own attacks.
	/// </summary>
	public bool defender;

	/// <summary>
	/// When the battle was fought (UTC).
	/// </summary>
	public DateTime battleTime;

	/// <summary>
	/// Whether the player won.
	/// </summary>
	public bool win;

	public WPOpponentData opponent;

	/// <summary>
	/// The opponent's rank points at the time of the battle.
	/// </summary>
	public int opponentrankpoint;

	/// <summary>
	/// The player's rank (elo) at the time of the battle; a revenge match fights the opponent at it.
	/// </summary>
	public int elosnapshot;

	/// <summary>
	/// The talent of the player's line-up in the battle.
	/// </summary>
	public int totalplayertalent;

	/// <summary>
	/// The league the player was in at the time of the battle.
	/// </summary>
	public string currentLeagueName;

	/// <summary>
	/// The wrestler row IDs of the player's line-up.
	/// </summary>
	public string[] wrestlers;

	/// <summary>
	/// The rank points the player gained (positive) or lost (negative).
	/// </summary>
	public int rankpointdelta;

	/// <summary>
	/// The ID to ask the server for a revenge match with; empty when revenge is not offered.
	/// </summary>
	public string revengeId;
}
