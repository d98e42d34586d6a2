/*
 * Holds one ad network's name and the boolean tracking flags read from a JSON object. Init clears
 * the previous flags and then copies each member that converts to a bool, silently skipping any
 * that throw. Age and gender tracking are off unless a flag turns them on, while location tracking
 * is on unless a flag turns it off.
 */
using System.Collections.Generic;
using UnityEngine;
using Cymetec_SimpleJSON;

namespace Cymetec
{
    public class SPAdNetworkConfig
    {
        private string networkName;
        private Dictionary<string, bool> config;

        public SPAdNetworkConfig()
        {
            networkName = "Invalid";
            config = new Dictionary<string, bool>();
        }

        public void Init(string networkName, JSONClass jsonClass)
        {
            config.Clear();
            this.networkName = networkName;

            bool flag;
            foreach (string trackingKey in jsonClass.Keys)
            {
                try
                {
                    flag = jsonClass[trackingKey].AsBool;
                    config.Add(trackingKey, flag);
                }
                catch
                {

                }
            }
        }

        public string GetNetworkName()
        {
            return networkName;
        }

        public bool GetAgeTracking()
        {
            return config.ContainsKey("age") && config["age"];
        }

        public bool GetGenderTracking()
        {   
            return config.ContainsKey("gender") && config["gender"];
        }

        public bool GetLocationTracking()
        {
            return !config.ContainsKey("location") || config["location"];
        }
    }
}
