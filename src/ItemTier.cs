/// <summary>
/// The metal tiers of an item under their upper-case names, as the older screens write them. Each
/// is the matching WrestlerTier, so a WrestlerTier can be switched over with these names.
/// </summary>
public static class ItemTier
{
	public const WrestlerTier BRONZE = WrestlerTier.Bronze;

	public const WrestlerTier SILVER = WrestlerTier.Silver;

	public const WrestlerTier GOLD = WrestlerTier.Gold;
}
