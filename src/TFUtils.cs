using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Shared helpers: readers for the Dictionary&lt;string, object&gt; that JSON parses into, the server
/// clock and epoch conversions, the streaming-assets path and the log.
/// </summary>
/// <remarks>
/// A dictionary value may be a string, a whole or fractional number of any width, a bool, a list or
/// a dictionary; the readers convert between these. A reader given a default returns it when the
/// key is missing or its value is null. A reader without one returns the type's empty value then
/// (0, false, null), so a missing "timeExpire" loads as 0 and a missing list as null. A value that
/// is there but cannot be read as the type throws (FormatException, InvalidCastException,
/// OverflowException), except in the TryLoad readers, which return null instead.
/// </remarks>
public static class TFUtils
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Server clock minus this device's clock, set by UpdateServerTime.
	/// </summary>
	private static TimeSpan s_ServerTimeOffset = TimeSpan.Zero;

	private static bool s_Initialized;

	private static bool s_AmazonDevice;

	/// <summary>
	/// Called by each new Session before anything else: reads the device facts once and logs it.
	/// </summary>
	public static void Init()
	{
		s_AmazonDevice = DetectAmazonDevice();
		if (!s_Initialized)
		{
			s_Initialized = true;
			DebugLog("TFUtils initialized on " + SystemInfo.deviceModel);
		}
	}

	/// <summary>
	/// True on an Amazon (Fire/Kindle) device, whose store and version keys differ from Android's.
	/// </summary>
	public static bool AmazonDevice
	{
		get
		{
			if (!s_Initialized)
			{
				s_AmazonDevice = DetectAmazonDevice();
			}
			return s_AmazonDevice;
		}
	}

	private static bool DetectAmazonDevice()
	{
		string model = SystemInfo.deviceModel;
		return model != null && model.StartsWith("Amazon", StringComparison.OrdinalIgnoreCase);
	}

	#region Log

	public static void DebugLog(string message)
	{
		Debug.Log(message);
	}

	public static void ErrorLog(string message)
	{
		Debug.LogError(message);
	}

	#endregion

	#region Files

	/// <summary>
	/// Full path of a file shipped in StreamingAssets. On a device that packs them in an archive the
	/// path is a URL ("://"), which callers read through the web instead of File.
	/// </summary>
	public static string GetStreamingAssetsFile(string fileName)
	{
		return Path.Combine(Application.streamingAssetsPath, fileName);
	}

	#endregion

	#region Server time

	/// <summary>
	/// Now on the server's clock, in UTC: this device's clock moved by the offset last taken from
	/// the server. Until the server has answered it is the device's own UTC time.
	/// </summary>
	public static DateTime ServerTimeUtc
	{
		get { return DateTime.UtcNow + s_ServerTimeOffset; }
	}

	/// <summary>
	/// Takes the server's current time. A time with no zone is taken to be UTC.
	/// </summary>
	public static void UpdateServerTime(DateTime serverTime)
	{
		s_ServerTimeOffset = ToUtc(serverTime) - DateTime.UtcNow;
	}

	/// <summary>
	/// The UTC time of a server timestamp in milliseconds since 1970.
	/// </summary>
	public static DateTime ServerTimestamp(long epochMillis)
	{
		return EpochTimeMillisToUTC(epochMillis);
	}

	/// <summary>
	/// The next server time, strictly after now, that falls on the given weekday at hour:minute UTC.
	/// Asked on that weekday before that time, it is today.
	/// </summary>
	public static DateTime ServerTimeNextDate(DayOfWeek day, int hour, int minute)
	{
		DateTime now = ServerTimeUtc;
		DateTime next = DateTime.SpecifyKind(now.Date, DateTimeKind.Utc).AddHours(hour).AddMinutes(minute);
		int daysAhead = ((int)day - (int)next.DayOfWeek + 7) % 7;
		next = next.AddDays(daysAhead);
		if (next <= now)
		{
			next = next.AddDays(7);
		}
		return next;
	}

	/// <summary>
	/// Now on the server's clock, in milliseconds since 1970.
	/// </summary>
	public static long EpochTimeMillis()
	{
		return UTCToEpochTimeMillis(ServerTimeUtc);
	}

	/// <summary>
	/// Milliseconds since 1970 of a time; a local time is converted to UTC first and a time with no
	/// zone is taken to be UTC.
	/// </summary>
	public static long UTCToEpochTimeMillis(DateTime time)
	{
		return (long)(ToUtc(time) - Epoch).TotalMilliseconds;
	}

	public static DateTime EpochTimeMillisToUTC(long epochMillis)
	{
		return Epoch.AddMilliseconds(epochMillis);
	}

	private static DateTime ToUtc(DateTime time)
	{
		if (time.Kind == DateTimeKind.Local)
		{
			return time.ToUniversalTime();
		}
		return DateTime.SpecifyKind(time, DateTimeKind.Utc);
	}

	#endregion

	#region Text

	/// <summary>
	/// True when every character is an ASCII letter, an ASCII digit or a space (names keep their
	/// spaces; the blank check is the caller's).
	/// </summary>
	public static bool IsLetterOrDigit(string text)
	{
		if (text == null)
		{
			return false;
		}
		foreach (char c in text)
		{
			bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ';
			if (!ok)
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region Dictionary readers

	/// <summary>
	/// The value under key, or null when the key is missing (or the dictionary is null).
	/// </summary>
	private static object GetValue(Dictionary<string, object> dict, string key)
	{
		object value;
		if (dict != null && key != null && dict.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// An empty or blank string counts as no value, as a table cell left empty does.
	/// </summary>
	private static bool IsEmpty(object value)
	{
		if (value == null)
		{
			return true;
		}
		string s = value as string;
		return s != null && s.Trim().Length == 0;
	}

	private static string ToText(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return s;
		}
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	private static int ToInt(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
		return Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	private static long ToLong(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return long.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
		return Convert.ToInt64(value, CultureInfo.InvariantCulture);
	}

	private static uint ToUint(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return uint.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
		return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
	}

	private static ulong ToULong(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return ulong.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
		return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
	}

	private static float ToFloat(object value)
	{
		string s = value as string;
		if (s != null)
		{
			return float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		return Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A bool, a number (non-zero is true) or a string: "true"/"false" in any case, "yes"/"no", or
	/// a number.
	/// </summary>
	private static bool ToBool(object value)
	{
		if (value is bool)
		{
			return (bool)value;
		}
		string s = value as string;
		if (s != null)
		{
			string t = s.Trim().ToLowerInvariant();
			if (t == "true" || t == "yes")
			{
				return true;
			}
			if (t == "false" || t == "no")
			{
				return false;
			}
			return double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture) != 0.0;
		}
		return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
	}

	/// <summary>
	/// The value as text (numbers written with '.'), or null when missing.
	/// </summary>
	public static string LoadString(Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		return value == null ? null : ToText(value);
	}

	public static string LoadString(Dictionary<string, object> dict, string key, string defaultValue)
	{
		object value = GetValue(dict, key);
		return value == null ? defaultValue : ToText(value);
	}

	/// <summary>
	/// The value as text, or null when it is missing or null.
	/// </summary>
	public static string TryLoadString(Dictionary<string, object> dict, string key)
	{
		return LoadString(dict, key);
	}

	/// <summary>
	/// The value read as a localization key (the default when missing) and looked up; an empty key
	/// gives the empty text without a lookup.
	/// </summary>
	public static string LoadLocalizedString(Dictionary<string, object> dict, string key, string defaultValue)
	{
		string locKey = LoadString(dict, key, defaultValue);
		if (string.IsNullOrEmpty(locKey))
		{
			return locKey;
		}
		return LORNETIALocalization.Get(locKey);
	}

	/// <summary>
	/// Also usable as dict.LoadInt(key, fallback).
	/// </summary>
	public static int LoadInt(this Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? 0 : ToInt(value);
	}

	public static int LoadInt(this Dictionary<string, object> dict, string key, int defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToInt(value);
	}

	/// <summary>
	/// The value as an int, or null when it is missing, empty or not a whole number.
	/// </summary>
	public static int? TryLoadInt(Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		if (IsEmpty(value))
		{
			return null;
		}
		try
		{
			return ToInt(value);
		}
		catch (FormatException)
		{
			return null;
		}
		catch (InvalidCastException)
		{
			return null;
		}
		catch (OverflowException)
		{
			return null;
		}
	}

	public static long LoadLong(Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? 0L : ToLong(value);
	}

	public static long LoadLong(Dictionary<string, object> dict, string key, long defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToLong(value);
	}

	public static uint LoadUint(Dictionary<string, object> dict, string key, uint defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToUint(value);
	}

	public static ulong LoadULong(Dictionary<string, object> dict, string key, ulong defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToULong(value);
	}

	public static float LoadFloat(Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? 0f : ToFloat(value);
	}

	public static float LoadFloat(Dictionary<string, object> dict, string key, float defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToFloat(value);
	}

	public static bool LoadBool(Dictionary<string, object> dict, string key, bool defaultValue)
	{
		object value = GetValue(dict, key);
		return IsEmpty(value) ? defaultValue : ToBool(value);
	}

	/// <summary>
	/// The list under key, or null when missing. A list of another element type is copied with each
	/// element cast to T.
	/// </summary>
	public static List<T> LoadList<T>(Dictionary<string, object> dict, string key)
	{
		object value = GetValue(dict, key);
		if (value == null)
		{
			return null;
		}
		List<T> list = value as List<T>;
		if (list != null)
		{
			return list;
		}
		List<T> result = new List<T>();
		foreach (object item in (System.Collections.IEnumerable)value)
		{
			result.Add((T)item);
		}
		return result;
	}

	/// <summary>
	/// The dictionary under key, or null when missing; any other value throws InvalidCastException.
	/// </summary>
	public static Dictionary<string, object> LoadDict(Dictionary<string, object> dict, string key)
	{
		return (Dictionary<string, object>)GetValue(dict, key);
	}

	/// <summary>
	/// The dictionary under key, or null when it is missing or not a dictionary.
	/// </summary>
	public static Dictionary<string, object> TryLoadDict(Dictionary<string, object> dict, string key)
	{
		return GetValue(dict, key) as Dictionary<string, object>;
	}

	#endregion
}
