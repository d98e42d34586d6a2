using System.Globalization;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// Facts about the device and the app for analytics. On a host that is not a phone, the phone
	/// identifiers (IMEI, serial, Android ID, MAC address) are empty and push notifications are
	/// off. The refresh flags ask for the value to be read again; the host's values do not change
	/// while it runs, so they change nothing here.
	/// </summary>
	public static class NativeInfo
	{
		/// <summary>
		/// The value reported when the platform has none, as the collector expects.
		/// </summary>
		public const string PLATFORM_OTHER = "other";

		public static string GetPackageName(bool refresh = false)
		{
			return Application.identifier;
		}

		public static string GetAppVersion()
		{
			return Application.version;
		}

		/// <summary>
		/// The build number of the app; "0" where the platform has none.
		/// </summary>
		public static string GetAppBuildNumber(bool refresh = false)
		{
			return "0";
		}

		public static string GetOSVersion()
		{
			return SystemInfo.operatingSystem;
		}

		/// <summary>
		/// The user's language and region, e.g. "en-US".
		/// </summary>
		public static string GetLocale()
		{
			return CultureInfo.CurrentCulture.Name;
		}

		public static string GetPlatform()
		{
			return PLATFORM_OTHER;
		}

		public static bool GetPushNotificationsEnabled()
		{
			return false;
		}

		/// <summary>
		/// The battery charge from 0 to 1, or -1 when it is not known.
		/// </summary>
		public static float GetBatteryLevel()
		{
			return -1f;
		}

		public static string GetIMEI(bool refresh = false)
		{
			return string.Empty;
		}

		public static string GetSerialNumber(bool refresh = false)
		{
			return string.Empty;
		}

		public static string GetAndroidID(bool refresh = false)
		{
			return string.Empty;
		}

		public static string GetMacAddress(bool refresh = false)
		{
			return string.Empty;
		}
	}
}
