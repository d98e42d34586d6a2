using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the PvP leaderboard: the player's rank, name, alliance and rank points, marked when
/// it is the player's own row.
/// </summary>
public class PVPLeaderboardTileScript : MonoBehaviour
{
	public Text RankLabel;

	public Text PlayerNameLabel;

	public Text AllianceNameLabel;

	public Text RankPointLabel;

	/// <summary>
	/// Shown on the player's own row only.
	/// </summary>
	public GameObject YouObject;

	/// <summary>
	/// Which leaderboard the row is in (set by the screen each time the row is filled).
	/// </summary>
	public LeaderboardTileMode TileMode;

	/// <summary>
	/// Fills the row from a leaderboard entry; isPlayer marks it as the player's own.
	/// </summary>
	public void Populate(WPLeaderboardEntry entry, bool isPlayer)
	{
		if (entry == null)
		{
			return;
		}
		if (RankLabel != null)
		{
			RankLabel.text = entry.rank.ToString();
		}
		if (PlayerNameLabel != null)
		{
			PlayerNameLabel.text = entry.playername;
		}
		if (AllianceNameLabel != null)
		{
			AllianceNameLabel.text = entry.alliancename ?? string.Empty;
		}
		if (RankPointLabel != null)
		{
			RankPointLabel.text = LORNETIALocalization.GetFormattedNumber(entry.rankpoint);
		}
		if (YouObject != null)
		{
			YouObject.SetActive(isPlayer);
		}
	}
}
