using System.Collections.Generic;
using UnityEngine;

namespace Cymetec
{
	/// <summary>
	/// The platform SDK's front: custom events, payments, level-ups and first-time-experience
	/// steps go to the analytics service (AnalyticsService), profile attributes and marketing
	/// events to the experiments service. It lives on its own object, "CymetecPlatform", kept
	/// across scene loads. The analytics service is started only when its ApiKey has been set
	/// before the platform is first used; without it events are dropped.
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

		private void Update()
		{
			BackgroundWork.RunMainThreadActions();
		}

		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			if (instance == this && AnalyticsService.Instance == null && !string.IsNullOrEmpty(AnalyticsService.ApiKey))
			{
				AnalyticsService.Instantiate(gameObject);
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
