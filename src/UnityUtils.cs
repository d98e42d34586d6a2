using System.Globalization;

/// <summary>
/// Formatting helpers for on-screen numbers.
/// </summary>
public static class UnityUtils
{
	/// <summary>
	/// A count short enough for a small label: below 100,000 in full with group separators
	/// ("99,999"), above that cut down (never rounded up) to thousands, millions or billions with
	/// at most three digits, one decimal when it fits: 123456 gives "123K", 1234567 gives "1.2M",
	/// 98765432 gives "98.7M".
	/// </summary>
	public static string FormatTruncateLargeNum(long value)
	{
		if (value < 0)
		{
			return "-" + FormatTruncateLargeNum(-value);
		}
		if (value < 100000)
		{
			return value.ToString("#,##0", CultureInfo.InvariantCulture);
		}

		string suffix;
		long unit;
		if (value < 1000000L)
		{
			unit = 1000L;
			suffix = "K";
		}
		else if (value < 1000000000L)
		{
			unit = 1000000L;
			suffix = "M";
		}
		else
		{
			unit = 1000000000L;
			suffix = "B";
		}

		long whole = value / unit;
		if (whole >= 100)
		{
			return whole.ToString(CultureInfo.InvariantCulture) + suffix;
		}
		long tenth = (value % unit) / (unit / 10);
		if (tenth == 0)
		{
			return whole.ToString(CultureInfo.InvariantCulture) + suffix;
		}
		return whole.ToString(CultureInfo.InvariantCulture) + "." + tenth.ToString(CultureInfo.InvariantCulture) + suffix;
	}
}
