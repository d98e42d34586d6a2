/// <summary>
/// The languages the game's text comes in, by their two-letter code (the name in lower case is
/// the code, e.g. "en"). The game ships English only.
/// </summary>
public enum LanguageCode
{
	EN
}
