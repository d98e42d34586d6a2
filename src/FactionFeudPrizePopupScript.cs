using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The feud's prizes (frontEnd_factionfeud_prizepopup), opened by the leaderboard's Prizes button:
/// one row a placing of the feud's leaderboard (the current feud's, else the previous one's), its
/// title with that placing's end-of-feud prizes under it.
/// </summary>
public class FactionFeudPrizePopupScript : UIScreen
{
	public const string prefabName = "frontEnd_factionfeud_prizepopup";

	public GameObject PlaceGridRoot;
	public Text PlaceTemplate;
	public FactionFeudLeaderboardPrizeTileScript PrizeTileTemplate;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		Populate();

		return base.PushRoutine(info);
	}

	private void Populate()
	{
		FactionFeudData feud = Singleton<FactionFeudManager>.Instance.curFactionFeud ?? Singleton<FactionFeudManager>.Instance.prevFactionFeud;
		if (feud == null || feud.leaderboard == null)
		{
			return;
		}

		List<FactionFeudLeaderboardTierData> tiers = feud.leaderboard.tiers;
		for (int i = 0; i < tiers.Count; i++)
		{
			Text place = PlaceGridRoot.InstantiateAsChild(PlaceTemplate);
			place.gameObject.SetActive(true);
			place.text = feud.leaderboard.PlaceTitle(i);

			foreach (RewardEntry prize in tiers[i].seasonEndRewards)
			{
				FactionFeudLeaderboardPrizeTileScript tile = place.gameObject.InstantiateAsChild(PrizeTileTemplate);
				tile.gameObject.SetActive(true);
				tile.Populate(prize);
			}
		}
	}
}
