/// <summary>
/// The older name of the game's text lookup, kept for the XML rows that still use it; it hands on
/// to LORNETIALocalization.
/// </summary>
public static class Localizer
{
	/// <summary>
	/// The text for a key, or the key itself when the strings table has none.
	/// </summary>
	public static string Get(string key)
	{
		return LORNETIALocalization.Get(key);
	}

	/// <summary>
	/// The suffix added to asset bundle names that exist once per language. Only the English strings
	/// table ships, so every language reads the plain bundles and the suffix is empty.
	/// </summary>
	public static string GetStringPathSuffix()
	{
		return string.Empty;
	}
}
