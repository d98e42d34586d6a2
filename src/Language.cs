/// <summary>
/// The language the game's text is shown in, and its texts by key.
/// </summary>
public static class Language
{
	/// <summary>
	/// The language of the strings table the game loads (KFFLocalization reads Strings/en).
	/// </summary>
	public static LanguageCode CurrentLanguage()
	{
		return LanguageCode.EN;
	}

	/// <summary>
	/// The text for a key, or the key itself when the table has no entry for it.
	/// </summary>
	public static string Get(string key)
	{
		return KFFLocalization.Get(key);
	}
}
