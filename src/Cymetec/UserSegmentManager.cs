/*
 * Fetches a user's segment JSON from a remote endpoint at most about once an hour and caches it in
 * PlayerPrefs. UpdateSegmentJson checks the stored check time. It then creates a temporary
 * GameObject with an SPRemoteJsonLoader whose callback, UpdateJson, stores the result and stamps
 * the check time. The callback also raises OnSegmentJsonUpdated with the cached JSON and destroys
 * the loader object.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Cymetec
{
    public class UserSegmentManager
    {
        private const string URL_ROOT = "https://segments.example/segments/user";
        private const string LAST_SEGMENT_CHECK = "SP.Segment.Check";
        private const string LAST_SEGMENT_DATA = "SP.Segment.Data";

        private GameObject remoteJsonLoaderObject;

        public event Action<string> OnSegmentJsonUpdated;

        /// <summary>
        /// Null when nothing has been cached yet.
        /// </summary>
        public string SegmentJson { get { return PlayerPrefs.GetString(LAST_SEGMENT_DATA, null); } }

        public void UpdateSegmentJson(string userId, string apiKey)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            if (ShouldRefresh())
            {
                // Builds root/userId/apiKey, with apiKey inserted as given.
                string apiString = string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", URL_ROOT, userId, apiKey);

                remoteJsonLoaderObject = new GameObject();
                SPRemoteJsonLoader remoteJsonLoader = remoteJsonLoaderObject.AddComponent<SPRemoteJsonLoader>();
                remoteJsonLoader.LoadRemoteJson(apiString,UpdateJson);
            }
        }

        private bool ShouldRefresh()
        {
            if (PlayerPrefs.HasKey(LAST_SEGMENT_CHECK))
            {
                try
                {
                    // Refreshes when the last check is over an hour old in UTC. A missing or
                    // unparsable timestamp also forces a refresh.
                    return DateTime.Parse(PlayerPrefs.GetString(LAST_SEGMENT_CHECK), CultureInfo.InvariantCulture) < (DateTime.UtcNow.AddHours(-1.0));
                }
                catch{
                    return true;
                }
            }
            return true;
        }

        private void UpdateJson(bool isValid, string jsonData)
        {
            // A failed load or an empty array "[]" keeps the old cached data but still stamps the
            // check time, so no new fetch happens within the hour.
            if (isValid && (string.Compare(jsonData, "[]") != 0))
            {
                PlayerPrefs.SetString(LAST_SEGMENT_DATA, jsonData);
                PlayerPrefs.SetString(LAST_SEGMENT_CHECK, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                PlayerPrefs.SetString(LAST_SEGMENT_CHECK, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }

            if (OnSegmentJsonUpdated != null)
            {
                // Listeners get the cached JSON, which can be older data or null when this load
                // brought nothing new.
                OnSegmentJsonUpdated(SegmentJson);
            }

            UnityEngine.Object.Destroy(remoteJsonLoaderObject);
            remoteJsonLoaderObject = null;
        }
    }
}
