/*
 * A no-op IAdsManager for builds with no native ads layer. Every command does nothing, and the
 * queries return fixed values: no incentivized ad available, "Not Available" as the SDK version
 * and zero banner size. Callers can therefore use it like a real manager without null checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelriLia
{
    public class AdsManagerStub : AdsManagerEvents, IAdsManager
    {
        public AdsManagerStub()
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
        
        public void SetBirthday(string networkName, int year, int month, int day)
        {
        }

        public void SetAge(string networkName, int age)
        {
        }
        
        public void SetGender(string networkName, string gender)
        {
        }
        
        public void SetLocationTracking(string networkName, bool trackingEnabled)
        {
        }
        
        /// <summary>
        /// Extra method not defined by the Android or iOS managers. Here it does nothing.
        /// </summary>
        public void TrackIap(string item, int priceUSCents, string currency)
        {
        }

        public void SetInterstitialKeywords(Dictionary<string, string> keywords)
        {
        }

        public bool IsIncentivizedAvailable(string zoneId)
        {
            // Always false, so callers never attempt to show an incentivized ad through this
            // manager.
            return false;
        }
        
        public string GetAdsSDKVersion()
        {
        	return "Not Available";
        }
        
        public int GetBannerWidthPxl()
        {
    		// Zero width and height let layout code reserve no banner space.
    		return 0;
        }
        
        public int GetBannerHeightPxl()
        {
    		return 0;
        }
	
	}
}
