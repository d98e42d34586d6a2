/*
 * Fills one leaderboard reward tile from an entry with its league name, icon, gem backgrounds,
 * point range and reward item tiles, then shows the current-league marker when the player's last
 * tournament league matches.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPLeaderboardRewardTileScript : MonoBehaviour
{
	public PVPLeaderboardEntry LeaderboardEntry;
	public Text LeagueName;
	public Image LeagueIcon;
	public Image[] LeagueBackgrounds;
	public Text LeagueRankRange;
	public Text ItemDescription;
	public GameObject CurrentGroup;
	public GridLayoutGroup TileGrid;
	public GameObject PosterTilePrefab;
	public GameObject TokenTilePrefab;
	public GameObject BadgeTilePrefab;
	public GameObject CurrencyTilePrefab;

	public void Populate(PVPLeaderboardEntry reward)
	{
		LeaderboardEntry = reward;
		PVPLeaderboardData leaderboardLeague = LeaderboardEntry.LeaderboardLeague;
		LeagueName.text = LORNETIALocalization.Get(leaderboardLeague.LeagueName);
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(leaderboardLeague.IconTexture, LeagueIcon);
		for (int i = 0; i < LeagueBackgrounds.Length; i++)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(leaderboardLeague.GemTexture, LeagueBackgrounds[i]);
		}
		// An end value of zero leaves the upper bound blank, so a league from 500 to 0 shows "500
		// - ".
		string text = ((leaderboardLeague.RankPointRangeEnd == 0) ? string.Empty : leaderboardLeague.RankPointRangeEnd.ToString());
		LeagueRankRange.text = leaderboardLeague.RankPointRangeStart + " - " + text;
		// Existing reward tiles are cleared first, so a repopulated tile shows only this entry's
		// rewards.
		TileGrid.transform.DestroyAllChildren();
		foreach (RewardEntry rewardEntry in LeaderboardEntry.RewardEntries)
		{
			Singleton<ItemManager>.Instance.PopulateItemPanel(TileGrid.gameObject, rewardEntry, PosterTileMode.PostMatch, CurrencyTileScript.TileMode.WithAmount, false, false);
		}
		RefreshOverlay();
	}

	public void RefreshOverlay()
	{
		// This can be called on its own to update the marker without rebuilding the tiles, but it
		// needs Populate to have set LeaderboardEntry first.
		CurrentGroup.SetActive(LeaderboardEntry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID);
	}
}
