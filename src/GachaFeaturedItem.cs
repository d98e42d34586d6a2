/// <summary>
/// An item a gacha features on its loot tiles, with the features of it the tiles point out (one
/// per tile: a move, the health, the era, and so on).
/// </summary>
public class GachaFeaturedItem
{
	public InventoryItem item;

	public GachaFeaturedFeature[] feature_list;
}
