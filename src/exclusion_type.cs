/// <summary>
/// The idle pose group a strike variation is excluded in (StrikeExclusionScript): standing is idle
/// states 0 and 1, corner 2 and 3, ground 4 and up.
/// </summary>
public enum exclusion_type
{
	standing,
	corner,
	ground
}
