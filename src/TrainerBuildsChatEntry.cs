/*
 * Chat entry that adds one SSID to the base message fields; the SSID is read first and the rest is
 * handed to the base parser.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class TrainerBuildsChatEntry : ChatEntryInfo
{
    #region
    public string SSID;
    #endregion

    public TrainerBuildsChatEntry() : base()
    {
    }

    public override ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
    {
        Dictionary<string, object> dict = _dict;

        this.SSID = string.Empty;
        if (dict.ContainsKey("SSID") && dict["SSID"] != null)
        {
            SSID = (string)dict["SSID"];
        }
        // The base parser sets Type from the "Type" key, defaulting to Chat, and applies the "!!"
        // system-message handling.
        base.Deserialize(_dict);
        return this;
    }

    public override bool Equals(object obj)
    {
        bool value = base.Equals(obj);

        if (value)
        {
            TrainerBuildsChatEntry other = (TrainerBuildsChatEntry)obj;

            return (this.SSID == other.SSID);
        }
        return false;
    }
}
