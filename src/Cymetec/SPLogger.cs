using UnityEngine;

namespace Cymetec
{
    /// <summary>
    /// Use this static logger class as we can easily disable statements intended
    ///       for debug, if we decide to stop outputting for whatever reason release.
    /// </summary>
    public static class SPLogger
    {
        /// <summary>
        /// Suppressed in production mode. Empty or null messages are never logged.
        /// </summary>
        public static void Log(string msg)
        {
            if (!CymetecPlatform.Instance.SDKConfig.ProductionMode 
	         && !string.IsNullOrEmpty(msg))
            {
                Debug.Log(msg);
            }
        }

        /// <summary>
        /// Gated the same way as Log, and it writes at normal log level.
        /// </summary>
        public static void LogWarning(string msg)
        {
            if (!CymetecPlatform.Instance.SDKConfig.ProductionMode 
	         && !string.IsNullOrEmpty(msg))
            {
                Debug.Log(msg);
            }
        }

        /// <summary>
        /// Not gated by production mode, so non-empty errors are always written, at normal log
        /// level.
        /// </summary>
        public static void LogError(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                Debug.Log(msg);
            }
        }
    }
}
