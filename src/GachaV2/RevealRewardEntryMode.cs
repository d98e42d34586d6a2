/// <summary>
/// How a revealed reward slot plays out, from which of its entries exist and whether each is
/// new or a duplicate: a single item (new or duplicated), or a superstar poster with a gear
/// (skin) extra, each of the two new or duplicated.
/// </summary>
public enum RevealRewardEntryMode
{
	NEW_SINGLE_ONLY,
	DUPLICATED_SINGLE_ONLY,
	NEW_SUPER_STAR_NEW_GEAR_GACHA,
	NEW_SUPER_STAR_DUPLICATED_GEAR_GACHA,
	DUPLICATED_SUPER_STAR_NEW_GEAR_GACHA,
	DUPLICATED_SUPER_STAR_DUPLICATED_GEAR_GACHA,
}
