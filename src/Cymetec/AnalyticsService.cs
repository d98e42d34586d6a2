/*
 * Collects analytics events from game code, groups them into batches, stores each batch through a
 * repository and posts it as MessagePack over HTTPS. Startup runs as the Init coroutine. It
 * registers the device to get a device token, records device properties, starts connectivity and
 * frame-rate monitoring, resends stored batches and then flushes every flushPeriodSeconds.
 * Tracking calls check key/value parameters in Development builds, build Event objects and append
 * them to pendingBatch under flushLock. Flush hands a copy to background work to persist, then
 * posts it from a main-thread coroutine, which deletes the stored copy on success or on a final
 * failure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Cymetec.Platform.MessagePack;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Profiling;

namespace Cymetec
{
/// <summary>
/// The single live instance is reached through Instance. Subclasses can change platform behaviour
/// by overriding CreateBatchRepository, TrackStandardProperties, PopulateRegistrationProperties and
/// GetUsedBytes.
/// </summary>
public class AnalyticsService : MonoBehaviour
{
	// publicly instantiate me, I'm a multi platform service
	public static void Instantiate(GameObject host) {
		// instantiate the android service by default
		Type type = typeof(AnalyticsServiceAndroid);

		// On an active object, AddComponent runs Awake at once. ApiKey and IsStrictMode must
		// therefore be set before this call, because Awake copies them into the request headers
		// only at that moment.
		host.AddComponent(type);
		// Instance is set from the host's AnalyticsService component, and Init then runs on that
		// component.
		instance = host.GetComponent<AnalyticsService>();
		// Init runs as a coroutine on this component, so it stops if the host object is destroyed
		// or deactivated.
		instance.StartCoroutine(instance.Init()); 
	}
		
	// require an api key
	public static string ApiKey { get; set; }
	// require build type
	public static AnalyticsBuildType BuildType { get; set; }
	// set this if you don't want events to block on starting the game in case of network failures
	public static bool IsStrictMode { get; set; }
    /// <summary>
    /// Supplies the client-metrics switch and the device and event sampling percentages that
    /// ShouldReportClientMetrics and ShouldTrackEvent read.
    /// </summary>
    private SPRemoteConfig remoteConfig;
    // Notifies hosts when we've received a device token, which we need before sending events
    public static Action<string> OnDeviceTokenReceived;

	protected virtual void Awake()
	{
		// Without an API key, no auth header is added and the pending event list is not created
		// here.
		if(!String.IsNullOrEmpty(ApiKey)) {
			titanHeaders[titanAuthHeaderKey] = ApiKey;
			if(IsStrictMode) { titanHeaders[titanStrictModeKey] = "true"; }

			// The list is shared with Flush, which copies and clears it under the same lock.
			lock(flushLock){
				pendingBatch.Events = new List<Event>();
			}
		}
        // Reuses a config component already on this object, otherwise adds one.
        remoteConfig = GetComponent<SPRemoteConfig>() ?? gameObject.AddComponent<SPRemoteConfig>();
    }
	
	public bool IsFlushing { get { return isFlushing; } }
	public bool IsPosting { get { return isPosting; } }

	/// <summary>
	/// Null until PlayerPrefs or registration supplies it. While it is null, Flush, pause handling
	/// and connectivity flushes do nothing, so events just pile up in pendingBatch.
	/// </summary>
	private string deviceToken = null;
	// in seconds, used in the coroutine
	public int flushPeriodSeconds = 120;
  private int numBatchesPosted = 0;
  /// <summary>
  /// Increased from the background work scheduled by Flush; NumEventsFlushed exposes it.
  /// </summary>
  private int numEventsFlushed = 0;
	private const float throttlePeriod = 90f; // after failing, we wont send more events for the rest of this time
	/// <summary>
	/// Pause before each retry in PostEventBuffer, from the second attempt on.
	/// </summary>
	private const float postErrorWaitPeriod = .25f; // wait at least this long between tries
	/// <summary>
	/// Guards pendingBatch.Events, which tracking calls append to and Flush copies and clears.
	/// </summary>
	readonly object flushLock = new object();
	/// <summary>
	/// Set at the start of PostEventBuffer and cleared on each of its exits.
	/// </summary>
	private bool isPosting = false;
	/// <summary>
	/// Set by FlushPersistedBatches and cleared by its background completion callback.
	/// </summary>
	private bool isFlushing = false;
	/// <summary>
	/// False until the first TrackAppOpen of this run, so only that first app_open event sends
	/// is_warm_start as false.
	/// </summary>
	private bool isWarmStart = false;
	/// <summary>
	/// Ids of stored batches that a PostEventBuffer coroutine currently owns. FlushPersistedBatches
	/// skips these so one batch is not posted twice at once. Callers lock on the set itself because
	/// background work and the main thread both use it.
	/// </summary>
	private readonly HashSet<string> postingBatchIds = new HashSet<string>();
	
	/// <summary>
	/// Once this many events are pending, TrackEvent calls Flush at once instead of waiting for the
	/// timer.
	/// </summary>
	internal const int MaxEventsInBatch = 30;
	
	/// <summary>
	/// Prefix for the PlayerPrefs keys this class stores; derived classes can build their own keys
	/// from it.
	/// </summary>
	protected const string prefKeyPrefix = "Cymetec.Analytics.";
  private const string deviceTokenPrefKey = prefKeyPrefix + "DeviceToken";
	private const string clientGeneratedIdPrefKey = prefKeyPrefix + "ClientGeneratedId";
  private const string installTrackedPrefKey = prefKeyPrefix + "InstallTracked";

    /// <summary>
    /// The API key is placed in front of these host suffixes to form the request URL; see Register
    /// and PostEventBuffer.
    /// </summary>
    private const string baseEventsUri = ".event.collector.example/event";
	private const string baseRegistrarUri = ".register.collector.example/register";
	private const string titanAuthHeaderKey = "x-cymetec-titan-auth";
	private const string titanStrictModeKey = "X-Titan-Strict-Mode";
	private static AnalyticsService instance;
	/// <summary>
	/// Assigned in Init by CreateBatchRepository, so it is null before Init runs. It holds each
	/// batch from Flush until the post succeeds or fails for good.
	/// </summary>
	protected IEventBatchRepository batchRepository;
	
	private string clientGeneratedId = null;
	
	/// <summary>
	/// Sent with both registration and event requests. Awake adds the auth key and, in strict mode,
	/// the strict-mode flag.
	/// </summary>
	Dictionary<string,string> titanHeaders = new Dictionary<string,string>() {
		{"Accept", "application/x-msgpack"},
		{"Content-Type", "application/x-msgpack"}
	};
	
	/// <summary>
	/// Receives every tracked event until Flush copies and empties it. Its token, sequence and
	/// session fields are refreshed on each flush.
	/// </summary>
	EventBatch pendingBatch = new EventBatch();
	/// <summary>
	/// One random id per instance, stamped on every batch as the session.
	/// </summary>
	String analyticsSession = Guid.NewGuid().ToString("N");
  /// <summary>
  /// Rises by one per flushed batch, starting at 1, so batches within one session can be ordered.
  /// </summary>
  int batchSequence = 1;
	
	/// <summary>
	/// Virtual so a subclass can pick another repository. Init calls it before a device token
	/// exists, so it runs before any flush can persist a batch.
	/// </summary>
	protected virtual void CreateBatchRepository() {
		batchRepository = new DesktopEventBatchRepository();
	}
	
	public IEventBatchRepository BatchRepository {
		get { return batchRepository; }
	}
	
	public bool IsVerbose { get; set; }

	/// <summary>
	/// Used for automated online testing. Forces the event service to send events, but 
	/// in an offline state.
	/// </summary>
	public bool ForceOffline { get; set; }

	#region Public Accessors
	
	public static AnalyticsService Instance {
		get { return instance; }
	}

    /// <summary>
    /// Removes stored identifiers, cached property values and the install flag from PlayerPrefs.
    /// The next start then registers as a new device and resends the os, app, sdk and locale
    /// properties. The running instance keeps its in-memory token and client id.
    /// </summary>
    public void Uninstall()
    {
        PlayerPrefs.DeleteKey(deviceTokenPrefKey);
        PlayerPrefs.DeleteKey(clientGeneratedIdPrefKey);
        PlayerPrefs.DeleteKey(installTrackedPrefKey);

        PlayerPrefs.DeleteKey(prefKeyPrefix + "sys.os_version");
        PlayerPrefs.DeleteKey(prefKeyPrefix + "sys.app_version");
        PlayerPrefs.DeleteKey(prefKeyPrefix + "sys.sdk_version");
        PlayerPrefs.DeleteKey(prefKeyPrefix + "sys.locale");

        // Also clears a group of editor identifier keys that sit outside this class's prefix.
        PlayerPrefs.DeleteKey("Cymetec.Editor.AdId");
        PlayerPrefs.DeleteKey("Cymetec.Editor.DeviceId");
        PlayerPrefs.DeleteKey("Cymetec.Editor.VendorId");
        PlayerPrefs.DeleteKey("Cymetec.Editor.DeviceId");
        PlayerPrefs.DeleteKey("Cymetec.Editor.AndroidId");
    }

    public string DeviceToken
    {
        get { return deviceToken; }
    }

	/// <summary>
	/// -1 marks the bucket as not yet computed; computed values fall between 0 and 100.
	/// </summary>
	private float _deviceSamplingBucket = -1;

	private bool ShouldReportClientMetrics() 
	{
		// When the remote switch is off, the bucket is never computed.
		if ( !remoteConfig.reportClientMetricsEnabled )
		{
			return false;
		}

		// Needs deviceToken to be set and to start with two hex digits; the bucket then stays
		// fixed for this instance. Example: a token starting "40" gives 64 / 255 * 100 ≈ 25.1, so
		// the device reports at a configured percentage of 26 but not at 25.
		if ( _deviceSamplingBucket < 0 )
		{
			// only set this once. don't change it every frame.  
			// turn it into 2 digits, convert it to decimal, and then convert it to a 0-100 value 
			_deviceSamplingBucket = (( int.Parse(deviceToken.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / ( (float)byte.MaxValue ) * 100 ));
		}

		return ( _deviceSamplingBucket <=  remoteConfig.clientMetricsSamplingDevicePercentage );
	}


	/// <summary>
	/// Order matters here. The repository must exist before the token wait, because Register calls
	/// Flush once a token arrives, and ShouldReportClientMetrics reads the token.
	/// </summary>
	IEnumerator Init()
	{
		pendingBatch.BuildType = (int)BuildType;
		pendingBatch.Session = analyticsSession;

		CreateBatchRepository();
		
		// Waits until registration ends; while the device stays offline, this keeps waiting.
		yield return StartCoroutine(GetDeviceToken());

		
		if(IsVerbose) {
		}
		

		// These property events wait in pendingBatch and go out with the next flush.
		TrackStandardProperties();

		StartCoroutine(HandleConnectivityChanges());

		// Resends batches left over from earlier failed or interrupted posts.
		FlushPersistedBatches();

		if ( ShouldReportClientMetrics() )
		{
			StartCoroutine(ReportClientMetrics());
		}
		
		// Runs for the component's lifetime; Flush returns early when nothing is pending.
		while (true) {
			yield return new WaitForSeconds(flushPeriodSeconds);
			Flush();
		}
	}

	/// <summary>
	/// Per-event sampling. Random.Range with int arguments never returns its maximum, so the draw
	/// is 1 to 99. A percentage of 25 lets 25 of those 99 values through, and 99 or more always
	/// passes. Any other event name returns false.
	/// </summary>
	protected bool ShouldTrackEvent(string eventName )
	{
		switch ( eventName )
		{
			case "sys.client_metrics":
				return UnityEngine.Random.Range(1,100) <= remoteConfig.clientMetricsSamplingEventPercentage;
		 }
		return false;

	}
	/// <summary>
	/// A capacity of 2400 covers a 20-second window at up to 120 frames per second without the list
	/// growing.
	/// </summary>
	private readonly List<float> _fpsSamples = new List<float>(20 * 60 * 2); // try to be more memory efficient: presize to largest .

	/// <summary>
	/// Loops forever in 20-second windows. Each window either idles or samples every frame, so the
	/// sampling decision is drawn again for each window.
	/// </summary>
	IEnumerator ReportClientMetrics()
	{
		while (true) {
			float elapsed = 0f;

			if (!ShouldTrackEvent("sys.client_metrics"))
			{
				// Idle window: keeps the 20-second rhythm without recording anything.
				while ( elapsed < 20f )
				{
					elapsed += Time.deltaTime;
					yield return null;
				}
			}
			else
			{
				float minFps = float.MaxValue;
				float maxFps = 0f;
				float avgFps = 0f;
				_fpsSamples.Clear();

			while (elapsed < 20f) {
				elapsed += Time.deltaTime;
				// Frame rate from the last frame's duration; for example, a 0.02 s frame counts as
				// 50 fps.
				var fps = 1.0f / Time.deltaTime;
				_fpsSamples.Add(fps);
				if (fps < minFps) {
					minFps = fps;
				}
				if (fps > maxFps) {
					maxFps = fps;
				}
				avgFps += fps;
				yield return null;
			}

			// The window loop always runs at least once, so the count is never zero here; avgFps
			// held the sum until this line.
			avgFps /= _fpsSamples.Count;

			// Population standard deviation. For samples 60 and 30, the mean is 45, each squared
			// difference is 225, and sqrt(450 / 2) = 15.
			float sqrDiffSum = 0f;
			for(int i = 0; i < _fpsSamples.Count; ++i)
			{
			    var sqrDiff = _fpsSamples[i] - avgFps;
			    sqrDiff *= sqrDiff;
			    sqrDiffSum += sqrDiff;
			}
			float standardDeviation = Mathf.Sqrt(sqrDiffSum / _fpsSamples.Count);

			var sceneName = SceneManager.GetActiveScene().name;

			// Sent at Low priority; time_in_scene is the number of seconds since the current level
			// loaded.
			TrackEvent(AnalyticsEventType.Game, "sys.client_metrics", AnalyticsEventPriority.Low,
				"min_fps", minFps,
				"max_fps", maxFps,
				"avg_fps", avgFps,
				"standard_deviation", standardDeviation,
				"scene", sceneName,
				"time_in_scene", Time.timeSinceLevelLoad);
			}
		}
	}

	
	/// <summary>
	/// The base version always throws, so it only works where a subclass overrides it.
	/// </summary>
	virtual protected UInt64 GetUsedBytes() {
		throw new NotImplementedException("GetUsedBytes not implemented for this platform");
	}
	
	/// <summary>
	/// Cached string properties are sent only when they differ from the value under the same
	/// PlayerPrefs key. A missing key reads as "", so the first run sends every non-empty value.
	/// The numeric hardware values and the push state are sent on every call.
	/// </summary>
	virtual protected void TrackStandardProperties() {
		var osVersion = NativeInfo.GetOSVersion();
		if(osVersion != PlayerPrefs.GetString(prefKeyPrefix + "sys.os_version")) {
			SetDeviceProperty("sys.os_version", osVersion);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.os_version", osVersion);
		}
		

		
		var appVersion = NativeInfo.GetAppVersion();
		if(appVersion != PlayerPrefs.GetString(prefKeyPrefix + "sys.app_version")) {
			SetDeviceProperty("sys.app_version", appVersion);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.app_version", appVersion);
		}
		
		// The registration properties send the same literal.
		var sdkVersion = "2.11.1";
		if (sdkVersion != PlayerPrefs.GetString(prefKeyPrefix + "sys.sdk_version"))
		{
			SetDeviceProperty("sys.sdk_version", sdkVersion);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.sdk_version", sdkVersion);
		}
		
		var locale = NativeInfo.GetLocale();
		if(locale != PlayerPrefs.GetString(prefKeyPrefix + "sys.locale")) {
			SetDeviceProperty("sys.locale", locale);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.locale", locale);
		}
		
		var gpuName = SystemInfo.graphicsDeviceVendor + " " + SystemInfo.graphicsDeviceName;
		if(gpuName != PlayerPrefs.GetString(prefKeyPrefix + "sys.gpu_name")) {
			SetDeviceProperty("sys.gpu_name", gpuName);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.gpu_name", gpuName);
		}
		
		SetDeviceProperty("sys.processor_count", SystemInfo.processorCount);
		SetDeviceProperty("sys.processor_frequency_mhz", SystemInfo.processorFrequency);
		SetDeviceProperty("sys.system_memory", SystemInfo.systemMemorySize);
		SetDeviceProperty("sys.graphics_memory", SystemInfo.graphicsMemorySize);
		SetDeviceProperty("sys.push_enabled", NativeInfo.GetPushNotificationsEnabled());
		
		// A null ads version skips the property and leaves its cached value as it was.
		var adsSdkVersion = CymetecPlatform.Instance.AdsManager.GetAdsSDKVersion();
		if(adsSdkVersion != null && adsSdkVersion != PlayerPrefs.GetString(prefKeyPrefix + "sys.ads_sdk_version")) {
			SetDeviceProperty("sys.ads_sdk_version", adsSdkVersion);
			PlayerPrefs.SetString(prefKeyPrefix + "sys.ads_sdk_version", adsSdkVersion);
		}
	}
	
	/// <summary>
	/// Loaded from PlayerPrefs, or created once and stored there, so the id stays the same across
	/// runs until Uninstall deletes it.
	/// </summary>
	string ClientGeneratedId {
		get {
			if(clientGeneratedId == null) {
				// Check if exists
				if(PlayerPrefs.HasKey(clientGeneratedIdPrefKey)) {
					// Get from pref
					clientGeneratedId = PlayerPrefs.GetString(clientGeneratedIdPrefKey);
				} else {
					// Otherwise generate and store
					clientGeneratedId = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(clientGeneratedIdPrefKey, clientGeneratedId);
				}
			}
			
			return clientGeneratedId;
		}
	}

		/// <summary>
		/// Allows derived classes to set default registration properties when registering. This is used to give device
		/// token recipients some initial context about the device the token is associated with.
		/// </summary>
		protected virtual IEnumerator PopulateRegistrationProperties(Dictionary<string, object> registrationProperties)
		{
			yield break;
		}

		/// <summary>
		/// Default properties for each registration; sys.build carries the BuildType enum value
		/// itself.
		/// </summary>
		Dictionary<string, object> BuildDefaultRegistrationProperties() {
			var registrationProperties = new Dictionary<string, object>();
			registrationProperties["sys.platform"] = "other";
			registrationProperties["sys.store"] = "other";
			registrationProperties["sys.client_generated_id"] = ClientGeneratedId;
			registrationProperties["sys.sdk_version"] = "2.11.1";
			registrationProperties["sys.bundle"] = NativeInfo.GetPackageName();
			registrationProperties["sys.app_version"] = NativeInfo.GetAppVersion();
			registrationProperties["sys.os_version"] = NativeInfo.GetOSVersion();
			registrationProperties["sys.model"] = SystemInfo.deviceModel;
			registrationProperties["sys.locale"] = NativeInfo.GetLocale();
			registrationProperties["sys.build"] = BuildType;
			return registrationProperties;
		}

		/// <summary>
		/// A stored token is announced to OnDeviceTokenReceived at once, then refreshed by
		/// Register(false), which saves any new token without a second callback. Without a stored
		/// token, Register(true) announces the token once the server returns one.
		/// </summary>
		IEnumerator GetDeviceToken() {
		if (PlayerPrefs.HasKey(deviceTokenPrefKey)) {
			deviceToken = PlayerPrefs.GetString(deviceTokenPrefKey);
			if(OnDeviceTokenReceived != null) {
				OnDeviceTokenReceived(deviceToken);
			}
			yield return StartCoroutine(Register(false));
		} else {
			yield return StartCoroutine(Register(true));
		}
	}

    /// <summary>
    /// Retries until a token is held or the server answers 401 or 400. The properties are
    /// serialized once, and the same bytes are reused for every attempt.
    /// </summary>
    IEnumerator Register(bool withDeviceTokenCallback) {

		var registrationProperties = BuildDefaultRegistrationProperties();
		yield return StartCoroutine(PopulateRegistrationProperties(registrationProperties));
		

		
		if(IsVerbose) {
			var registerStr = "Registering with:\n";
			foreach(var kvp in registrationProperties) {
				registerStr += kvp.Key + "=" + kvp.Value + "\n";
			}
		}
		
		var serializedRegistrationProps = MsgPackSerializer.SerializeObject(registrationProperties);
		
		bool shouldContinue = true;
		while(shouldContinue) {
			
			// If offline, no point in attempting registration until we're online again
			if(Application.internetReachability == NetworkReachability.NotReachable) {
				// Offline: reachability is checked again after this 5-second wait plus the
				// 1-second wait at the end of the loop.
				yield return new WaitForSeconds(5f);
			} else {
			
			// URI must be formed this way to let system pick the right TLD
            using (UnityWebRequest registerWWWRequest = UnityWebRequest.Post("https://" + ApiKey + baseRegistrarUri, new WWWForm()))
            {
                // A Post with an empty form followed by this raw upload handler sends the
                // MessagePack bytes as the request body.
                UploadHandlerRaw handler = new UploadHandlerRaw(serializedRegistrationProps);
                registerWWWRequest.uploadHandler = handler;

                foreach (var header in titanHeaders)
                {
                    registerWWWRequest.SetRequestHeader(header.Key, header.Value);
                }

                yield return registerWWWRequest.Send();

                // 400 and 401 end the loop; any other error lets it try again.
                if (registerWWWRequest.isError)
                {
                    if (registerWWWRequest.responseCode == 401)
                    {
                        shouldContinue = false;
                    }

                    else if (registerWWWRequest.responseCode == 400)
                    {
                        shouldContinue = false;
                    }
                    else
                    {
                        try
                        {
                            // Decoding of the error body is attempted, but the result and any
                            // exception are discarded.
                            var decodedResponse = MsgPackSerializer.Deserialize<Response>(registerWWWRequest.downloadHandler.data);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    // Success: the token is kept in memory and in PlayerPrefs, then Flush sends
                    // the events queued while there was no token.
                    var decodedResponse = MsgPackSerializer.Deserialize<RegisterResponse>(registerWWWRequest.downloadHandler.data);
                    deviceToken = decodedResponse.DeviceToken;
                    PlayerPrefs.SetString(deviceTokenPrefKey, deviceToken);
                    if (OnDeviceTokenReceived != null && withDeviceTokenCallback)
                    {
                        OnDeviceTokenReceived(deviceToken);
                    }

                    Flush();
                }
            }
			}
            // After a final 400 or 401, this 1-second wait still runs once, and the loop then
            // exits with deviceToken still null.
            if (deviceToken == null) {
				yield return new WaitForSeconds(1f);

			} else {
				shouldContinue = false;
			}
		}
	}
	#endregion
	
    /// <summary>
    /// Unity calls this with true on pause and false on resume.
    /// </summary>
    void OnApplicationPause(bool isPaused) {
        /*
            * This method doesn't have proper granularity, and will not be called when the accompanying
            * {@link Activity} (Java/Android concept) is stopped or started.
            */

        // ignore pause events until we've successfully initiated
        HandleApplicationPaused(isPaused);
	}

	public void HandleApplicationPaused(bool isPaused)
	{
		// Ignored until a device token exists. A pause flushes pending events so they are stored
		// and posted; a resume resends stored batches.
		if (deviceToken != null)
		{
			if (isPaused)
			{
				Flush();
			}
			else
			{
				FlushPersistedBatches();	
			}
		}
	}
	
	#region Device Tracking methods
	
	/// <summary>
	/// Each Track/Remove pair below sets or unregisters one sys.* device property through
	/// SetDeviceProperty or ClearDeviceProperty.
	/// </summary>
	public void TrackLat(string lat) {
		SetDeviceProperty("sys.lat", lat);
	}
	
	public void RemoveLat() {
		ClearDeviceProperty("sys.lat");
	}
	
	public void TrackLng(string lng) {
		SetDeviceProperty("sys.lng", lng);
	}
	
	public void RemoveLng() {
		ClearDeviceProperty("sys.lng");
	}
	
	public void TrackAge(int age) {
		// The age is sent as a string, not a number.
		SetDeviceProperty("sys.age", age.ToString());
	}
	
	public void RemoveAge() {
		ClearDeviceProperty("sys.age");
	}
	
	public void TrackGender(string gender) {
		SetDeviceProperty("sys.gender", gender);
	}

	public void RemoveGender() {
		ClearDeviceProperty("sys.gender");
	}
	
	public void TrackUserID(string userId) {
		SetDeviceProperty("sys.user_id", userId);
	}
	
	public void RemoveUserID() {
		ClearDeviceProperty("sys.user_id");
	}
	
	public void TrackFacebookID(string facebookId) {
		SetDeviceProperty("sys.facebook_id", facebookId);
	}
	
	public void RemoveFacebookID() {
		ClearDeviceProperty("sys.facebook_id");
	}
	
	
	public void TrackStore(string store) {
		SetDeviceProperty("sys.store", store);
	}
	
	public void RemoveStore() {
		ClearDeviceProperty("sys.store");
	}
	
	public void TrackPushToken(string token) {
		SetDeviceProperty("sys.push_token", token);
	}
	
	public void RemovePushToken() {
		ClearDeviceProperty("sys.push_token");
	}
	
	
	#endregion
	
	
	#region Event tracking methods
	public void SetDeviceProperty(string propName, object propValue) {
 		// The property name serves as both the event name and the only parameter key.
 		TrackEvent(AnalyticsEventType.DeviceProperty, propName, AnalyticsEventPriority.High, propName, propValue);
	}

    // name of ab_test should be the attribute name (ie new_game)
    public void AssignABTest(String test, String variant)
    {
        // Both names travel as parameters of a single sys.ab_test event.
        TrackEvent(AnalyticsEventType.ABTest, "sys.ab_test", AnalyticsEventPriority.High, "test_name", test, "variant", variant);
    }
	
	public void ClearDeviceProperty(string propName) {
		// Sent without parameters; the event type alone asks to unregister the property.
		TrackEvent(AnalyticsEventType.UnregisterDeviceProperty, propName, AnalyticsEventPriority.High);
	}
	
	public void ClearDeviceProperties() {
		// Uses an empty name, which TrackEvent keeps as it is.
		TrackEvent(AnalyticsEventType.ClearDeviceProperties, String.Empty, AnalyticsEventPriority.High);
	}
	
	public void TrackInstall(params object[] parameters) {
		// Runs at most once per install. The flag is set even when install tracking is disabled,
		// so a skipped install event is never sent later; Uninstall clears the flag.
		int installTracked = PlayerPrefs.GetInt(installTrackedPrefKey, 0);
		if(installTracked == 0) {
			if (CymetecPlatform.ShouldTrackInstall) {
				SPLogger.Log("CymetecPlatform - Tracked install");
				TrackSystemEvent("sys.install", parameters);
			}
			else
			{
				SPLogger.LogWarning("CymetecPlatform - Did not track install");
			}
			PlayerPrefs.SetInt(installTrackedPrefKey, 1);
		}
	}

	/// <summary>
	/// ValidateEventParameter matches these by exact runtime type, so values such as byte, char or
	/// decimal fail, while any enum passes.
	/// </summary>
	static List<Type> supportedEventParamTypes = new List<Type>() { 
        typeof(bool), 
        typeof(int), typeof(uint), typeof(short), typeof(ushort), typeof(long), typeof(ulong),
        typeof(string), 
        typeof(Single), typeof(Double)};

    bool ValidateEventParameter( object p )
    {
        bool isValid = true;
        // A null value counts as valid.
        if( p != null )
        {
            Type t = p.GetType();
            if( supportedEventParamTypes.IndexOf( t ) < 0 && !p.GetType().IsEnum )
            {
                isValid = false;
            }
        }
        return isValid;
    }

    /// <summary>
    /// Only checks Development builds and throws ArgumentException on the first problem. Keys at
    /// even indexes must be non-null strings, and values at odd indexes must pass
    /// ValidateEventParameter. The index in the message is the key's position, so a bad second pair
    /// reports index 2.
    /// </summary>
    void ValidateTrackingParameters( object[] parameters )
    {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            string errorMessage = null;
            if ( parameters == null )
            {
                errorMessage = "Parameters argument to tracking methods cannot be null - simply omit it if you have no parameters, but don't use null";
            }
            else if ( parameters.Length % 2 != 0 )	
            {
                errorMessage = "Parameters argument to tracking methods must specify pairs of values, where the first member of each pair is a string key for a property name and the second member of each pair is a primitive.";
            }
            else if( BuildType == AnalyticsBuildType.Development )
            {
                for( int i = 0; i < parameters.Length; i+=2 )
                {
                    if( parameters[i] == null )
                    {
                        errorMessage = "The " + i + "th parameter in this analytics tracking call is null. " + 
                            "Parameters argument to tracking methods must specify pairs of values, " + 
                            "where the first member of each pair is a string key for a property name and " + 
                            "the second member of each pair is a primitive. The string key cannot be null.";
                        break;
                    }
                    if( ( parameters[i] is string ) == false )
                    {
                        errorMessage = "The " + i + "th parameter with key: " + parameters[i].ToString() + " in this analytics tracking call is not a string. " + 
                            "Parameters argument to tracking methods must specify pairs of values, " + 
                            "where the first member of each pair is a string key for a property name and " + 
                            "the second member of each pair is a primitive.";
                        break;
                    }
                    if( ValidateEventParameter( parameters[i+1] ) == false )
                    {
                        errorMessage = "The " + i + "th parameter with key: " + parameters[i] + " and value: " + parameters[i+1].ToString() + " in this analytics tracking call is not of a supported Type. " + 
                            "Parameters argument to tracking methods must specify pairs of values, " + 
                            "where the first member of each pair is a string key for a property name and " + 
                            "the second member of each pair is a primitive.";
                        break;
                    }
                }
            }
            if( errorMessage != null )
            {
                throw new System.ArgumentException(errorMessage,"parameters");
            }
        }
    }

	public void TrackAppOpen(string level, params object[] parameters) {
		
		SPBenchmarker.Instance.MarkMilestone("AnalyticsService.TrackAppOpen [1]");
		if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		// The level and warm-start pairs come after the caller's parameters; both overloads share
		// isWarmStart.
		TrackSystemEvent("sys.app_open", AnalyticsService.ConcatParameters(parameters, "level",  level, "is_warm_start", isWarmStart));
		isWarmStart = true;
	}
	
	public void TrackAppOpen(int level, params object[] parameters) {
	
		SPBenchmarker.Instance.MarkMilestone("AnalyticsService.TrackAppOpen [2]");
		if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		TrackSystemEvent("sys.app_open", AnalyticsService.ConcatParameters(parameters, "level", level, "is_warm_start",isWarmStart));
		isWarmStart = true;
	}
	
	public void TrackFirstTimeExperienceFlow(int step, bool complete, bool skipped, int duration, params object[] parameters) {
		if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		// The extras are checked here, and TrackSystemEvent and TrackEvent check the merged array
		// again.
		TrackSystemEvent("sys.fte_flow", AnalyticsService.ConcatParameters(parameters,"step", step, "fte_complete", complete, "skip",skipped,"duration",duration));
	}
	
	public void TrackPayment(bool success, string error, int amountLocal, int amountUs, string localCurrencyName, string special, String specialId, string storeSku, string gameSku, string paymentId, string context, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		TrackSystemEvent("sys.payment", AnalyticsService.ConcatParameters(parameters, "context", context, "payment_id", paymentId, "success", success, "error", error, "amount_local", amountLocal, "amount_us", amountUs, "local_currency_type", localCurrencyName, "special", special, "special_id", specialId, "store_sku", storeSku, "game_sku", gameSku));
	}

	public void TrackLevelUp(string previousLevel, string level, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
        TrackSystemEvent("sys.level_up", AnalyticsService.ConcatParameters(parameters, "previous_level", previousLevel, "level", level));
	}
	
	public void TrackRegistration(string email, string type, string error, bool isNew, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
            // In Development builds, an empty email or type drops the event silently; other builds
            // send it anyway.
            if( String.IsNullOrEmpty( email ) )
            {
                return;
            }
            if( String.IsNullOrEmpty( type ) )
            {
                return;
            }
        }
		// A null error is sent as "0".
		TrackSystemEvent("sys.registration", AnalyticsService.ConcatParameters(parameters, "email", email, "registration_type", type, "error", error??"0", "is_new", isNew));
	}
	
	public void TrackViral(string type, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
        // Same rule as above: only Development builds drop an event with an empty type.
        if ( BuildType == AnalyticsBuildType.Development && String.IsNullOrEmpty(type) )
        {
            return;
        }
		TrackSystemEvent("sys.viral", AnalyticsService.ConcatParameters(parameters, "viral_type", type));
	}
	
	public void TrackPromo(string action, string type, string promoId, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		TrackSystemEvent("sys.promo", AnalyticsService.ConcatParameters(parameters, "promo_id", promoId, "action", action, "type", type));
	}
	
	public void TrackAchievement(string achievementId, string name, string achievementSystem, params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
        // Only Development builds drop an event with an empty achievement id.
        if ( BuildType == AnalyticsBuildType.Development && String.IsNullOrEmpty( achievementId ) )
        {
            return;
        }
		TrackSystemEvent("sys.achievement", AnalyticsService.ConcatParameters(parameters, "achievement_id", achievementId, "achievement_name", name, "achievement_system", achievementSystem));
	}
	
	public void TrackConnect(string connection, string firstName, string lastName, Gender gender, int birthYear, int birthMonth, int birthDay, string id, string email, params object[] parameters) {
		string genderString = "U";
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
        // Only Development builds drop an event with an empty connection.
        if ( BuildType == AnalyticsBuildType.Development && String.IsNullOrEmpty( connection ) )
        {
            return;
        }

		string birthday;
		// Only the month is zero-padded: 2001, 3, 7 gives "2001-03-7".
		if(birthMonth < 10) {
			birthday = birthYear.ToString() + "-0" + birthMonth.ToString() + '-' + birthDay.ToString();
		} else {
			birthday = birthYear.ToString() + "-" + birthMonth.ToString() + '-' + birthDay.ToString();
		}
		
		// Unknown, Male and Female map to U, M and F; any other Gender value becomes O.
		if(gender == Gender.Unknown) {
			genderString = "U";
		} else if(gender == Gender.Male) {
			genderString = "M";
		} else if(gender == Gender.Female) {
			genderString = "F";
		} else {
			genderString = "O";
		}
 		TrackSystemEvent("sys.connect", AnalyticsService.ConcatParameters(parameters, "connection", connection, "first_name", firstName, "last_name", lastName, "birthday", birthday, "gender", genderString, "id", id, "email", email));
	}
	
	public void TrackGameTransaction(string transactionType, string context, string ledgerId, string memo, string[] itemIds, string[] itemCategoryIds, int[] itemBalances, int[] itemBalanceChanges,  params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {	
            ValidateTrackingParameters( parameters );	
        }
        // Array checks run only in Development builds; elsewhere, arrays of unequal length reach
        // the loop unchecked.
        if ( BuildType == AnalyticsBuildType.Development )
        {
            if( itemIds == null || itemBalances == null || itemBalanceChanges == null)
            {
                return;
            }
            if( itemIds.Length != itemBalances.Length || itemIds.Length != itemBalanceChanges.Length )
            {
                return;
            }
        }
		// Sends one event per item, all sharing this generated id. The per-item arrays are read by
		// the same index, so itemCategoryIds also needs at least itemIds.Length entries. An empty
		// itemIds sends nothing.
		String titanTransactionId = Guid.NewGuid().ToString("N");
		for(var i = 0; i < itemIds.Length; i++) {
			TrackSystemEvent("sys.game_transaction", AnalyticsService.ConcatParameters(parameters, 
                "transaction_type", transactionType, "memo", memo, "titan_transaction_id", titanTransactionId, 
                "context", context, "ledger_id", ledgerId, 
                "quantity", itemBalanceChanges[i], "item_category_id", itemCategoryIds[i], "item_id", itemIds[i], "balance", itemBalances[i]));
		}
	}
	
	public void TrackHeartbeat(params object[] parameters) {
        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
		TrackSystemEvent("sys.heartbeat", parameters);
	}
	
	public void TrackOsDialogueInteraction(string dialogueType, string dialogueEvent, string context, params object[] parameters) {
		// The three strings are lower-cased; nulls stay null.
		if(dialogueType != null) {
			dialogueType = dialogueType.ToLowerInvariant();
		}
		
		if(dialogueEvent != null) {
			dialogueEvent = dialogueEvent.ToLowerInvariant();
		}
		
		if ( context != null ) {
			context = context.ToLowerInvariant();
		}
		TrackSystemEvent("sys.os_dialogue", AnalyticsService.ConcatParameters(parameters, 
            "dialogue_type", dialogueType, 
            "dialogue_event", dialogueEvent,
            "dialogue_context",context));
	}	
	
	public void TrackErrorNotification(string errorType, params object[] parameters) {
		TrackSystemEvent("sys.error_notification", AnalyticsService.ConcatParameters(parameters, "type", errorType));
	}
	
	public void TrackStartupTimingEvent(string phaseCompleted, float phaseTime, float totalTime, bool firstOpen, params object[] parameters) {
		TrackSystemEvent("sys.startup_timing", AnalyticsService.ConcatParameters(parameters, "phase_completed", phaseCompleted, "phase_time", phaseTime, "total_time", totalTime, "first_open", firstOpen));
	}
	
	public void TrackInstallTime(float installTime, params object[] parameters) {		
		TrackSystemEvent("sys.install_time", AnalyticsService.ConcatParameters(parameters, "duration", installTime));
	}
	
	public void TrackNotificationOpen(string notificationType, string notificationPayload, params object[] parameters) {
		TrackSystemEvent("sys.notification", AnalyticsService.ConcatParameters(parameters, "notification_type", notificationType, "notification_payload", notificationPayload));
	}

	
	/// <summary>
	/// Puts the caller's extras first and the built-in pairs after them. TrackEvent writes pairs in
	/// order, so a built-in key overrides an extra with the same name: extras ["level", 1] with
	/// additional ["level", 3] end as level = 3. Null extras return the additional array itself.
	/// </summary>
	static internal object[] ConcatParameters(object[] extras, params object[] additional)
	{	
		if(extras == null) { return additional; }
		
		object[] result = new object[extras.Length + additional.Length];
		extras.CopyTo(result, 0);
		additional.CopyTo(result, extras.Length);
		return result;
	}


    /// <summary>
    /// Lower-cases the name and every key, then reads only complete pairs. For a 5-element array,
    /// pairs start at 0 and 2 and the last element is ignored. A key that is not a string makes the
    /// cast throw.
    /// </summary>
    public void TrackEvent( AnalyticsEventType eventType, string name, AnalyticsEventPriority priority, params object[] parameters )
    {

        if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );
        }
        if( name != null )
        {
			name = name.ToLowerInvariant();
		}
        var evt = new Event();
        evt.EventType = (int)eventType;
        evt.Name = name;
        evt.Parameters = new Dictionary<string, object>();
        int i;
        for (i = 0; i < parameters.Length - 1; i += 2)
        {
            object val = parameters[i + 1];
            evt.Parameters[((string)parameters[i]).ToLowerInvariant()] = val;
        }
        evt.Priority = (int)priority;
		
		// time_override must hold a boxed long, because unboxing needs that exact type, given in
		// UTC file-time ticks. It is turned into Unix milliseconds, the same form as the current
		// time used below.
		if(evt.Parameters.ContainsKey("time_override")) {
			DateTime time = DateTime.FromFileTimeUtc((long)evt.Parameters["time_override"]);
			evt.Time = (long)(time - new DateTime(1970, 1, 1)).TotalMilliseconds;
		} else {
	        evt.Time = (long)(DateTime.UtcNow - new DateTime (1970, 1, 1)).TotalMilliseconds;
		}
			
        lock(flushLock) {
            pendingBatch.Events.Add(evt);
        }

        if(IsVerbose) {
        }
        
        // The count is read outside the lock; reaching 30 triggers an immediate Flush.
        if (pendingBatch.Events.Count >= MaxEventsInBatch)
        {
            Flush();
        }
    }
	
	/// <summary>
	/// Every system event is sent as Game type at High priority.
	/// </summary>
	private void TrackSystemEvent(string name, params object[] parameters) {
		if ( BuildType == AnalyticsBuildType.Development )
        {
            ValidateTrackingParameters( parameters );        
        }
		TrackEvent(AnalyticsEventType.Game, name, AnalyticsEventPriority.High, parameters);
	}
	
	#endregion
	
	/// <summary>
	/// Returns the repository's id, which later serves for deletion and as the claim in
	/// postingBatchIds.
	/// </summary>
	private string PersistPendingBatch(EventBatch batch) {
		var id = batchRepository.Persist(batch);

		if(IsVerbose) {
			CymetecPlatform.Instance.BackgroundWork.Log("Persisted " + batch.Events.Count + " events with id " + id);
		}
		
		return id;
	}
	
	/// <summary>
	/// Lets FlushPersistedBatches pick the batch up again if it is still stored.
	/// </summary>
	private void ReleasePostingBatch(string id) {
		lock(postingBatchIds) {
			postingBatchIds.Remove(id);
		}
	}
	
	private void DeletePersistedBatch(string id) {
		batchRepository.Delete(id);

		if(IsVerbose) {
		}
	}
		
	/// <summary>
	/// Reads stored batches on a background thread. Unreadable ones are deleted. Each readable one
	/// not already owned is claimed in postingBatchIds and posted from the main thread, since
	/// coroutines must be started there.
	/// </summary>
	private void FlushPersistedBatches() {
		isFlushing = true;
	
		CymetecPlatform.Instance.BackgroundWork.ScheduleBackgroundWork(() => {
			// Parse each item into an Event and send
			foreach(var id in batchRepository.PersistedBatches) {
				if(IsVerbose) {
					CymetecPlatform.Instance.BackgroundWork.Log("Flushing existing batch id [" + id + "]");	
				}
				
				var existingBatch = batchRepository.Get(id);
				if(existingBatch == null) {
					CymetecPlatform.Instance.BackgroundWork.LogWarning("Batch id [" + id + "] was corrupt - removing");
					batchRepository.Delete(id);
					continue;
				}
				lock(postingBatchIds) {
					// Add returns false when a post for this id is already running.
					if(!postingBatchIds.Add(id)) {
						continue;
					}
				}

                // pass in the buffer id and delete the buffer after we make a successful post to a service
                // we need the bufferId as it is the unique identifier for the buffer that was stored in the PlatformDb
                var bufferId = id;

                CymetecPlatform.Instance.BackgroundWork.ExecuteInMainThread(() => {
					StartCoroutine(PostEventBuffer(existingBatch, bufferId));
				});
			}
		}, () => {
			isFlushing = false;
		});
	}
	
	/// <summary>
	/// Returns early, keeping events queued, when nothing is pending or no token exists yet.
	/// </summary>
	public void Flush() {
		if(pendingBatch.Events.Count <= 0) {
			return;
		}

		if(deviceToken == null) {
			return;
		}
		
		// Stamps the token, the next sequence number and the session, then copies and clears the
		// list under flushLock so events tracked meanwhile land in the emptied list.
		pendingBatch.DeviceToken = deviceToken;
		pendingBatch.Sequence = batchSequence++;
		pendingBatch.Session = analyticsSession;
		
		EventBatch batchToSend; 
		lock(flushLock) {
			batchToSend = pendingBatch.Clone();
			pendingBatch.Events.Clear();
		}
		
		// In background work: the copy is de-duplicated, stored, then posted. Storing it first
		// keeps the batch if the post fails or the app stops.
		CymetecPlatform.Instance.BackgroundWork.ScheduleBackgroundWork(() => {
				batchToSend.RemoveDuplicates();

				if(IsVerbose) {
					var debugMsg = "Flushing " + batchToSend.Events.Count + " events...\n";
					foreach(var evt in batchToSend.Events) {
						debugMsg += "\tName [" + evt.Name + "] DupeIndex [" + evt.DupeIndex + "]\n";
					}
					debugMsg += "\tDevice Token: " + deviceToken;
					CymetecPlatform.Instance.BackgroundWork.Log(debugMsg);
				}

				numEventsFlushed += batchToSend.Events.Count;

				string id;
				// Storing the batch and claiming its id under one lock stops FlushPersistedBatches
				// from seeing the new id before it is claimed and posting it a second time.
				lock(postingBatchIds) {
					id = PersistPendingBatch(batchToSend);
					postingBatchIds.Add(id);
				}
				var serializedBatch = batchToSend.Serialize();

                // pass in the buffer id and delete the buffer after we make a successful post to a service
                // we need the bufferId as it is the unique identifier for the buffer that was stored in the PlatformDb
                var bufferId = id;
                CymetecPlatform.Instance.BackgroundWork.ExecuteInMainThread(()=>{StartCoroutine(PostEventBuffer(serializedBatch, bufferId));});
		}, null);
	}

  public int NumBatchesPosted {
    get { return numBatchesPosted; }
  }

  public int NumEventsFlushed {
    get { return numEventsFlushed; }
  }

  public int NumPendingEvents {
    get { return pendingBatch.Events.Count; }
  }

    IEnumerator PostEventBuffer(byte[] payload, string bufferId)
    {
		// Holds bufferId's claim in postingBatchIds until it ends; every exit path releases it.
		isPosting = true;
		
		bool isValid = true;
		// Null payloads, or payloads over 100 KB (102,400 bytes), are deleted from storage instead
		// of posted.
		if (payload == null)
        {
			isValid = false;
		}
        else if (payload.Length > 100 * 1024)
        { // 100KB limit
			isValid = false;
		}

        // Evaluate if payload is valid and if not, delete
        if (!isValid)
        {
            if (bufferId != null)
            {
                DeletePersistedBatch(bufferId);
            }
			ReleasePostingBatch(bufferId);
			isPosting = false;
			yield break;
		}

		// Note: Due to this being a POST, we can't set reachability delegates. Instead we just
		// need to check reachability here before attempting each post
		if(!ForceOffline && Application.internetReachability != NetworkReachability.NotReachable) {
			// With ForceOffline set or no network, nothing is posted and the batch stays stored
			// for a later FlushPersistedBatches.
			int numTries = 0;
			bool shouldRetry = true;
			while(shouldRetry) {
				// numTries rises before the check, so at most four posts happen: the first at once
				// and the next three after 0.25 s waits. The fifth pass deletes the stored batch
				// without posting.
				if (++numTries == 5)
				{
					// We've done all we can about this; may as well just give up
					if(bufferId != null) {
                        DeletePersistedBatch(bufferId);
                    }
				
					ReleasePostingBatch(bufferId);
					isPosting = false;
					yield break;
				}
				
				if(numTries > 1)
				{
					// Wait a bit if this is a retry
					yield return new WaitForSeconds(postErrorWaitPeriod);
				}

				if(IsVerbose) {
				}

                // Passing a body and headers to WWW sends a POST.
                WWW request = new WWW("https://"+ApiKey+baseEventsUri, payload, titanHeaders);

                yield return request;
				
				// These four status texts end retries and delete the stored batch; any other error
				// is retried.
				if (!string.IsNullOrEmpty(request.error))
				{
					if (request.error.Contains("401 Unauthorized"))
					{
						shouldRetry = false;
					}
					else if (request.error.Contains("400 Bad Request"))
					{
						shouldRetry = false;
					}
					else if (request.error.Contains("413"))
					{
						shouldRetry = false;
					}
					else if (request.error.Contains("504"))
					{
						shouldRetry = false;
					}
					if (!shouldRetry)
					{
						if(bufferId != null) {
							DeletePersistedBatch(bufferId);
						}
            }
        }
				else 
				{
					if(IsVerbose) {
						int responseStatusCode = GetResponseStatusCode(request);
					}
					
                    // Success: the stored copy is deleted and the batch is counted as posted.
                    if (bufferId != null)
                    {
                        DeletePersistedBatch(bufferId);

						if(IsVerbose) {
						}
					}

          numBatchesPosted++;
					
					shouldRetry = false;
				}
			}
		} else {
			
			if(IsVerbose) {
			}
        }

          // Reached after a success, a final error, or the offline branch.
          ReleasePostingBatch(bufferId);
          isPosting = false;
    }
	
	/// <summary>
	/// Reads the status from the status line kept under the "NULL" response-header key: "HTTP/1.1
	/// 200 OK" splits into three parts and yields 200. Without that entry, it returns 200 when
	/// there is no error and 500 otherwise.
	/// </summary>
	private int GetResponseStatusCode(WWW response) {
		// check the hacked nastiness
		if(response.responseHeaders == null || !response.responseHeaders.ContainsKey("NULL")) {
			if(String.IsNullOrEmpty(response.error)) {
				return 200;
			}
			return 500;
		}
	
		string[] statusLine = response.responseHeaders["NULL"].Split(new char[] { ' '} );
		return System.Convert.ToInt32(statusLine[1]);
	}


#region Connectivity handling
    /// <summary>
    /// Polls every 10 seconds and reports the starting state once. Any change is reported, but only
    /// leaving NotReachable triggers a Flush here.
    /// </summary>
    private IEnumerator HandleConnectivityChanges() {
        NetworkReachability previousReachability = Application.internetReachability;
		ReportNetworkState(previousReachability);
		while(true) {
			var currentReachability = Application.internetReachability;
			if(currentReachability != previousReachability) {
			
				// Our rules for retries are...
				// 1) if we go from cell to wifi or vice versa, just post
				// 2) if we lose connectivity, just attempt raw post and persist on failure
				// 3) if we gain  connectivity, post persisted batches then start processing new stuff
				
				//  "NotReachable" means no network connection.
				//  "ReachableViaCarrierDataNetwork" means only a cellular (mobile) data connection.
				//  "ReachableViaLocalAreaNetwork" means some form of IP connection (probably WiFi).

				if(previousReachability == NetworkReachability.NotReachable
					&& currentReachability != NetworkReachability.NotReachable) {
					if(deviceToken != null) {
						Flush();
					}
				}
				
				ReportNetworkState(currentReachability);
				previousReachability = currentReachability;
			}
			
			yield return new WaitForSeconds(10f);
		}
	}
	
	/// <summary>
	/// Maps reachability to "none", "cell" or "wifi" and queues the result as the sys.network_state
	/// device property.
	/// </summary>
	private void ReportNetworkState(NetworkReachability currentReachability) {
		string netStatus = "none";
		if(currentReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
			netStatus = "cell";
		} else if(currentReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
			netStatus = "wifi";
		}
		
		SetDeviceProperty("sys.network_state", netStatus);
	}
#endregion
}
}
