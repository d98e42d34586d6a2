/// <summary>
/// The metal tier of a wrestler card, below its star rarity. The order matters: each tier is one
/// above the one before it (Bronze + 1 is Silver), and the value indexes the per-tier art arrays.
/// </summary>
public enum WrestlerTier
{
	Bronze,
	Silver,
	Gold,
}

/// <summary>
/// Text for a WrestlerTier.
/// </summary>
public static class WrestlerTierExtensions
{
	/// <summary>
	/// The tier's name in the current language, from the !!TIER_BRONZE, !!TIER_SILVER and
	/// !!TIER_GOLD strings.
	/// </summary>
	public static string ToLocalizedString(this WrestlerTier tier)
	{
		return LORNETIALocalization.Get("!!TIER_" + tier.ToString().ToUpperInvariant());
	}
}
