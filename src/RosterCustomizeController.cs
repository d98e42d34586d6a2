using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The customise panel of the roster: the current wrestler's equipped moves, shown as move tiles
/// in their slots, with the move, badge and poster-swap panels opened from it.
/// </summary>
public class RosterCustomizeController : Singleton<RosterCustomizeController>
{
	/// <summary>
	/// The move tile the roster's move panels make their tiles from.
	/// </summary>
	public GameObject MoveTilePrefab;

	/// <summary>
	/// Hides the panel (when a sub-panel such as the badge power-up takes its place).
	/// </summary>
	public UITweenController HideTween;

	/// <summary>
	/// One node per card slot; each gets a move tile showing the move equipped there.
	/// </summary>
	public Transform[] MoveSlotNodes;

	/// <summary>
	/// How many copies of a lower poster the swap takes for one target poster.
	/// </summary>
	private const int SWAP_POSTER_COUNT = 4;

	private MoveTileScript[] mMoveTiles;

	/// <summary>
	/// Shows the current wrestler's equipped moves in the slot tiles again (after the moves were
	/// managed or upgraded); empty slots hide their tile.
	/// </summary>
	public void UpdateMoveInfo()
	{
		WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		if (MoveSlotNodes == null || wrestler == null)
		{
			return;
		}
		if (mMoveTiles == null || mMoveTiles.Length != MoveSlotNodes.Length)
		{
			mMoveTiles = new MoveTileScript[MoveSlotNodes.Length];
		}
		for (int i = 0; i < MoveSlotNodes.Length; i++)
		{
			if (MoveSlotNodes[i] == null)
			{
				continue;
			}
			AbilityItem ability = i < wrestler.AbilitySet.Length ? wrestler.AbilitySet[i] : null;
			if (mMoveTiles[i] == null && ability != null && MoveTilePrefab != null)
			{
				GameObject tileObject = MoveSlotNodes[i].InstantiateAsChild(MoveTilePrefab);
				mMoveTiles[i] = tileObject != null ? tileObject.GetComponent<MoveTileScript>() : null;
			}
			if (mMoveTiles[i] == null)
			{
				continue;
			}
			mMoveTiles[i].gameObject.SetActive(ability != null);
			if (ability != null)
			{
				mMoveTiles[i].Wrestler = wrestler;
				mMoveTiles[i].Populate(ability, i);
			}
		}
	}

	/// <summary>
	/// The posters the player can trade up into the target: those held at least SWAP_POSTER_COUNT
	/// times, of the target's move colour and one star below it.
	/// </summary>
	public List<PosterData> FindLowPostersToSwap(PosterData target)
	{
		List<PosterData> posters = new List<PosterData>();
		if (target == null)
		{
			return posters;
		}
		foreach (KeyValuePair<PosterData, int> pair in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters)
		{
			PosterData poster = pair.Key;
			if (poster != null && poster != target && pair.Value >= SWAP_POSTER_COUNT
				&& poster.AbilityColor == target.AbilityColor && poster.Rarity == target.Rarity - 1)
			{
				posters.Add(poster);
			}
		}
		return posters;
	}
}
