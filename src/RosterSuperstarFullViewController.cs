using UnityEngine;

/// <summary>
/// The full view of one superstar with its row of rarity stars; the fuse and evolution screens
/// light its stars one by one as the wrestler goes up.
/// </summary>
public class RosterSuperstarFullViewController : UIScreen
{
	/// <summary>
	/// The line-up slot (0 for the first) of the wrestler the roster screens are managing for the
	/// prep or PVP screen that opened them.
	/// </summary>
	public static int ManagingSlot;

	/// <summary>
	/// The stars, first star first.
	/// </summary>
	public RarityStarTileScript[] Stars;

	/// <summary>
	/// Shows the star at this index in the tier's colour, or as the tier's blank star when empty.
	/// </summary>
	public void SetFusedStar(int index, WrestlerTier tier, bool empty)
	{
		if (Stars != null && index >= 0 && index < Stars.Length)
		{
			SetFusedStar(Stars[index], tier, empty);
		}
	}

	/// <summary>
	/// Shows the star tile in the tier's colour, or as the tier's blank star when empty.
	/// </summary>
	public void SetFusedStar(RarityStarTileScript tile, WrestlerTier tier, bool empty)
	{
		if (tile == null)
		{
			return;
		}
		tile.gameObject.SetActive(true);
		if (empty)
		{
			tile.SetBlankStarColor(tier);
		}
		else
		{
			tile.SetStarColor(tier);
		}
	}
}
