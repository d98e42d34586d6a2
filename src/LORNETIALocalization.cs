using System.Globalization;

/// <summary>
/// The game's access to the strings table (KFFLocalization), and number formatting for the texts
/// it shows.
/// </summary>
public static class LORNETIALocalization
{
	/// <summary>
	/// The text for a key, or the key itself when the table has no entry for it.
	/// </summary>
	public static string Get(string key)
	{
		return KFFLocalization.Get(key);
	}

	/// <summary>
	/// A whole number with thousands separators, as shown on store tiles: 12500 gives "12,500".
	/// </summary>
	public static string GetFormattedNumber(int number)
	{
		return number.ToString("N0", CultureInfo.InvariantCulture);
	}
}
