using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fight mode menu: besides the modes, it lists a tile for each fight card that has not
/// ended. A card tile removes itself when its card ends; the list is built again whenever the
/// screen gets focus after a card changed (fightCardRefreshOnFocus).
/// </summary>
public class FightModeSelectController : UIScreen
{
	public GameObject FightCardTilePrefab;
	public Transform FightCardTileParent;

	/// <summary>
	/// Set when a card changed (e.g. the player left it) so the card tiles are built again the next
	/// time this screen gets focus.
	/// </summary>
	public bool fightCardRefreshOnFocus;

	private readonly List<FightCardSelectTile> mTiles = new List<FightCardSelectTile>();

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		PopulateFightCards();
		return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		if (fightCardRefreshOnFocus)
		{
			fightCardRefreshOnFocus = false;
			PopulateFightCards();
		}
		base.OnFocus();
	}

	private void PopulateFightCards()
	{
		foreach (FightCardSelectTile tile in mTiles)
		{
			if (tile != null)
			{
				Destroy(tile.gameObject);
			}
		}
		mTiles.Clear();

		if (FightCardTilePrefab == null || FightCardTileParent == null)
		{
			return;
		}
		foreach (FightCard card in Singleton<FightCardManager>.Instance.FightCards)
		{
			if (card.GetTimeRemaining() == 0 || card.League == null)
			{
				continue;
			}
			GameObject tileObj = FightCardTileParent.InstantiateAsChild(FightCardTilePrefab);
			FightCardSelectTile tile = tileObj != null ? tileObj.GetComponent<FightCardSelectTile>() : null;
			if (tile == null)
			{
				continue;
			}
			tile.Populate(card);
			tile.endCallback = OnFightCardEnded;
			mTiles.Add(tile);
		}
	}

	private void OnFightCardEnded(FightCardSelectTile tile)
	{
		mTiles.Remove(tile);
		if (tile != null)
		{
			Destroy(tile.gameObject);
		}
	}
}
