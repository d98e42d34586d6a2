using UnityEngine;

namespace Cymetec
{
    /// <summary>
    /// Holds the default for every remote setting. Awake writes them into the fields, overwriting
    /// any values set in the inspector. A subclass overriding Awake must call the base version or
    /// the fields keep their serialized values.
    /// </summary>
    public class SPDefaultConfig : MonoBehaviour
    {
        /// Default value for how fresh (in minutes) the configuration should be.
        public const float DEFAULT_CONFIG_FRESHNESS = 60f;
        /// <summary>
        /// In minutes. It is compared with the minutes elapsed since the last download.
        /// </summary>
        public float configFreshness;

        /// Default interval (in seconds) between sending heartbeat pulses.
        public const float DEFAULT_HEARTBEAT_INTERVAL = 10f;

        /// Default enabled flag for heartbeat reporting.
        public const bool DEFAULT_HEARTBEAT_ENABLED = false;

        /// Default (unassigned) heartbeat sampling id of a device.
        public const int DEFAULT_HEARTBEAT_SAMPLING_ID = 100;

        /// Default offline threshold (in seconds) for backfilling data beyond this threshold.
        public const float DEFAULT_HEARTBEAT_BACKFILL_THRESHOLD = 60f;

        public float heartbeatPulseInterval;
        public bool heartbeatPulseEnabled;
        /// <summary>
        /// 100 means "not yet drawn". A drawn id is 1 to 99.
        /// </summary>
        public int heartbeatSamplingId;
        /// <summary>
        /// In seconds.
        /// </summary>
        public float heartbeatBackfillThreshold;

        /// Default enabled flag for reporting client metrics.
        public const bool DEFAULT_REPORT_CLIENT_METRICS_ENABLED = false;
        /// Default event percentage for client metric reporter
        public const int DEFAULT_CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE = 10;
        /// Default device percentage for client metric reporter
        public const int DEFAULT_CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE = 10;

        public bool reportClientMetricsEnabled;
        /// <summary>
        /// Percent values. ValidateConfig resets anything below 1 to 10.
        /// </summary>
        public int clientMetricsSamplingEventPercentage;
        public int clientMetricsSamplingDevicePercentage;

        /// Default enabled flag for reporting FPS metrics.
        public const bool DEFAULT_PERFORMANCE_FPS_REPORTING_ENABLED = false;
        /// Default interval for FPS metrics.
        public const float DEFAULT_PERFORMANCE_FPS_REPORTING_INTERVAL = 60f;
        
        public bool performanceFPSReportingEnabled;
        public float performanceFPSReportingInterval;

        protected virtual void Awake()
        {
            SetDefaults();
        }

        /// <summary>
        /// UnloadRemoteConfiguration also calls this, after clearing the cache.
        /// </summary>
        protected virtual void SetDefaults()
        {
            configFreshness = DEFAULT_CONFIG_FRESHNESS;
            heartbeatPulseInterval = DEFAULT_HEARTBEAT_INTERVAL;
            heartbeatPulseEnabled = DEFAULT_HEARTBEAT_ENABLED;
            heartbeatSamplingId = DEFAULT_HEARTBEAT_SAMPLING_ID;
            heartbeatBackfillThreshold = DEFAULT_HEARTBEAT_BACKFILL_THRESHOLD;
            performanceFPSReportingEnabled = DEFAULT_PERFORMANCE_FPS_REPORTING_ENABLED;
            performanceFPSReportingInterval = DEFAULT_PERFORMANCE_FPS_REPORTING_INTERVAL;
            reportClientMetricsEnabled = DEFAULT_REPORT_CLIENT_METRICS_ENABLED;
            clientMetricsSamplingEventPercentage = DEFAULT_CLIENT_METRICS_SAMPLING_EVENT_PERCENTAGE;
            clientMetricsSamplingDevicePercentage = DEFAULT_CLIENT_METRICS_SAMPLING_DEVICE_PERCENTAGE;
        }
    }
}
