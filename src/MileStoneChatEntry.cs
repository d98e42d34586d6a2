/*
 * Models a milestone chat entry carrying ids, names, a score and a roster size, read from a server
 * dictionary by its own parser. The comma-separated id lists are kept both as raw strings, which
 * are serialized and compared, and as split arrays marked JsonIgnore.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class MileStoneChatEntry : ChatEntryInfo
{
    #region
    public string SSID;
    public string SSID_list;
    public string SSID_list_Player;
    public string TextureName;
    public string EventName;
    public string LevelName;
    public int Score;
    public int RosterSize;
    [JsonIgnore]
    public string[] SSIDs;
    [JsonIgnore]
    public string[] SSIDs_Player;
    #endregion

    public MileStoneChatEntry() : base()
    {
    }

    /// <summary>
    /// Replaces the base parser. It reads the base key names (UDID, UserName, Message,
    /// TargetAlliance, TimestampSubmissionMS, Type) but skips the "!!" system-message handling, and
    /// TeamID, Polarity and portrait keep their defaults. The timetoken must be boxed as a long.
    /// </summary>
    public override ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
    {
        Dictionary<string, object> dict = _dict;

        object timeTokenObject;
        if (dict.TryGetValue("timetoken", out timeTokenObject))
        {
            this.timeToken = (long)timeTokenObject;
        }

        this.UDID = TFUtils.LoadString(dict, "UDID", string.Empty);
        this.isUser = this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId;

        this.SSID = string.Empty;
        if (dict.ContainsKey("SSID") && dict["SSID"] != null)
        {
            // These are direct casts, so each of these values must really be a string or the cast
            // throws.
            SSID = (string)dict["SSID"];
        }

        this.SSID_list = string.Empty;
        if (dict.ContainsKey("SSID_list") && dict["SSID_list"] != null)
        {
            SSID_list = (string)dict["SSID_list"];
            // Splits on commas, so "a,b,c" gives three ids and an empty string gives one empty id.
            // The array stays null when the key is absent.
            SSIDs = SSID_list.Split(',');
        }

        this.SSID_list_Player = string.Empty;
        if (dict.ContainsKey("SSID_list_Player") && dict["SSID_list_Player"] != null)
        {
            SSID_list_Player = (string)dict["SSID_list_Player"];
            SSIDs_Player = SSID_list_Player.Split(',');
        }

        this.EventName = string.Empty;
        if (dict.ContainsKey("EventName") && dict["EventName"] != null)
        {
            EventName = (string)dict["EventName"];
        }

        this.LevelName = string.Empty;
        if (dict.ContainsKey("LevelName") && dict["LevelName"] != null)
        {
            LevelName = (string)dict["LevelName"];
        }

        this.RosterSize = 0;
        if (dict.ContainsKey("RosterSize") && dict["RosterSize"] != null)
        {
            // Convert.ToInt32 accepts a boxed long, a double or a numeric string, and a double is
            // rounded.
            RosterSize = Convert.ToInt32(dict["RosterSize"]);
        }

        this.Score = 0;
        if (dict.ContainsKey("Score") && dict["Score"] != null)
        {
            Score = Convert.ToInt32(dict["Score"]);
        }

        this.TextureName = string.Empty;
        if (dict.ContainsKey("TextureName") && dict["TextureName"] != null)
        {
            TextureName = (string)dict["TextureName"];
        }

        // Only overwritten when the key is present; otherwise the constructor's empty string
        // remains.
        if (dict.ContainsKey("UserName") && dict["UserName"] != null)
        {
            this.UserName = (string)dict["UserName"];
        }

        this.Message = (dict.ContainsKey("Message") && dict["Message"] != null) ? TFUtils.LoadString(dict, "Message", string.Empty) : string.Empty;
        this.TargetAlliance = TFUtils.LoadString(dict, "TargetAlliance", string.Empty);

        this.TimestampSubmissionMS = TFUtils.LoadLong(dict, "TimestampSubmissionMS", 0);
        this.TimeOfSubmission = TFUtils.EpochTimeMillisToUTC(this.TimestampSubmissionMS);
        // Defaults to Chat. A name that is present is parsed without a catch, so an unknown name
        // throws to the caller instead of falling back as the base parser does.
        this.Type = EType.Chat;
        string typeString = TFUtils.LoadString(dict, "Type", string.Empty);
        if (!String.IsNullOrEmpty(typeString))
        {
            this.Type = (EType)Enum.Parse(typeof(EType), typeString);
        }
        return this;
    }

    public override bool Equals(object obj)
    {
        bool value = base.Equals(obj);

        if (value)
        {
            MileStoneChatEntry other = (MileStoneChatEntry)obj;

            // SSIDs and SSIDs_Player are not compared; they follow from the list strings, which
            // are.
            return (this.SSID == other.SSID) && 
                (this.SSID_list == other.SSID_list) && 
                (this.SSID_list_Player == other.SSID_list_Player) && 
                (this.TextureName == other.TextureName) && 
                (this.EventName == other.EventName) && 
                (this.LevelName == other.LevelName) && 
                (this.Score == other.Score) && 
                (this.RosterSize == other.RosterSize);
        }
        return false;
    }
}
