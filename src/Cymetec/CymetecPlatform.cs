using System;
using System.Collections.Generic;
using TelriLia;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// The platform SDK's front: custom events, payments, level-ups and first-time-experience
	/// steps go to the analytics service (AnalyticsService), profile attributes and marketing
	/// events to the experiments service. It also holds the ads plugin, the SDK's settings, the
	/// support (help) session and local notifications. It lives on its own object,
	/// "CymetecPlatform", kept across scene loads. The analytics service is started only when its
	/// ApiKey has been set before the platform is first used; without it events are dropped.
	/// </summary>
	public class CymetecPlatform : MonoBehaviour
	{
		private const string LevelPrefKey = "Cymetec.Platform.Level";

		private static CymetecPlatform instance;

		/// <summary>
		/// Whether the analytics service reports a first launch as an install.
		/// </summary>
		public static bool ShouldTrackInstall = true;

		public static CymetecPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<CymetecPlatform>();
				}
				if (instance == null)
				{
					GameObject go = new GameObject("CymetecPlatform");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<CymetecPlatform>();
				}
				return instance;
			}
		}

		/// <summary>
		/// The experiments (A/B test and marketing) service.
		/// </summary>
		public ExperimentsService experimentsService { get; private set; } = new ExperimentsService();

		/// <summary>
		/// The analytics device token, or null while the analytics service has none.
		/// </summary>
		public string DeviceToken
		{
			get { return AnalyticsService.Instance != null ? AnalyticsService.Instance.DeviceToken : null; }
		}

		/// <summary>
		/// The worker for slow platform jobs and the queue of their main-thread follow-ups.
		/// </summary>
		public BackgroundWork BackgroundWork { get; private set; } = new BackgroundWork();

		private const string AirshipChannelProperty = "airship_channel_id";

		private IAdsManager mAdsManager;
		private CymetecPlatformConfig mSDKConfig;
		private readonly Dictionary<string, string> mHelpMetadata = new Dictionary<string, string>();
		private int mHelpNotificationCount;

		/// <summary>
		/// Raised with the number of unread support replies when it is known.
		/// </summary>
		public event Action<int> OnHelpNotificationCountReceived;

		/// <summary>
		/// The ads plugin of this platform (the do-nothing one where there is no native plugin),
		/// made on first use.
		/// </summary>
		public IAdsManager AdsManager
		{
			get
			{
				if (mAdsManager == null)
				{
#if UNITY_ANDROID
					mAdsManager = new AdsManagerAndroid(gameObject);
#elif UNITY_IOS
					mAdsManager = new AdsManageriOS(gameObject);
#else
					mAdsManager = new AdsManagerStub();
#endif
				}
				return mAdsManager;
			}
		}

		/// <summary>
		/// The device's advertising ID; "none" where the platform gives none.
		/// </summary>
		public string GooglePlayAdId { get; private set; } = "none";

		/// <summary>
		/// The SDK's settings: the CymetecPlatformConfig asset, or a new default one (production
		/// mode, no keys) when the game ships none.
		/// </summary>
		public CymetecPlatformConfig SDKConfig
		{
			get
			{
				if (mSDKConfig == null)
				{
					mSDKConfig = CymetecPlatformConfig.LoadFromResources() ?? ScriptableObject.CreateInstance<CymetecPlatformConfig>();
				}
				return mSDKConfig;
			}
		}

		/// <summary>
		/// A value the next support session shows the support team (player ID, currencies...).
		/// </summary>
		public void AddCustomHelpMetadata(string key, string value)
		{
			if (!string.IsNullOrEmpty(key))
			{
				mHelpMetadata[key] = value ?? string.Empty;
			}
		}

		/// <summary>
		/// Opens the support session with the metadata given. This build has no support service, so
		/// the session is written to the log; the unread replies count as read.
		/// </summary>
		public void ShowHelp()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in mHelpMetadata)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			Debug.Log("CymetecPlatform: help requested (" + string.Join(", ", lines.ToArray()) + ")");
			mHelpNotificationCount = 0;
			UpdateHelpNotificationCount();
		}

		/// <summary>
		/// Asks for the number of unread support replies; OnHelpNotificationCountReceived gets it.
		/// </summary>
		public void UpdateHelpNotificationCount()
		{
			if (OnHelpNotificationCountReceived != null)
			{
				OnHelpNotificationCountReceived(mHelpNotificationCount);
			}
		}

		/// <summary>
		/// Shows msg as a local notification secondsUntilShown seconds from now.
		/// </summary>
		public void ScheduleLocalPushNotification(string msg, int secondsUntilShown)
		{
			NativeServices.Instance.ScheduleLocalPushNotification(msg, secondsUntilShown);
		}

		/// <summary>
		/// Records the push channel the device registered as a device property.
		/// </summary>
		public void TrackAirshipChannel(string channelId)
		{
			SetProfileProperty(AirshipChannelProperty, channelId, false);
		}

		private void Update()
		{
			BackgroundWork.RunMainThreadActions();
		}

		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
				DontDestroyOnLoad(gameObject);
			}
			if (instance == this && AnalyticsService.Instance == null)
			{
				// The analytics key comes from the SDK settings; with none, events are kept on the
				// device and nothing is sent.
				if (string.IsNullOrEmpty(AnalyticsService.ApiKey))
				{
					AnalyticsService.ApiKey = SDKConfig.TitanKey;
				}
				AnalyticsService.Instantiate(gameObject);
				AnalyticsService.Instance.ForceOffline = string.IsNullOrEmpty(AnalyticsService.ApiKey);
			}
			if (instance == this)
			{
				// The push service's component starts with the platform.
				UrbanAirship.UrbanAirship.Instance.enabled = true;
			}
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		/// <summary>
		/// A game event with these parameters; with alsoToExperiments it is also a marketing
		/// event for the experiments service.
		/// </summary>
		public void TrackCustomEvent(string name, Dictionary<string, object> parameters, bool alsoToExperiments = false)
		{
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.TrackEvent(AnalyticsEventType.Game, name, AnalyticsEventPriority.High, Flatten(parameters));
			}
			if (alsoToExperiments)
			{
				experimentsService.TrackCustomEvent(name, parameters);
			}
		}

		/// <summary>
		/// A game event whose parameters alternate key and value.
		/// </summary>
		public void TrackCustomEvent(string name, object[] parameters)
		{
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.TrackEvent(AnalyticsEventType.Game, name, AnalyticsEventPriority.High, parameters ?? new object[0]);
			}
		}

		/// <summary>
		/// A real-money payment, successful or not: amounts in cents, local and US; the store's and
		/// the game's IDs of what was bought; where it was bought (context).
		/// </summary>
		public void TrackPayment(bool success, string error, int amountLocal, int amountUs, string localCurrency, string special, string specialId, string storeSku, string gameSku, string paymentId, string context, Dictionary<string, object> parameters)
		{
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.TrackPayment(success, error, amountLocal, amountUs, localCurrency, special, specialId, storeSku, gameSku, paymentId, context, Flatten(parameters));
			}
		}

		/// <summary>
		/// The player reached this level; the level reported before (kept across runs) goes with
		/// it as the previous level, empty the first time.
		/// </summary>
		public void TrackLevelUp(string level, Dictionary<string, object> parameters)
		{
			string previousLevel = PlayerPrefs.GetString(LevelPrefKey, string.Empty);
			PlayerPrefs.SetString(LevelPrefKey, level);
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.TrackLevelUp(previousLevel, level, Flatten(parameters));
			}
		}

		/// <summary>
		/// A step of the first-time experience; duration is in seconds since the previous step.
		/// </summary>
		public void TrackFteFlow(int step, bool complete, bool skipped, int duration, Dictionary<string, object> parameters)
		{
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.TrackFirstTimeExperienceFlow(step, complete, skipped, duration, Flatten(parameters));
			}
		}

		/// <summary>
		/// Sets a profile attribute as a device property; with alsoToExperiments the experiments
		/// service gets it too.
		/// </summary>
		public void SetProfileCustomProperty(string name, int value, bool alsoToExperiments)
		{
			SetProfileProperty(name, value, alsoToExperiments);
		}

		public void SetProfileCustomProperty(string name, float value, bool alsoToExperiments)
		{
			SetProfileProperty(name, value, alsoToExperiments);
		}

		public void SetProfileCustomProperty(string name, string value, bool alsoToExperiments)
		{
			SetProfileProperty(name, value, alsoToExperiments);
		}

		/// <summary>
		/// Asks the experiments service for the variables that follow from the profile now.
		/// </summary>
		public void ForceExperimentsContentUpdate()
		{
			experimentsService.ForceContentUpdate();
		}

		private void SetProfileProperty(string name, object value, bool alsoToExperiments)
		{
			if (AnalyticsService.Instance != null)
			{
				AnalyticsService.Instance.SetDeviceProperty(name, value);
			}
			if (alsoToExperiments)
			{
				experimentsService.SetUserAttribute(name, value);
			}
		}

		/// <summary>
		/// Key, value, key, value... in the dictionary's order; empty for none.
		/// </summary>
		private static object[] Flatten(Dictionary<string, object> parameters)
		{
			if (parameters == null)
			{
				return new object[0];
			}
			object[] flat = new object[parameters.Count * 2];
			int i = 0;
			foreach (KeyValuePair<string, object> pair in parameters)
			{
				flat[i] = pair.Key;
				flat[i + 1] = pair.Value;
				i += 2;
			}
			return flat;
		}
	}
}
