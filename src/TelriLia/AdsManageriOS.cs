/*
 * The iOS IAdsManager, where every command is an empty body and the queries return false, "Not
 * Available" and zero banner size, just like the stub. The host object passed to the constructor
 * is not kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelriLia
{
	public class AdsManageriOS : AdsManagerEvents, IAdsManager
	{
		// banner configuration rule: 320 X 50 for phone, 728 X 90 for tablet
		private const int PHONE_BANNER_WIDTH_POINT = 320;
		private const int TABLET_BANNER_WIDTH_POINT = 728;
		private const int PHONE_BANNER_HEIGHT_POINT = 50;
		private const int TABLET_BANNER_HEIGHT_POINT = 90;
	
		public AdsManageriOS (GameObject host)
		{
			
		}
	
		public void Init()
		{
		}
		
		public void Init(bool isDebug)
		{
		}
	
		public void SetBannerLayout(int x, int y, int width, int height)
		{			
		}
	
		public void ShowBanner()
		{
		}

		public void HideBanner()
		{
		}
		
		public void LoadInterstitial()
		{
		}
	
		public void ShowInterstitial()
		{
		}

		public void LoadIncentivized(string zoneId)
		{
		}
	
		public void ShowIncentivized(string zoneId)
		{
		}

		public void LoadOfferWall()
		{
		}

		public void ShowOfferWall()
		{
		}
		
		public void SetUserId(string userId)
		{
		}
		
		public void SetGender(string networkName, string gender)
		{
		}
	
		public void SetBirthday(string networkName, int year, int month, int day)
		{
		}

		public void SetAge(string networkName, int age)
		{
		}

		public void SetLocationTracking(string networkName, bool trackingEnabled)
		{
		}
		
		public void SetInterstitialKeywords(Dictionary<string, string> keywords)
		{
		}

		/// <summary>
		/// Instance no-op. It shares only its name with the static AdEventComposer.TrackAd, which
		/// parses and reports messages.
		/// </summary>
		public void TrackAd(string msg)
		{
		}
		
		public bool IsIncentivizedAvailable(string zoneId)
		{
			return false;
		}

		public string GetAdsSDKVersion()
		{
			return "Not Available";
		}
		
		public int GetBannerWidthPxl()
		{
    		// Returns zero regardless of device, so the phone and tablet size constants above do
    		// not affect the result.
    		return 0;
		}
    
		public int GetBannerHeightPxl()
		{
    		return 0;
		}
	}
}
