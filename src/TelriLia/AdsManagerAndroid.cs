/*
 * Implements IAdsManager on Android by forwarding each call as a static call on a Java class
 * through AndroidJavaClass. Init creates that class once, and the isAdsSdkLoaded flag makes most
 * later calls no-ops until Init has run. GetAdsSDKVersion, IsIncentivizedAvailable and
 * SetInterstitialKeywords skip that check, so they need Init first, while adsJavaClass is still
 * null before it. Banner sizes are computed locally from fixed dp constants and the screen
 * density.
 */
using System.Collections.Generic;
using UnityEngine;
using Cymetec;

namespace TelriLia
{
	public class AdsManagerAndroid : AdsManagerEvents, IAdsManager
	{
		private const int ANDROID_BANNER_WIDTH_DP = 320;
		private const int ANDROID_BANNER_HEIGHT_DP = 50;
		
		private AndroidJavaClass adsJavaClass;
		
		private bool isAdsSdkLoaded = false;
		
		public AdsManagerAndroid (GameObject host)
		{
		}
		
		// To init() without param for backward compatibility
		public void Init()
		{
			Init(false);
		}
	
		public void Init(bool isDebug)
		{
			// The flag makes repeated Init calls harmless: the Java class is created and
			// initialised only once.
			if (!isAdsSdkLoaded)
			{
				adsJavaClass = new AndroidJavaClass("com.cymetec.ads.unity.UnityAdsManager");
				CymetecPlatformConfig platformConfig = CymetecPlatformConfig.LoadFromResources();
				// The debug flag sent to Java is the inverse of ProductionMode in the platform
				// config loaded from resources.
				adsJavaClass.CallStatic("init", new object[] {!platformConfig.ProductionMode});
				isAdsSdkLoaded = true;
			}
		}
		
		public string GetAdsSDKVersion()
		{
			return adsJavaClass.CallStatic<string>("getAdsSDKVersion");
		}
		
		public bool IsIncentivizedAvailable(string zoneId)
		{
			return adsJavaClass.CallStatic<bool>("isIncentivizedAvailable", new object[] {zoneId});
		}
		
		public void SetBannerLayout(int x, int y, int width, int height)
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("setBannerLayout", new object[] {x, y, width, height});
			}
		}
		
		public void ShowBanner()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("showBanner");
			}
		}
	
		public void HideBanner()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("hideBanner");
			}
		}
		
		public void LoadInterstitial()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("loadInterstitial");
			}
		}
		
		public void ShowInterstitial()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("showInterstitial");
			}
		}
	
		public void LoadIncentivized(string zoneId)
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("loadIncentivized", new object[] {zoneId});
			}
		}
		
		public void ShowIncentivized(string zoneId)
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("showIncentivized", new object[] {zoneId});
			}
		}
	
		public void LoadOfferWall()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("loadOfferWall");
			}
		}
		
		public void ShowOfferWall()
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("showOfferWall");
			}
		}
		
		public void SetUserId(string userId)
		{
			if (isAdsSdkLoaded)
			{
				adsJavaClass.CallStatic("putAdsUserId", new object[] {userId});
			}
		}
	
		public void SetGender(string networkName, string gender)
		{
			// Any exception from the Java call is swallowed, so a failed demographic setter leaves
			// no trace. The same holds for the birthday, age and location setters.
			try
			{
				if (isAdsSdkLoaded)
				{
					adsJavaClass.CallStatic("putAdsGender", new object[] { networkName, gender });
				}
			}
			catch
			{}
			
		}
	
		public void SetBirthday(string networkName, int year, int month, int day)
		{
			try
			{
				if (isAdsSdkLoaded)
				{
					// No zero padding is applied: year 1990, month 3, day 7 becomes "1990-3-7".
					string date = year + "-" + month + "-" + day;
					adsJavaClass.CallStatic("putAdsBirthday", new object[] { networkName, date });
				}
			}
			catch
			{}
			
		}
	
		public void SetAge(string networkName, int age)
		{
			try{
				if (isAdsSdkLoaded)
				{
					adsJavaClass.CallStatic("putAdsAge", new object[] { networkName, age });
				}	
			}
			catch
			{}
		}
	
		public void SetLocationTracking(string networkName, bool trackingEnabled)
		{
			try
			{
				if (isAdsSdkLoaded)
				{
					adsJavaClass.CallStatic("putAdsLocationTracking", new object[] { networkName, trackingEnabled });
				}
			}
			catch
			{}	
		}
		
		public void SetInterstitialKeywords(Dictionary<string, string> keywords)
		{
			// Sends one Java call per entry. A null dictionary throws here.
			foreach (KeyValuePair<string, string> entry in keywords)
			{
				adsJavaClass.CallStatic("putAdsKeyword", new object[] { entry.Key, entry.Value});
			}
		}
		
		public int GetBannerWidthPxl()
		{
    		// Converts dp to pixels at the 160 dpi baseline and truncates. At 480 dpi, 320 dp
    		// gives 960 px and the 50 dp height gives 150 px.
    		return (int)(ANDROID_BANNER_WIDTH_DP * Screen.dpi / 160);
		}
    
		public int GetBannerHeightPxl()
		{
			return (int)(ANDROID_BANNER_HEIGHT_DP * Screen.dpi / 160);
		}
	}
}
