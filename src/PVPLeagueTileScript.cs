using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A PvP league tile: the league's name, icon and rank point range, and (on the rewards screen)
/// the rewards given in it. The leaderboard screen shows one at its top with its buttons off.
/// </summary>
public class PVPLeagueTileScript : MonoBehaviour
{
	public Text LeagueName;

	public Image LeagueIcon;

	public Image GemBackground;

	public Text RankPointRange;

	/// <summary>
	/// The grid the reward tiles are made in.
	/// </summary>
	public GameObject RewardGrid;

	/// <summary>
	/// Marks the league the player is in.
	/// </summary>
	public GameObject YouObject;

	public GameObject LeaderboardButton;

	public Button PrizesButton;

	public UITweenController ShowTween;

	public UITweenController HideTween;

	/// <summary>
	/// Shows the league; a null league leaves the tile as it is.
	/// </summary>
	public void Populate(PVPLeaderboardData league)
	{
		if (league == null)
		{
			return;
		}
		if (LeagueName != null)
		{
			LeagueName.text = LORNETIALocalization.Get(league.LeagueName);
		}
		if (LeagueIcon != null)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(league.IconTexture, LeagueIcon);
		}
		if (GemBackground != null)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(league.GemTexture, GemBackground);
		}
		if (RankPointRange != null)
		{
			// The top league has no upper bound (an end of 0), e.g. "2000 - ".
			string end = league.RankPointRangeEnd == 0 ? string.Empty : league.RankPointRangeEnd.ToString();
			RankPointRange.text = league.RankPointRangeStart + " - " + end;
		}
	}

	/// <summary>
	/// Replaces the reward tiles with one per reward.
	/// </summary>
	public void PopulateRewards(List<RewardEntry> rewards)
	{
		if (RewardGrid == null)
		{
			return;
		}
		RewardGrid.transform.DestroyAllChildren();
		if (rewards == null)
		{
			return;
		}
		foreach (RewardEntry reward in rewards)
		{
			Singleton<ItemManager>.Instance.PopulateItemPanel(RewardGrid, reward, PosterTileMode.PostMatch, CurrencyTileScript.TileMode.WithAmount, false, false);
		}
	}

	/// <summary>
	/// Shows the tile, with its show tween when animate is set.
	/// </summary>
	public void Show(bool animate)
	{
		gameObject.SetActive(true);
		if (animate && ShowTween != null)
		{
			ShowTween.Play();
		}
	}

	/// <summary>
	/// Hides the tile, after its hide tween when animate is set.
	/// </summary>
	public void Hide(bool animate)
	{
		if (animate && HideTween != null)
		{
			HideTween.PlayWithCallback(delegate
			{
				gameObject.SetActive(false);
			});
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void LeaderboardButtonSetVisible(bool visible)
	{
		if (LeaderboardButton != null)
		{
			LeaderboardButton.SetActive(visible);
		}
	}

	public void PrizesButtonSetEnabled(bool enabled)
	{
		if (PrizesButton != null)
		{
			PrizesButton.interactable = enabled;
		}
	}
}
