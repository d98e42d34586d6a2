/*
 * Supplies the Android-specific parts of the analytics service: an Android batch repository,
 * device identifiers reported as device properties, and the properties sent at registration.
 * TrackStandardProperties caches each identifier in PlayerPrefs and reports it again only when the
 * current value differs from the cached one. PopulateRegistrationProperties is a coroutine that
 * adds identifiers and store and platform tags, and it waits for the Google Play advertising id
 * before finishing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	public class AnalyticsServiceAndroid : AnalyticsService
	{
		public AnalyticsServiceAndroid()
		{
		}

		#region AnalyticsService implementation

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void CreateBatchRepository()
		{
			batchRepository = new AndroidEventBatchRepository();
		}
		
		protected override void TrackStandardProperties()
		{
			base.TrackStandardProperties();
			
			string imei = NativeInfo.GetIMEI(false);
			// PlayerPrefs.GetString returns an empty string for a missing key, so on the first run
			// any non-empty IMEI differs and is sent. An empty IMEI is never sent or cached.
			if (!string.IsNullOrEmpty(imei) && imei != PlayerPrefs.GetString("Cymetec.Analytics.sys.imei"))
			{
				SetDeviceProperty("sys.imei", imei);
				
				PlayerPrefs.SetString("Cymetec.Analytics.sys.imei", imei);
			}
			
			string serial = NativeInfo.GetSerialNumber(false);
			// Unlike the IMEI, the remaining identifiers are not checked for emptiness; each is
			// sent whenever it differs from the cached string.
			if (serial != PlayerPrefs.GetString("Cymetec.Analytics.sys.serial"))
			{
				SetDeviceProperty("sys.serial", serial);
				
				PlayerPrefs.SetString("Cymetec.Analytics.sys.serial", serial);
			}
			
			string android_id = NativeInfo.GetAndroidID(false);
			if (android_id != PlayerPrefs.GetString("Cymetec.Analytics.sys.android_id"))
			{
				SetDeviceProperty("sys.android_id", android_id);
				
				PlayerPrefs.SetString("Cymetec.Analytics.sys.android_id", android_id);
			}
			
			string mac_address = NativeInfo.GetMacAddress(false);
			if (mac_address != PlayerPrefs.GetString("Cymetec.Analytics.sys.mac_address"))
			{
				SetDeviceProperty("sys.mac_address", mac_address);
				
				PlayerPrefs.SetString("Cymetec.Analytics.sys.mac_address", mac_address);
			}
			
			string android_version_code = NativeInfo.GetAppBuildNumber(false);	// this is the 'versionCode' in the manifest
			if (android_version_code != PlayerPrefs.GetString("Cymetec.Analytics.sys.android_version_code"))
			{
				int android_version_code_int = 0;
				// The version code is sent as an int when it parses, so "42" becomes 42, and as
				// the raw string otherwise; the cache always keeps the string form.
				if (int.TryParse(android_version_code, out android_version_code_int))
				{
					SetDeviceProperty("sys.android_version_code", android_version_code_int);
				}
				else
				{
					SetDeviceProperty("sys.android_version_code", android_version_code);
				}
				
				PlayerPrefs.SetString("Cymetec.Analytics.sys.android_version_code", android_version_code);
			}
		}
		
		protected override IEnumerator PopulateRegistrationProperties(Dictionary<string, object> registrationProperties)
		{
			// all this information is specific to this device, and therefore belongs w/ the device details
			string imei = NativeInfo.GetIMEI(false);
			if (!string.IsNullOrEmpty(imei))
			{
				registrationProperties["sys.imei"] = imei;
			}

			registrationProperties["sys.serial"] = NativeInfo.GetSerialNumber(false);
			registrationProperties["sys.android_id"] = NativeInfo.GetAndroidID(false);
			registrationProperties["sys.mac_address"] = NativeInfo.GetMacAddress(false);
			
			registrationProperties["sys.store"] = "Google";
			
			float begin = Time.time;
			// Polls once per frame until the ad id arrives or more than 10 seconds of Time.time
			// have passed, so registration waits at most about 10 seconds.
			while (string.IsNullOrEmpty(CymetecPlatform.Instance.GooglePlayAdId))
			{
				yield return null;
				
				if (Time.time - begin > 10f)
					break;
			}
			
			// The value "none" is treated like a missing id and is left out.
			if (!string.IsNullOrEmpty(CymetecPlatform.Instance.GooglePlayAdId) && CymetecPlatform.Instance.GooglePlayAdId != "none")
			{
				registrationProperties["sys.google_advertising_id"] = CymetecPlatform.Instance.GooglePlayAdId;
			}
			
			registrationProperties["sys.platform"] = "android";
		}
		#endregion
	}
}
