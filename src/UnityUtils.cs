using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helpers for what the screens show: formatted numbers, and texts and objects that may be unset.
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

	/// <summary>
	/// Shows the text on the label, when the label is there; null shows as empty.
	/// </summary>
	public static void SetText(Text label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}

	/// <summary>
	/// Shows or hides the object, when it is there.
	/// </summary>
	public static void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}

	/// <summary>
	/// The colour an HTML colour text gives ("#RRGGBB" or "#RRGGBBAA"; the "#" may be
	/// left out), or defaultValue when the text is empty or no colour.
	/// </summary>
	public static Color ParseHtmlColor(string text, Color defaultValue)
	{
		if (string.IsNullOrEmpty(text))
		{
			return defaultValue;
		}
		if (!text.StartsWith("#"))
		{
			text = "#" + text;
		}
		Color color;
		return ColorUtility.TryParseHtmlString(text, out color) ? color : defaultValue;
	}

	/// <summary>
	/// The colour in the dictionary's key as an HTML colour text, or defaultValue.
	/// </summary>
	public static Color LoadHtmlColor(Dictionary<string, object> dict, string key, Color defaultValue)
	{
		return ParseHtmlColor(TFUtils.TryLoadString(dict, key), defaultValue);
	}
}
