/*
 * Turns ad lifecycle reports into custom analytics events. TrackAd and TrackAdReward parse
 * comma-separated messages into an AdEvent, an AdType and a dictionary of extras, while
 * FabricateFailureEvent builds the same kind of event from typed arguments and per-type default
 * mediator and network names. GetFunnelId ties the events of one ad flow together through ids held
 * on the FunnelIdManager singleton. getPlacement reads show placement names from the
 * PlacementNameManager singleton. Each path ends in SendEvent, which names the event after the
 * lowercased enum value.
 */
namespace TelriLia
{
	public class AdEventComposer
	{
		/// <summary>
		/// Keys of the extras dictionary. Each key is added at most once per event, because
		/// Dictionary.Add throws on a repeated key.
		/// </summary>
		private const string KEY_AD_MEDIATOR = "ad_mediator";
		private const string KEY_AD_FAILURE_REASON = "ad_failure_reason";
		private const string KEY_AD_NETWORK = "ad_network";
		private const string KEY_AD_TYPE = "ad_type";
		private const string KEY_FUNNEL_ID = "funnel_id";
		private const string KEY_AD_REWARD_ITEM = "ad_reward_item";
		private const string KEY_AD_REWARD_QUANTITY = "ad_reward_quantity";
	
		private const string KEY_AD_PLACEMENT = "ad_placement";
		
		public AdEventComposer ()
		{
		}
	
		/// <summary>
		/// Expects five fields in the order event, mediator, failure reason, network, ad type. For
		/// example, "AD_LOAD_FAILED,M,no_fill,none,INTERSTITIAL" sends "ad_load_failed" with
		/// mediator "m", failure reason "no_fill", no network, type "interstitial" and the
		/// interstitial request funnel id.
		/// </summary>
		public static void TrackAd(string msg)
		{
			if(!string.IsNullOrEmpty(msg)) {
				// RemoveEmptyEntries drops blank fields, so "A,,B" yields two entries and shifts
				// every later field one place left.
				string[] arr = msg.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
				// A message with any other field count is dropped silently, with no event sent.
				if(arr.Length == 5) {
					AdEvent _adEvent = ToAdEvent(arr[0]);
					
					string _mediator = arr[1].ToLowerInvariant();
					string _failure_reason = arr[2].ToLowerInvariant();
					string _network = arr[3].ToLowerInvariant();
					AdType _adType = ToAdType(arr[4]);
					
					// GetFunnelId runs before the extras are built. For a banner AD_REQUESTED it
					// mints the new id that this event and later banner events share.
					string _funnel_id = GetFunnelId(_adEvent, _adType);
					
					System.Collections.Generic.Dictionary<string, object> _extras = new System.Collections.Generic.Dictionary<string, object>();
					
					// If it's ad_displayed event, track placement
					if(_adEvent == AdEvent.AD_DISPLAYED){
						_extras.Add(KEY_AD_PLACEMENT, getPlacement(_adType));
					}
					
					// Embed data
					_extras.Add(KEY_AD_MEDIATOR, _mediator);
					
					// A literal "none" in any letter case means the field is absent, so its key is
					// left out.
					if(string.Compare(_failure_reason, "none", true) != 0) 
						_extras.Add(KEY_AD_FAILURE_REASON, _failure_reason);
						
					if(string.Compare(_network, "none", true) != 0) 
						_extras.Add(KEY_AD_NETWORK, _network);
						
					_extras.Add(KEY_AD_TYPE, _adType.ToString().ToLowerInvariant());
					
					// An unknown event or type gives a null funnel id, and then the key is
					// omitted.
					if(_funnel_id != null) 
						_extras.Add(KEY_FUNNEL_ID, _funnel_id);
					
					SendEvent(_adEvent, _extras);
				}
			}
		}
		
		
		/// <summary>
		/// Reward messages carry no failure reason, so the network sits at index 2 and the type at
		/// index 3. The item and quantity are always included.
		/// </summary>
		public static void TrackAdReward(string msg){
			if(!string.IsNullOrEmpty(msg)) {
				string[] arr = msg.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
				//AD_REWARDED,UPSIGHT,none,INTERSTITIAL,coin,100
				if(arr.Length == 6) {
					AdEvent _adEvent = ToAdEvent(arr[0]);
					
					string _mediator = arr[1].ToLowerInvariant();
					string _network = arr[2].ToLowerInvariant();
					AdType _adType = ToAdType(arr[3]);
					string _reward_item = arr[4].ToLowerInvariant();
					// A non-numeric or out-of-range quantity makes Convert.ToInt32 throw, and no
					// event is sent.
					int _reward_quantity = System.Convert.ToInt32(arr[5]);
					
					string _funnel_id = GetFunnelId(_adEvent, _adType);
					
					System.Collections.Generic.Dictionary<string, object> _extras = new System.Collections.Generic.Dictionary<string, object>();
					
					// Embed data
					_extras.Add(KEY_AD_MEDIATOR, _mediator);
					_extras.Add(KEY_AD_REWARD_ITEM, _reward_item);
					_extras.Add(KEY_AD_REWARD_QUANTITY, _reward_quantity);
						
					if(string.Compare(_network, "none", true) != 0) 
						_extras.Add(KEY_AD_NETWORK, _network);
						
					_extras.Add(KEY_AD_TYPE, _adType.ToString().ToLowerInvariant());
					
					if(_funnel_id != null) 
						_extras.Add(KEY_FUNNEL_ID, _funnel_id);
					
					SendEvent(_adEvent, _extras);
				}
			}
		}
		
		/// <summary>
		/// Unlike TrackAd, this always adds network, failure reason and placement, even when their
		/// values are "none". The funnel id is added even when null, since Dictionary allows null
		/// values.
		/// </summary>
		public static void FabricateFailureEvent(AdEvent adEvent, AdType adType, string failureReason)
		{
			System.Collections.Generic.Dictionary<string, object> _extras = new System.Collections.Generic.Dictionary<string, object>();
					
			// Embed data
			_extras.Add(KEY_AD_MEDIATOR, FabricateAdMediator(adType));
			
			_extras.Add(KEY_AD_NETWORK, FabricateAdNetwork(adType));
			
			_extras.Add(KEY_AD_FAILURE_REASON, failureReason);
				
			_extras.Add(KEY_AD_PLACEMENT, getPlacement(adType));
			
			_extras.Add(KEY_AD_TYPE, adType.ToString().ToLowerInvariant());
			
			_extras.Add(KEY_FUNNEL_ID, GetFunnelId(adEvent, adType));
			
			SendEvent(adEvent, _extras);
		}
		
		/// <summary>
		/// Default network per ad type. OFFERWALL gets a network here but falls to "none" in
		/// FabricateAdMediator.
		/// </summary>
		private static string FabricateAdNetwork(AdType adType)
		{
			switch(adType)
			{
			case AdType.BANNER:
				return AdNetwork.mopub.ToString();
			case AdType.INTERSTITIAL:
				return AdNetwork.mopub.ToString();
			case AdType.REWARDED:
				return AdNetwork.upsight.ToString();
			case AdType.OFFERWALL:
				return AdNetwork.tapjoy.ToString();
			default:
				return AdNetwork.none.ToString();
			}
		}
		
		private static string FabricateAdMediator(AdType adType)
		{
			switch(adType)
			{
			case AdType.BANNER:
				return AdMediator.mopub.ToString();
			case AdType.INTERSTITIAL:
				return AdMediator.mopub.ToString();
			case AdType.REWARDED:
				return AdMediator.upsight.ToString();
			default:
				return AdMediator.none.ToString();
			}
		}
		
		private static void SendEvent(AdEvent adEvent, System.Collections.Generic.Dictionary<string, object> extras)
		{
			// Report to CymetecPlatform
			Cymetec.CymetecPlatform.Instance.TrackCustomEvent(adEvent.ToString().ToLowerInvariant(), extras);
		}
		
		/// <summary>
		/// Uses only the Show placement names, falling back to "none" when one is unset or the type
		/// is NONE.
		/// </summary>
		private static string getPlacement(AdType adType)
		{
			if(adType == AdType.BANNER)
			{
				return PlacementNameManager.Instance.BannerShowPlacementName ?? PlacementNameManager.Instance.NonePlacementName;
			}
			else if(adType == AdType.INTERSTITIAL)
			{
				return PlacementNameManager.Instance.InterstitialShowPlacementName ?? PlacementNameManager.Instance.NonePlacementName;
			}
		    else if(adType == AdType.REWARDED)
		    {
				return PlacementNameManager.Instance.IncentivizedShowPlacementName ?? PlacementNameManager.Instance.NonePlacementName;
		    }
			else if(adType == AdType.OFFERWALL)
			{
				return PlacementNameManager.Instance.OfferwallShowPlacementName ?? PlacementNameManager.Instance.NonePlacementName;
			}
			return PlacementNameManager.Instance.NonePlacementName;
		}
		
		/// <summary>
		/// Load-phase events read the Request id for their ad type, and show-phase events read the
		/// Show id. Any other event or type falls through to null.
		/// </summary>
		private static string GetFunnelId(AdEvent adEvent, AdType adType)
		{
			switch(adEvent)
			{
			case AdEvent.AD_REQUESTED:
			case AdEvent.AD_ATTEMPTED:
			case AdEvent.AD_LOADED:
			case AdEvent.AD_LOAD_FAILED:
			case AdEvent.AD_DISPLAY_FAILED:
				if(adType == AdType.BANNER) {
					if(adEvent == AdEvent.AD_REQUESTED) {
						// Only banner ids are minted here. Copying the new id into
						// ShowBannerFunnelId links the later display, click and dismiss events to
						// this request.
						FunnelIdManager.Instance.RequestBannerFunnelId = System.Guid.NewGuid().ToString();
						FunnelIdManager.Instance.ShowBannerFunnelId = FunnelIdManager.Instance.RequestBannerFunnelId;
					}
					return FunnelIdManager.Instance.RequestBannerFunnelId;
				}
				else if(adType == AdType.INTERSTITIAL) {
					return FunnelIdManager.Instance.RequestInterstitialFunnelId;
				}
				else if(adType == AdType.REWARDED) {
					return FunnelIdManager.Instance.RequestRewardedFunnelId;
				}
				else if(adType == AdType.OFFERWALL) {
					return FunnelIdManager.Instance.RequestOfferwallFunnelId;
				}
				break;
			case AdEvent.AD_DISPLAYED:
			case AdEvent.AD_CLICKED:
			case AdEvent.AD_DISMISSED:
			case AdEvent.AD_REWARDED:
				if(adType == AdType.BANNER) {
					return FunnelIdManager.Instance.ShowBannerFunnelId;
				}
				else if(adType == AdType.INTERSTITIAL) {
					return FunnelIdManager.Instance.ShowInterstitialFunnelId;
				}
				else if(adType == AdType.REWARDED) {
					return FunnelIdManager.Instance.ShowRewardedFunnelId;
				}
				else if(adType == AdType.OFFERWALL) {
					return FunnelIdManager.Instance.ShowOfferwallFunnelId;
				}
				break;
			}
			return null;
		}
		
		/// <summary>
		/// Matching is exact and case-sensitive. The incoming AD_LOAD_REQUESTED and
		/// AD_LOAD_SUCCEEDED are renamed to AD_REQUESTED and AD_LOADED, and any unmatched token
		/// gives NONE.
		/// </summary>
		private static AdEvent ToAdEvent(string val)
		{
			AdEvent adEvent = AdEvent.NONE;
			if(val == "AD_LOAD_REQUESTED") {
				adEvent = AdEvent.AD_REQUESTED;
			}
			else if(val == "AD_LOAD_SUCCEEDED") {
				adEvent = AdEvent.AD_LOADED;
			}
			else if(val == "AD_LOAD_FAILED") {
				adEvent = AdEvent.AD_LOAD_FAILED;
			}
			else if(val == "AD_ATTEMPTED") {
				adEvent = AdEvent.AD_ATTEMPTED;
			}
			else if(val == "AD_DISPLAY_FAILED") {
				adEvent = AdEvent.AD_DISPLAY_FAILED;
			}
			else if(val == "AD_DISPLAYED") {
				adEvent = AdEvent.AD_DISPLAYED;
			}
			else if(val == "AD_CLICKED") {
				adEvent = AdEvent.AD_CLICKED;
			}
			else if(val == "AD_DISMISSED") {
				adEvent = AdEvent.AD_DISMISSED;
			}
			else if(val == "AD_REWARDED") {
				adEvent = AdEvent.AD_REWARDED;
			}
			
			return adEvent;
		}
		
		/// <summary>
		/// Exact, case-sensitive match; anything else, including lowercase "banner", gives NONE.
		/// </summary>
		private static AdType ToAdType(string val)
		{
			AdType adType = AdType.NONE;
			if(val == "BANNER") {
				adType = AdType.BANNER;
			}
			else if(val == "INTERSTITIAL") {
				adType = AdType.INTERSTITIAL;
			}
			else if(val == "REWARDED") {
				adType = AdType.REWARDED;
			}
			else if(val == "OFFERWALL") {
				adType = AdType.OFFERWALL;
			}
			
			return adType;
		}
	}
	
	/// <summary>
	/// Holds a request id and a show id for each ad type. Both are null until assigned.
	/// </summary>
	public class FunnelIdManager
	{
		private static FunnelIdManager _instance = null;
		
		private FunnelIdManager()
		{
		}
		
		public string RequestBannerFunnelId {get; set;}
		public string ShowBannerFunnelId {get; set;}
		
		public string RequestInterstitialFunnelId {get; set;}
		public string ShowInterstitialFunnelId {get; set;}
		
		public string RequestRewardedFunnelId {get; set;}
		public string ShowRewardedFunnelId {get; set;}
		
		public string RequestOfferwallFunnelId {get; set;}
		public string ShowOfferwallFunnelId {get; set;}
		
		/// <summary>
		/// Lazily creates the single instance on first access and returns that same object
		/// afterwards.
		/// </summary>
		public static FunnelIdManager Instance
		{
		    get
		    {
		        if (_instance == null)
		        {
		            _instance = new FunnelIdManager();
		            return _instance;
		        }
		        return _instance;
		    }
		}
	}
	
	/// <summary>
	/// Holds request and show placement names for each ad type, plus the constant "none" used as
	/// the fallback.
	/// </summary>
	public class PlacementNameManager
	{
		private const string NONE_PLACEMENT_NAME = "none";
		
		private static PlacementNameManager _instance = null;

		private PlacementNameManager()
		{
		}
		
		public string BannerRequestPlacementName {get; set;}
		public string InterstitialRequestPlacementName {get; set;}
		public string IncentivizedRequestPlacementName {get; set;}
		public string OfferwallRequestPlacementName {get; set;}
		
		public string BannerShowPlacementName {get; set;}
		public string InterstitialShowPlacementName {get; set;}
		public string OfferwallShowPlacementName {get; set;}
		public string IncentivizedShowPlacementName {get; set;}

		public static PlacementNameManager Instance
		{
		    get
		    {
		        if (_instance == null)
		        {
		            _instance = new PlacementNameManager();
		            return _instance;
		        }
		        return _instance;
		    }
		}
			
		public string NonePlacementName {
			get {
				return NONE_PLACEMENT_NAME;
			}
		}
	}
}
