/*
 * Fetches device SDK settings as JSON over HTTP, applies them to the fields inherited from
 * SPDefaultConfig, and keeps them in PlayerPrefs between runs. LoadRemoteConfiguration chooses
 * between the cache and a download. A download runs as a coroutine through LoadSDKConfig and
 * ProcessSDKConfig, which parses the JSON or falls back to the cache, stamps the download time and
 * then calls the stored callback. ParseJsonConfig also hands the same JSON to the ad network
 * manager, and ValidateConfig resets out-of-range values before they are cached. Downloads use
 * StartCoroutine, so the component must be on an active GameObject; its fields start from
 * SetDefaults in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using Cymetec_SimpleJSON;

namespace Cymetec
{
    /// 
    /// This class is responsible for managing the SDK configuration "settings" for a device. This configuration is
    /// downloaded from a Cymetec hosted end point (AWS S3) and cached for "configFreshness" minutes (60 minutes by default).
    /// Once the cached configuration is expired, a new download is attempted and subsequently re-cached on successful download.
    /// On a failed download (e.g. no network connection of a malformed file), cached or default values will be used for all settings.
    /// 
    public class SPRemoteConfig : SPDefaultConfig
    {
        /// <summary>
        /// PlayerPrefs keys for the cached settings. The presence of CONFIG_FRESHNESS_KEY is taken
        /// as the sign that a cached set exists, and HEARTBEAT_SAMPLING_ID_KEY is shared by the
        /// sampling id generator and the cache.
        /// </summary>
        const string CONFIG_FRESHNESS_KEY = "SP.Config.ConfigFreshness";
        const string LAST_DOWNLOAD_KEY = "SP.Config.LastDownload";
        const string HEARTBEAT_ENABLED_KEY = "SP.Heartbeat.Enabled";
        const string HEARTBEAT_INTERVAL_KEY = "SP.Heartbeat.Interval";
        const string HEARTBEAT_SAMPLING_ID_KEY = "SP.Heartbeat.SamplingId";
        const string HEARTBEAT_BACKFILL_THRESHOLD_KEY = "SP.Heartbeat.BackfillThreshold";
        const string PERFORMANCE_FPS_REPORTING_ENABLED_KEY = "SP.Performance.FPSReportingEnabled";
        const string PERFORMANCE_FPS_REPORTING_INTERVAL_KEY = "SP.Performance.FPSReportingInterval";
        const string CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE_KEY = "SP.ClientMetrics.SamplingEventPercentage";
        const string CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE_KEY = "SP.ClientMetrics.SamplingDevicePercentage";

        public const string SHOULD_DEVICE_TRACK_METRICS = "SP.Metrics.DeviceTracking";

        private const string VERSION = "v1";
        private const string URL_ROOT = "https://config.sdk.example";
        /// <summary>
        /// Replaced on each LoadRemoteConfiguration call, so a download that finishes after a later
        /// call invokes the later callback; may be null.
        /// </summary>
        private ConfigLoadedCallback configLoadedCallback;

        private SPAdNetworkConfigManager adConfigManager = new SPAdNetworkConfigManager();

        public SPRemoteConfig()
        {
        }

        public SPAdNetworkConfigManager AdConfigManager
        {
            get
            {
                return adConfigManager;
            }
        }

        /// <summary>
        /// Draws or reloads the heartbeat sampling id first, whichever path follows. With
        /// forceRefresh a download always starts. Otherwise a cache younger than configFreshness
        /// minutes is loaded and the callback runs before this method returns; an older or missing
        /// cache starts a download, whose callback comes later from the coroutine.
        /// </summary>
        public void LoadRemoteConfiguration(bool forceRefresh, ConfigLoadedCallback callback = null)
        {
            configLoadedCallback = callback;

            GenerateRandomHeartbeatSamplingId();
            var configUrl = GenerateConfigurationUrl();

            if (forceRefresh)
            {
                LoadLatestRemoteVersion(configUrl);
            }
            else if (ShouldUseCachedConfig())
            {
                LoadCachedConfig();

                if (configLoadedCallback != null)
                {
                    configLoadedCallback();
                }
            }
            else
            {
                LoadLatestRemoteVersion(configUrl);
            }
        }

        /// Check to see if a valid set of config data exists in the shared prefs cache.
        /// To be considered valid, a value must exist for the last download time and that value
        /// must not have expired based on the "configFreshness" setting.
        protected virtual bool ShouldUseCachedConfig()
        {
            // Example: with configFreshness 60 and a stamp from 45 minutes ago, TotalMinutes is
            // 45, which is at most 60, so the cache is used; at 61 minutes a download starts. A
            // stamp that fails to parse counts as expired.
            if (PlayerPrefs.HasKey(LAST_DOWNLOAD_KEY))
            {
                try
                {
                    // ProcessSDKConfig writes the stamp from DateTime.UtcNow with the invariant
                    // culture, so parsing with the same culture reads it back, and the comparison
                    // is made against UtcNow.
                    var lastDownloadTime = DateTime.Parse(PlayerPrefs.GetString(LAST_DOWNLOAD_KEY), CultureInfo.InvariantCulture);
                    var timeDiff = DateTime.UtcNow - lastDownloadTime;
                    return (timeDiff.TotalMinutes <= configFreshness);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the cached settings, the download stamp and the sampling id, then restores the
        /// in-memory defaults, so the next load draws a new sampling id and downloads.
        /// </summary>
        public void UnloadRemoteConfiguration()
        {
            ClearCache();
            SetDefaults();
        }

        /// <summary>
        /// Shape: {root}/v1/{package}/{platform}/cymetec_sdk_config.json.
        /// </summary>
        protected virtual string GenerateConfigurationUrl()
        {
            string packageName = NativeInfo.GetPackageName(true);
            string platform = NativeInfo.GetPlatform();
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}/{3}/cymetec_sdk_config.json", URL_ROOT, VERSION, packageName, platform);
        }

        private void LoadLatestRemoteVersion(string configurationUrl)
        {
            StartCoroutine(LoadSDKConfig(configurationUrl));
        }

        protected virtual IEnumerator LoadSDKConfig(string configurationUrl)
        {
            // The time query appends the current tick count, so each request URL is distinct and a
            // response cached for an earlier URL is not reused.
            using (UnityWebRequest www = UnityWebRequest.Get(String.Format(CultureInfo.InvariantCulture, "{0}?time={1}", configurationUrl, DateTime.Now.Ticks)))
            {
                // Suspends the coroutine until the request completes or fails. The body is then
                // read and processed inside the using block, before the request is disposed.
                yield return www.Send();

                string rawJson = www.downloadHandler.text;

                ProcessSDKConfig(www.isError, rawJson);
            }
        }

        protected virtual void ProcessSDKConfig(bool errorDetected, string rawJson)
        {
            // A null body counts as a failure even when the request reported no error.
            if (!errorDetected && rawJson != null)
            {
                // On a successful download, parse the JSON object and cache its contents locally.
                ParseJsonConfig(rawJson);
            }
            else
            {
                // On an unsuccessful download, fall back to the cached config, if one exists. Otherwise use defaults.
                FallbackToCachedConfig("Failed to download config file from AWS, falling back to cached or default settings.");
            }

            // Update the last downloaded time so that these settings do not needlessly expire based
            // on the "configFreshness" setting.
            PlayerPrefs.SetString(LAST_DOWNLOAD_KEY, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));

            // The stamp above is written after a failed download as well, so
            // LoadRemoteConfiguration then uses the cache for the next configFreshness minutes
            // unless forceRefresh is set. The callback runs last, once fields and stamp are
            // settled.
            if (configLoadedCallback != null)
            {
                configLoadedCallback();
            }
        }

        /// <summary>
        /// The value 100 marks an unassigned id. Random.Range with int bounds excludes the upper
        /// bound, so a drawn id lies in 1 to 99; it is stored and reused by later calls. A stored
        /// 100, for example after ValidateConfig reset an out-of-range id, makes the next call draw
        /// again.
        /// </summary>
        private void GenerateRandomHeartbeatSamplingId()
        {
            heartbeatSamplingId = PlayerPrefs.GetInt(HEARTBEAT_SAMPLING_ID_KEY, DEFAULT_HEARTBEAT_SAMPLING_ID);
            if (heartbeatSamplingId == DEFAULT_HEARTBEAT_SAMPLING_ID)
            {
                heartbeatSamplingId = UnityEngine.Random.Range(1, DEFAULT_HEARTBEAT_SAMPLING_ID);
                PlayerPrefs.SetInt(HEARTBEAT_SAMPLING_ID_KEY, heartbeatSamplingId);
                PlayerPrefs.Save();
            }
        }

        // This method is pretty ugly.  However, it does simplify S3 config file versioning.
        // The config file may evolve without adding complexity to this file by simply checking
        // for the presence of new elements during the parse and adding logic here.
        protected void ParseJsonConfig(string rawText)
        {
            try
            {
                // Only heartbeat, general and performance_reporting are required; client_metrics
                // and each member inside the nodes are optional. A missing member leaves its field
                // at the current value, from defaults or an earlier load.
                JSONNode parsedJsonObj = JSON.Parse(rawText);
                // Ensure the minimum fields are present.
                if (parsedJsonObj != null &&
                    parsedJsonObj["heartbeat"] != null &&
                    parsedJsonObj["general"] != null &&
                    parsedJsonObj["performance_reporting"] != null)
                {
                    JSONNode generalNode = parsedJsonObj["general"];
                    if (generalNode["config_freshness"] != null)
                    {
                        configFreshness = generalNode["config_freshness"].AsFloat;
                    }

                    JSONNode heartbeatNode = parsedJsonObj["heartbeat"];
                    // Stays 0 when the member is absent, which turns heartbeat off for every
                    // device holding a drawn id, since those ids are at least 1.
                    int samplingPercentage = 0;
                    if (heartbeatNode["enabled"] != null)
                    {
                        heartbeatPulseEnabled = heartbeatNode["enabled"].AsBool;
                    }
                    if (heartbeatNode["interval"] != null)
                    {
                        heartbeatPulseInterval = heartbeatNode["interval"].AsFloat;
                    }
                    if (heartbeatNode["backfill_threshold"] != null)
                    {
                        heartbeatBackfillThreshold = heartbeatNode["backfill_threshold"].AsFloat;
                    }
                    if (heartbeatNode["samplingPercentage"] != null)
                    {
                        samplingPercentage = heartbeatNode["samplingPercentage"].AsInt;
                    }
                    // Keeps heartbeat only where the id is at most the percentage. With
                    // samplingPercentage 30, id 25 keeps the enabled flag and id 37 has it forced
                    // off, so 30 of the 99 possible drawn ids stay on.
                    if (heartbeatSamplingId > samplingPercentage)
                    {
                        heartbeatPulseEnabled = false;
                    }

                    JSONNode performanceReportingNode = parsedJsonObj["performance_reporting"];
                    if (performanceReportingNode["fps_reporting_enabled"] != null)
                    {
                        performanceFPSReportingEnabled = performanceReportingNode["fps_reporting_enabled"].AsBool;
                    }
                    if (performanceReportingNode["fps_reporting_interval"] != null)
                    {
                        performanceFPSReportingInterval = performanceReportingNode["fps_reporting_interval"].AsFloat;
                    }

                    if (parsedJsonObj["client_metrics"] != null)
                    {
                        JSONNode clientMetricsNode = parsedJsonObj["client_metrics"];
                        if (clientMetricsNode["reporting_enabled"] != null)
                        {
                            reportClientMetricsEnabled = clientMetricsNode["reporting_enabled"].AsBool;
                        }
                        if (clientMetricsNode["sampling_event_percentage"] != null)
                        {
                            clientMetricsSamplingEventPercentage = clientMetricsNode["sampling_event_percentage"].AsInt;
                        }
                        if (clientMetricsNode["sampling_device_percentage"] != null)
                        {
                            clientMetricsSamplingDevicePercentage = clientMetricsNode["sampling_device_percentage"].AsInt;
                        }
                    }

                    // Runs before validation, so the ad network table and its cache are updated
                    // from this JSON even when the settings are rejected.
                    adConfigManager.InitFromJson(rawText, true);

                    // Attempt to cache the parsed setting so they can be loaded on the next download, if no
                    // network is found / download failures occur.
                    if (ValidateConfig())
                    {
                        CacheConfig();
                    }
                    else
                    {
                        // ValidateConfig has already reset bad values to defaults, but the
                        // fallback then replaces every field from the cache when one exists;
                        // without a cache it stores the current corrected values as the new cache.
                        FallbackToCachedConfig("Invalid config file values, falling back to cached or default settings.");
                    }
                }
                else
                {
                    FallbackToCachedConfig("Invalid config file - unable to parse heartbeat or general object, falling back to cached or default settings.");
                }
            }
            catch
            {
                FallbackToCachedConfig("Invalid config file - unable to parse config file, falling back to cached or default settings.");
            }
        }

        /// <summary>
        /// Checks every field rather than stopping at the first failure, and resets each
        /// out-of-range one to its default, so all fields are in range afterwards. Ranges:
        /// freshness above 0; heartbeat interval and backfill threshold 1 to 60; sampling id 1 to
        /// 100; FPS interval and both percentages at least 1, with no upper limit. Example: an
        /// interval of 0.5 becomes 10 and the method returns false.
        /// </summary>
        private bool ValidateConfig()
        {
            var validConfig = true;

            if (configFreshness <= 0)
            {
                validConfig = false;
                configFreshness = SPRemoteConfig.DEFAULT_CONFIG_FRESHNESS;
            }

            if (heartbeatPulseInterval < 1 ||
                heartbeatPulseInterval > 60)
            {
                validConfig = false;
                heartbeatPulseInterval = SPRemoteConfig.DEFAULT_HEARTBEAT_INTERVAL;
            }

            if (heartbeatSamplingId < 1 ||
                heartbeatSamplingId > 100)
            {
                validConfig = false;
                heartbeatSamplingId = SPRemoteConfig.DEFAULT_HEARTBEAT_SAMPLING_ID;
            }

            if (heartbeatBackfillThreshold < 1 ||
                heartbeatBackfillThreshold > 60)
            {
                validConfig = false;
                heartbeatBackfillThreshold = SPRemoteConfig.DEFAULT_HEARTBEAT_BACKFILL_THRESHOLD;
            }

            if (performanceFPSReportingInterval < 1)
            {
                validConfig = false;
                performanceFPSReportingInterval = SPRemoteConfig.DEFAULT_PERFORMANCE_FPS_REPORTING_INTERVAL;
            }

            if (clientMetricsSamplingEventPercentage < 1)
            {
                validConfig = false;
                clientMetricsSamplingEventPercentage = SPRemoteConfig.DEFAULT_CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE;
            }

            if (clientMetricsSamplingDevicePercentage < 1)
            {
                validConfig = false;
                clientMetricsSamplingDevicePercentage = SPRemoteConfig.DEFAULT_CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE;
            }

            return validConfig;
        }

        private void FallbackToCachedConfig(string errorMessage)
        {
            SPLogger.LogWarning(errorMessage);
            LoadCachedConfig();
        }

        /// <summary>
        /// Writes the current in-memory values and saves at once. Bools are stored as lowercase
        /// strings, and LoadCachedConfig treats only the exact string "true" as true.
        /// </summary>
        private void CacheConfig()
        {
            PlayerPrefs.SetFloat(CONFIG_FRESHNESS_KEY, configFreshness);
            PlayerPrefs.SetString(HEARTBEAT_ENABLED_KEY, heartbeatPulseEnabled.ToString().ToLowerInvariant());
            PlayerPrefs.SetFloat(HEARTBEAT_INTERVAL_KEY, heartbeatPulseInterval);
            PlayerPrefs.SetInt(HEARTBEAT_SAMPLING_ID_KEY, heartbeatSamplingId);
            PlayerPrefs.SetFloat(HEARTBEAT_BACKFILL_THRESHOLD_KEY, heartbeatBackfillThreshold);
            PlayerPrefs.SetString(PERFORMANCE_FPS_REPORTING_ENABLED_KEY, performanceFPSReportingEnabled.ToString().ToLowerInvariant());
            PlayerPrefs.SetFloat(PERFORMANCE_FPS_REPORTING_INTERVAL_KEY, performanceFPSReportingInterval);
            PlayerPrefs.SetInt(CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE_KEY, clientMetricsSamplingEventPercentage);
            PlayerPrefs.SetInt(CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE_KEY, clientMetricsSamplingDevicePercentage);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// When no freshness key exists, the current fields are written as the cache instead of
        /// being read, and the ad network table is left unchanged. Otherwise each setting is read
        /// back with its own default for a missing key, and the ad table is rebuilt from its cached
        /// JSON.
        /// </summary>
        private void LoadCachedConfig()
        {
            if (!PlayerPrefs.HasKey(CONFIG_FRESHNESS_KEY))
            {
                CacheConfig();
                return;
            }

            configFreshness = PlayerPrefs.GetFloat(CONFIG_FRESHNESS_KEY, DEFAULT_CONFIG_FRESHNESS);
            heartbeatPulseEnabled = PlayerPrefs.GetString(HEARTBEAT_ENABLED_KEY, DEFAULT_HEARTBEAT_ENABLED.ToString().ToLowerInvariant()) == "true";
            heartbeatPulseInterval = PlayerPrefs.GetFloat(HEARTBEAT_INTERVAL_KEY, DEFAULT_HEARTBEAT_INTERVAL);
            heartbeatSamplingId = PlayerPrefs.GetInt(HEARTBEAT_SAMPLING_ID_KEY, DEFAULT_HEARTBEAT_SAMPLING_ID);
            heartbeatBackfillThreshold = PlayerPrefs.GetFloat(HEARTBEAT_BACKFILL_THRESHOLD_KEY, DEFAULT_HEARTBEAT_BACKFILL_THRESHOLD);
            performanceFPSReportingEnabled = PlayerPrefs.GetString(PERFORMANCE_FPS_REPORTING_ENABLED_KEY, DEFAULT_PERFORMANCE_FPS_REPORTING_ENABLED.ToString().ToLowerInvariant()) == "true";
            performanceFPSReportingInterval = PlayerPrefs.GetFloat(PERFORMANCE_FPS_REPORTING_INTERVAL_KEY, DEFAULT_PERFORMANCE_FPS_REPORTING_INTERVAL);
            clientMetricsSamplingEventPercentage = PlayerPrefs.GetInt(CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE_KEY, DEFAULT_CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE);
            clientMetricsSamplingDevicePercentage = PlayerPrefs.GetInt(CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE_KEY, DEFAULT_CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE);

            adConfigManager.InitFromCache();
        }

        /// <summary>
        /// Deleting LAST_DOWNLOAD_KEY makes ShouldUseCachedConfig return false. Deleting
        /// HEARTBEAT_SAMPLING_ID_KEY makes the next id lookup fall back to 100 and draw a new id.
        /// </summary>
        private void ClearCache()
        {
            PlayerPrefs.DeleteKey(LAST_DOWNLOAD_KEY);
            PlayerPrefs.DeleteKey(CONFIG_FRESHNESS_KEY);
            PlayerPrefs.DeleteKey(HEARTBEAT_ENABLED_KEY);
            PlayerPrefs.DeleteKey(HEARTBEAT_INTERVAL_KEY);
            PlayerPrefs.DeleteKey(HEARTBEAT_SAMPLING_ID_KEY);
            PlayerPrefs.DeleteKey(HEARTBEAT_BACKFILL_THRESHOLD_KEY);
            PlayerPrefs.DeleteKey(PERFORMANCE_FPS_REPORTING_ENABLED_KEY);
            PlayerPrefs.DeleteKey(PERFORMANCE_FPS_REPORTING_INTERVAL_KEY);
            PlayerPrefs.DeleteKey(CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE_KEY);
            PlayerPrefs.DeleteKey(CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE_KEY);
        }
        
        /// <summary>
        /// Takes no arguments. It is invoked once the fields hold their final values for a load,
        /// either on the cache path or from ProcessSDKConfig.
        /// </summary>
        public delegate void ConfigLoadedCallback();
    }
}
