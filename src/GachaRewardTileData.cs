/// <summary>
/// One line of a gacha's loot table as a reward tile shows it: the kind of reward, the item, and
/// the range it comes in (amounts, or for wrestlers rarity * tier count + tier), and whether it
/// is the table's chase prize.
/// </summary>
public class GachaRewardTileData
{
	public GachaRewardType type;

	public InventoryItem itemRewarded;

	/// <summary>
	/// The lowest and highest value the line gives; equal for a fixed value.
	/// </summary>
	public int min;

	public int max;

	/// <summary>
	/// The table's headline prize, drawn on the special card background.
	/// </summary>
	public bool isChasePrize;
}
