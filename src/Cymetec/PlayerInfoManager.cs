/*
 * Holds a player's age, birthday and gender taken from segment JSON, plus a location kept in
 * PlayerPrefs. UpdateAGL parses the JSON into the fields. GetAGL gathers those fields, the stored
 * coordinates and the birthday split into year, month and day into one dictionary. Fields the JSON
 * does not supply keep their earlier values, starting as 0 or empty.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cymetec_SimpleJSON;
using UnityEngine;

namespace Cymetec
{
    public class PlayerInfoManager
    {
        private const string PLAYERINFO_LATITUDE_KEY = "SP.PlayerInfo.Latitude";
        private const string PLAYERINFO_LONGITUDE_KEY = "SP.PlayerInfo.Longitude";

        private int age;
        private string birthday = string.Empty;
        private string gender = string.Empty;

        /// <summary>
        /// Read from PlayerPrefs on each access, so values written by SetLocation persist across
        /// sessions; 0 is returned when none is stored.
        /// </summary>
        public float Latitude { get { return PlayerPrefs.GetFloat(PLAYERINFO_LATITUDE_KEY, 0.0f); } }
        public float Longitude { get { return PlayerPrefs.GetFloat(PLAYERINFO_LONGITUDE_KEY, 0.0f); } }

        public void UpdateAGL(string segmentJson)
        {
            ParseUserSegmentJson(segmentJson);
        }

        public Dictionary<string, object> GetAGL()
        {
            Dictionary<string, object> agl = new Dictionary<string, object>();
            agl.Add("age", age);
            agl.Add("birthday", birthday);
            agl.Add("gender", gender);
            agl.Add("latitude", Latitude);
            agl.Add("longitude", Longitude);
            agl.Add("birthdayYear", GetBirthdayYear());
            agl.Add("birthdayMonth", GetBirthdayMonth());
            agl.Add("birthdayDay", GetBirthdayDay());
            return agl;
        }

        public void SetLocation(float latitude, float longitude)
        {
            PlayerPrefs.SetFloat(PLAYERINFO_LATITUDE_KEY, latitude);
            PlayerPrefs.SetFloat(PLAYERINFO_LONGITUDE_KEY, longitude);
        }

        public int GetBirthdayDay()
        {
            return GetBirthDayPart(2);
        }

        public int GetBirthdayMonth()
        {
            return GetBirthDayPart(1);
        }

        public int GetBirthdayYear()
        {
            return GetBirthDayPart(0);
        }

        /// <summary>
        /// Index 0, 1 and 2 select the first, second and third dash-separated part, so for
        /// "1990-07-15" index 1 gives 7. An empty birthday, no match or a non-numeric part gives 0.
        /// </summary>
        private int GetBirthDayPart(int index)
        {
            if (string.IsNullOrEmpty(birthday))
            {
                return 0;
            }
            string pattern = @"(\w*)-(\w*)-(\w*)";
            MatchCollection matches = Regex.Matches(birthday, pattern);
            // Only the first match is examined, since both branches return.
            foreach (Match match in matches)
            {
                int resultI = 0;
                if (int.TryParse(match.Groups[index + 1].Value,out resultI)){
                    return resultI;
                }
                return 0;
            }
            return 0;
        }

        private void ParseUserSegmentJson(string json)
        {
            try
            {
                // Any parse or access error falls into the empty catch, leaving the fields as they
                // were or partly updated if it stops midway.
                JSONNode nodes = JSON.Parse(json);

                // Each top-level child may carry segments.cymetec, and later children overwrite
                // fields set by earlier ones.
                foreach (JSONNode node in nodes.Childs)
                {
                    JSONNode segmentNode = node["segments"];
                    if (segmentNode != null)
                    {
                        JSONNode splSegmentNode = segmentNode["cymetec"];
                        if (splSegmentNode != null)
                        {
                            // A negative age is ignored and the previous value is kept.
                            if ((splSegmentNode["age"] != null) && (splSegmentNode["age"].AsInt >= 0))
                            {
                                age = splSegmentNode["age"].AsInt;
                            }
                            if (splSegmentNode["birthday"] != null)
                            {
                                birthday = splSegmentNode["birthday"].Value;
                            }
                            if (splSegmentNode["gender"] != null)
                            {
                                gender = splSegmentNode["gender"].Value;
                            }
                        }
                    }
                }

            }
            catch { }
        }
    }
}
