/*
 * Builds a table of SPAdNetworkConfig objects, keyed by network name, from the "ads"/"networks"
 * object of a config JSON, and keeps the raw JSON in PlayerPrefs so the table can be rebuilt
 * later. InitFromJson parses the JSON and by default caches it. InitFromCache reruns InitFromJson
 * on the stored text without caching it again, and ClearCache removes the stored text. For a
 * network not in the table, the tracking lookups answer as SPAdNetworkConfig does for an absent
 * flag: age and gender off, location on.
 */
using System.Collections.Generic;
using UnityEngine;
using Cymetec_SimpleJSON;

namespace Cymetec
{
    public class SPAdNetworkConfigManager
    {
        const string CACHED_JSON_CONFIG_KEY = "SP.AdNetworkConfigManager.Json";
        private Dictionary<string, SPAdNetworkConfig> networkConfigs = new Dictionary<string, SPAdNetworkConfig>();

        public SPAdNetworkConfigManager()
        {

        }

        public Dictionary<string, SPAdNetworkConfig> NetworkConfigs
        {
            get
            {
                return networkConfigs;
            }
        }

        /// <summary>
        /// Any exception, for example a networks member that fails the JSONClass cast, empties the
        /// table in the catch, so it is left empty rather than partly built. The PlayerPrefs write
        /// follows the loop and so is skipped too. When the ads or networks member is missing, the
        /// table stays empty and nothing is cached.
        /// </summary>
        public void InitFromJson(string json, bool cacheConfig = true)
        {
            networkConfigs.Clear();

            try
            {
                JSONNode parsedJsonObj = JSON.Parse(json);

                if(parsedJsonObj != null && parsedJsonObj["ads"] != null && parsedJsonObj["ads"]["networks"] != null)
                {
                    JSONNode ads = parsedJsonObj["ads"];
                    JSONClass networks = (JSONClass)ads["networks"];

                    if(networks != null)
                    {
                        foreach (string networkKey in networks.Keys)
                        {
                            SPAdNetworkConfig newConfig = new SPAdNetworkConfig();
                            newConfig.Init(networkKey, networks[networkKey].AsObject);
                            networkConfigs.Add(networkKey, newConfig);
                        }
                    }
                    if(cacheConfig)
                    {
                        PlayerPrefs.SetString(CACHED_JSON_CONFIG_KEY, json);
                        PlayerPrefs.Save();
                    }
                }
            }
            catch
            {
                SPLogger.Log("Failed to parse ad network objects in Remote Config");
                networkConfigs.Clear();
            }
        }

        public void InitFromCache()
        {
            networkConfigs.Clear();

            if (PlayerPrefs.HasKey(CACHED_JSON_CONFIG_KEY))
            {
                string cachedValue = PlayerPrefs.GetString(CACHED_JSON_CONFIG_KEY, string.Empty);
                InitFromJson(cachedValue, false);
            }
        }

        public void ClearCache()
        {
            PlayerPrefs.DeleteKey(CACHED_JSON_CONFIG_KEY);
        }

        public bool ContainsNetworkConfig(string networkName)
        {
            return networkConfigs.ContainsKey(networkName);
        }

        public bool GetAgeTracking(string networkName) 
        {
            return networkConfigs.ContainsKey(networkName) && networkConfigs[networkName].GetAgeTracking();
        }

        public bool GetGenderTracking(string networkName) 
        {
            return networkConfigs.ContainsKey(networkName) && networkConfigs[networkName].GetGenderTracking();
        }

        public bool GetLocationTracking(string networkName) 
        {
            return !networkConfigs.ContainsKey(networkName) || networkConfigs[networkName].GetLocationTracking();
        }
    }

}
