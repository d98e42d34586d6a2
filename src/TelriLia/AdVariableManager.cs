/*
 * Keeps the remote ad config and today's per-key counters behind a lazily created singleton.
 * PersistVariables with a dictionary has to run first. It replaces the config, reloads counters
 * from PlayerPrefs for keys present in that config, and then clears them if the stored reset date
 * is not today. Counters can be written only for keys that exist in the config, and each write is
 * saved to PlayerPrefs at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TelriLia
{
    /// <summary>
    /// Holds two maps. One is the remote config (the "original" state). The other holds per-key
    /// show counts for today, mirrored into PlayerPrefs under the "TelriLia." prefix.
    /// </summary>
    public class AdVariableManager
    {
        private const string VARIABLE_PREFIX = "TelriLia.";
        private const string LAST_VARIABLE_RESET = "variable.reset";
        /// <summary>
        /// Count reported for a key that has no stored counter.
        /// </summary>
        private const int DefaultCurrentCapState = 0;
        private static AdVariableManager _instance;
        private Dictionary<string, object> _originalVariableState;
        private Dictionary<string, object> _currentVariableState;
        protected AdVariableManager()
        {
            _originalVariableState = new Dictionary<string, object>();
            _currentVariableState = new Dictionary<string, object>();
        }

        /// <summary>
        /// Created on first access; the protected constructor keeps code outside this class and its
        /// subclasses from building another instance.
        /// </summary>
        public static AdVariableManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                _instance = new AdVariableManager();
                return _instance;
            }
        }

        public void PersistVariables(Dictionary<string, object> value)
        {
            // A null config becomes an empty map, so every later lookup misses and AdShowOption's
            // checks all default to allowing the ad.
            OriginalVariableState = value ?? new Dictionary<string, object>();
            // The config must be replaced first because both the restore and the reset iterate its
            // keys.
            RestoreCurrentVariableState();
            TryResetCurrentVariables();
        }

        public void TryResetCurrentVariables()
        {
            // On the very first run the date is only recorded and nothing is cleared.
            if (PlayerPrefs.HasKey(VARIABLE_PREFIX + LAST_VARIABLE_RESET))
            {
                try
                {
                    // An unparsable stored value is swallowed by the catches below, and the
                    // counters and stored date are left as they are.
                    var lastResetDate =
                        DateTime.Parse(PlayerPrefs.GetString((VARIABLE_PREFIX + LAST_VARIABLE_RESET)), CultureInfo.InvariantCulture)
                        .Date;
                    // Compares calendar days in local time. Example: a reset stored at 23:50
                    // yesterday and a call at 00:05 today give different dates, so the counters
                    // reset.
                    if (lastResetDate != DateTime.Now.Date)
                    {
                        ResetCurrentVariables();
                        // A new date is stored only here and on first run, so it marks the day the
                        // counters were last cleared.
                        PlayerPrefs.SetString(VARIABLE_PREFIX + LAST_VARIABLE_RESET, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (ArgumentNullException) { }
                catch (FormatException) { }
            }
            else
            {
                PlayerPrefs.SetString(VARIABLE_PREFIX + LAST_VARIABLE_RESET, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void RestoreCurrentVariableState()
        {
            // Builds a fresh map, so counters for keys dropped from the new config leave memory
            // while their PlayerPrefs entries remain.
            Dictionary<string, object> newVariableState = new Dictionary<string, object>();
            foreach (string key in _originalVariableState.Keys)
            {
                if (PlayerPrefs.HasKey(VARIABLE_PREFIX + key))
                {
                    // Values are stored as boxed ints, which is what the (int) cast in
                    // GetCurrentVariableState expects.
                    newVariableState.Add(key, PlayerPrefs.GetInt(VARIABLE_PREFIX + key));
                }
            }
            _currentVariableState = newVariableState;
        }

        /// <summary>
        /// Replaces the counter map wholesale without touching PlayerPrefs.
        /// </summary>
        public void SetCurrentVariableState(Dictionary<string, object> value)
        {
            _currentVariableState = value;
        }

        private Dictionary<string, object> OriginalVariableState
        {
            set { _originalVariableState = value; }
        }

        public object GetOriginalVariableState(string key)
        {
            if (_originalVariableState.ContainsKey(key))
            {
                return _originalVariableState[key];
            }
            return null;
        }

        public bool OriginalVariableStateContains(string key)
        {
            return _originalVariableState.ContainsKey(key);
        }

        public int GetCurrentVariableState(string key)
        {
            // Unboxes with (int), so the stored object must be a boxed int; a missing key yields
            // 0.
            return CurrentVariableStateContains(key) ? (int) _currentVariableState[key] : DefaultCurrentCapState;
        }

        public bool CurrentVariableStateContains(string key)
        {
            return _currentVariableState.ContainsKey(key);
        }

        public void UpdateVariableState(string variableName, int value)
        {
            // Writes for keys absent from the config are ignored entirely.
            if (_originalVariableState.ContainsKey(variableName))
            {
                UpdateCurrentDictionaryState(variableName, value);
                // Calls the private two-argument overload, which sets one PlayerPrefs int and
                // saves. It does not call the public overload that replaces the config.
                PersistVariables(variableName, value);
            }
        }

        private void UpdateCurrentDictionaryState(string variableName, object value)
        {
            if (_currentVariableState.ContainsKey(variableName))
            {
                _currentVariableState[variableName] = value;
            }
            else
            {
                _currentVariableState.Add(variableName, value);
            }
        }

        private void PersistVariables(string variableName, int value)
        {
            PlayerPrefs.SetInt(VARIABLE_PREFIX + variableName, value);
            PlayerPrefs.Save();
        }

        private void ResetCurrentVariables()
        {
            // Deletes only the prefs for keys in the current config, so the stored reset date
            // survives.
            foreach (string variableName in _originalVariableState.Keys)
            {
                if (PlayerPrefs.HasKey(VARIABLE_PREFIX + variableName))
                {
                    PlayerPrefs.DeleteKey(VARIABLE_PREFIX + variableName);
                }
            }

            _currentVariableState.Clear();
        }
    }
}
