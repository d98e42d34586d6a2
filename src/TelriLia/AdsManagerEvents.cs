using System;

namespace TelriLia
{
	/// <summary>
	/// The reports an ad plugin gives on its rewarded videos, offer wall and interstitials, which
	/// every platform's ads manager carries.
	/// </summary>
	public abstract class AdsManagerEvents
	{
		public event Action<string> OnIncentivizedLoaded;
		public event Action<string> OnIncentivizedLoadFailed;
		public event Action OnIncentivizedShown;
		public event Action<string> OnIncentivizedShowFailed;
		public event Action OnIncentivizedFinished;
		public event Action OnOfferWallLoaded;
		public event Action<string> OnOfferWallLoadFailed;
		public event Action OnOfferWallShown;
		public event Action<string> OnOfferWallShowFailed;
		public event Action OnOfferWallFinished;
		public event Action OnInterstitialLoaded;
		public event Action<string> OnInterstitialLoadFailed;
		public event Action OnInterstitialShown;
		public event Action<string> OnInterstitialShowFailed;
		public event Action OnInterstitialFinished;
	}
}
