using System;
using System.Collections.Generic;

namespace TelriLia
{
	/// <summary>
	/// One platform's ad plugin: banners, interstitials, rewarded (incentivized) videos and the
	/// offer wall, and the targeting facts the ad networks are given. Each platform has its own
	/// implementation (AdsManagerAndroid, AdsManageriOS, and AdsManagerStub where there is none).
	/// </summary>
	public interface IAdsManager
	{
		/// <summary>
		/// The plugin's reports on its rewarded videos, offer wall and interstitials.
		/// </summary>
		event Action<string> OnIncentivizedLoaded;
		event Action<string> OnIncentivizedLoadFailed;
		event Action OnIncentivizedShown;
		event Action<string> OnIncentivizedShowFailed;
		event Action OnIncentivizedFinished;
		event Action OnOfferWallLoaded;
		event Action<string> OnOfferWallLoadFailed;
		event Action OnOfferWallShown;
		event Action<string> OnOfferWallShowFailed;
		event Action OnOfferWallFinished;
		event Action OnInterstitialLoaded;
		event Action<string> OnInterstitialLoadFailed;
		event Action OnInterstitialShown;
		event Action<string> OnInterstitialShowFailed;
		event Action OnInterstitialFinished;

		void Init();

		/// <summary>
		/// Starts the plugin once; isDebug asks for its test mode.
		/// </summary>
		void Init(bool isDebug);

		string GetAdsSDKVersion();

		/// <summary>
		/// Where the banner goes, in screen pixels.
		/// </summary>
		void SetBannerLayout(int x, int y, int width, int height);

		void ShowBanner();

		void HideBanner();

		int GetBannerWidthPxl();

		int GetBannerHeightPxl();

		void LoadInterstitial();

		void ShowInterstitial();

		void SetInterstitialKeywords(Dictionary<string, string> keywords);

		/// <summary>
		/// Loads a rewarded video for this zone (placement).
		/// </summary>
		void LoadIncentivized(string zoneId);

		void ShowIncentivized(string zoneId);

		/// <summary>
		/// True when a rewarded video for this zone is loaded and can be shown now.
		/// </summary>
		bool IsIncentivizedAvailable(string zoneId);

		void LoadOfferWall();

		void ShowOfferWall();

		void SetUserId(string userId);

		void SetBirthday(string networkName, int year, int month, int day);

		void SetAge(string networkName, int age);

		void SetGender(string networkName, string gender);

		void SetLocationTracking(string networkName, bool trackingEnabled);
	}
}
