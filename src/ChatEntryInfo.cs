/*
 * Holds one chat message and converts it between JSON and fields. Serialize writes it with JsonFx,
 * and every Deserialize overload funnels into the virtual dictionary overload, so a subclass
 * override runs whichever entry point is used. After the common fields are read, a Message
 * starting with "!!" is treated as a localization key and replaced by a localized template, with
 * its placeholders filled from the sender, TargetAlliance and optional CustomData. The remaining
 * helpers format how long ago the message was sent and hide the text of blocked senders, and
 * Equals decides when two entries count as the same.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using JsonFx.Json;
using MiniJSON;

/// <summary>
/// An object that encapsulates chat data.
/// </summary>
public class ChatEntryInfo
{
    #region Public Properties

    /// <summary>
    /// Left out of Serialize output; it is filled only by the Deserialize methods and
    /// DeserializeAndStripTimeToken.
    /// </summary>
    [JsonIgnore]
    public long timeToken { get; set; }

    public string UDID;
    public string UserName;

    // IGNORE ISUSER
    [JsonIgnore]
    public bool isUser;

    public string Message;

    public string TargetAlliance;
    public string TeamID;

    /// <summary>
    /// The initializers stamp a new entry with the current time. Each Deserialize in these classes
    /// overwrites both values.
    /// </summary>
    public DateTime TimeOfSubmission = TFUtils.ServerTimeUtc;
    public long TimestampSubmissionMS = TFUtils.EpochTimeMillis();

    /// <summary>
    /// Stays null rather than empty when absent, and Equals tells null apart from empty.
    /// </summary>
    public string portrait;

    public EType Type;
    public PolarityType Polarity;

    #endregion

    #region Constructor

    /// <summary>
    /// Every text field except portrait starts empty, and Type and Polarity start at their zero
    /// values, Chat and Neutral.
    /// </summary>
    public ChatEntryInfo() : base()
    {
        UDID = string.Empty;
        UserName = string.Empty;
        Message = string.Empty;
        TargetAlliance = string.Empty;
        TeamID = string.Empty;
        isUser = false;
    }

    #endregion

    #region Serialization/Deserialization

    /// <summary>
    /// Serializes this message into a string via JsonFX.
    /// </summary>
    /// <returns>The serialized message.</returns>
    public string Serialize()
    {
        // Members marked JsonIgnore are left out of the output.
        string json = JsonWriter.Serialize(this);

        return json;
    }

    /// <summary>
    /// Deserializes the given input into this instance. Expects a JSON-interpreted input.
    /// </summary>
    /// <param name="input">Deserialized JSON object.</param>
    public ChatEntryInfo Deserialize(object input)
    {
        // Throws InvalidCastException unless the input is a Dictionary<string, object>. The call
        // below is virtual, so a subclass override runs.
        Dictionary<string, object> dictionary = (Dictionary<string, object>) input;
        return Deserialize(dictionary);
    }

    /// <summary>
    /// Deserializes the given input into this instance. Expects a pre-JSON interpreted
    /// input as a string.
    /// </summary>
    /// <param name="input">Input.</param>
    public ChatEntryInfo Deserialize(string input)
    {
        // MiniJSON parses the text; a top-level array or scalar fails the cast below.
        object obj = Json.Deserialize(input);
        Dictionary<string, object> dictionary = (Dictionary<string, object>) obj;
        return Deserialize(dictionary);
    }

    /// <summary>
    /// Deserializes the given input into this instance. Expects a Dictionary input,
    /// so the object must already be deserialized via MiniJSON.
    /// </summary>
    /// <param name="_dict">Dict.</param>
    public virtual ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
    {
        Dictionary<string, object> dict = _dict;
        // The token may come boxed as a long, an int or a string of digits.
        object timeTokenObject = 0;
        if (dict.TryGetValue("timetoken", out timeTokenObject))
        {
            // A string that is not all digits throws FormatException here.
            this.timeToken = System.Convert.ToInt64(timeTokenObject);
        }
        this.UDID = TFUtils.LoadString(dict, "UDID", string.Empty);
        // isUser is true only when the sender id matches the signed-in player's id.
        this.isUser = this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId;
        this.UserName = TFUtils.LoadString(dict, "UserName", string.Empty);
        this.Message = (dict.ContainsKey("Message") && dict["Message"] != null) ? TFUtils.LoadString(dict, "Message", string.Empty) : string.Empty;
        this.TargetAlliance = TFUtils.LoadString(dict, "TargetAlliance", string.Empty);
        this.TeamID = TFUtils.LoadString(dict, "TeamID", string.Empty);

        // A missing timestamp defaults to 0 ms. TimeOfSubmission is always rebuilt from it, so the
        // two fields agree.
        this.TimestampSubmissionMS = TFUtils.LoadLong(dict, "TimestampSubmissionMS", 0);
        this.TimeOfSubmission = TFUtils.EpochTimeMillisToUTC(this.TimestampSubmissionMS);

        string typeString = TFUtils.LoadString(dict, "Type", "Chat");
        try {
            // Parses by member name and is case-sensitive, so "AllianceHelp" gives
            // EType.AllianceHelp. A missing key gives Chat, and an unknown name is caught and also
            // gives Chat. This overwrites any Type a subclass constructor set.
            this.Type = (EType) Enum.Parse(typeof(EType), typeString);
        } catch (Exception) {
            // fallback on chat type if exception occurs during parsing.
            this.Type = EType.Chat;
        }

        string polarityString = TFUtils.LoadString(dict, "Polarity", "Neutral");
        try {
            this.Polarity = (PolarityType) Enum.Parse(typeof(PolarityType), polarityString);
        } catch (Exception) {
            // fallback on neutral type if exception occurs during parsing
            this.Polarity = PolarityType.Neutral;
        }

        if (dict.ContainsKey("portrait") && dict["portrait"] != null) {
            this.portrait = TFUtils.LoadString(dict, "portrait", string.Empty);
        } else {
            this.portrait = null;
        }

        // Only a Message that starts with "!!" is treated as a system key. A "!!" key not listed
        // below is left as the raw key text.
        if (this.Message.IndexOf("!!") == 0)
        {
            // CustomData is optional; when it is missing, each branch falls back to "Recruit",
            // "member" or level 1.
            Dictionary<string, object> customData = TFUtils.TryLoadDict(dict, "CustomData");

            FactionPermissionData facPerm = null;

            // The created, level-up, joined and left messages take the faction name from
            // TargetAlliance, not from CustomData.
            if (this.Message == "!!FACTION_SYS_MES_CREATED")
            {
                string facName = this.TargetAlliance;
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_CREATED");
                this.Message = this.Message.Replace("<faction_name>", facName);
            }
            else if (this.Message == "!!FACTION_SYS_MES_PROMOTED")
            {
                string newRank = customData == null ? "Recruit" : TFUtils.LoadString(customData, "new_rank");
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_PROMOTED");
                
                // The raw rank key is looked up in the faction permission data. When it is found,
                // its localized Name replaces the key; otherwise the raw key is inserted as it is.
                facPerm = FactionPermissionsDataManager.Instance.GetData(newRank, true);
                if(facPerm != null)
                    newRank = LORNETIALocalization.Get(facPerm.Name);
                
                // <member_name> is this message's own sender (UserName), while <member_name_by>
                // comes from the CustomData "by" value.
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<role>", newRank);
                this.Message = this.Message.Replace("<member_name_by>", by);
            }
            else if (this.Message == "!!FACTION_SYS_MES_DEOMOTED")
            {
                string newRank = customData == null ? "Recruit" : TFUtils.LoadString(customData, "new_rank");
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");

                // Same lookup as the promotion branch; doing it before fetching the template does
                // not change the result.
                facPerm = FactionPermissionsDataManager.Instance.GetData(newRank, true);
                if(facPerm != null)
                    newRank = LORNETIALocalization.Get(facPerm.Name);

                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_DEOMOTED");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<role>", newRank);
                this.Message = this.Message.Replace("<member_name_by>", by);
            }
            else if (this.Message == "!!FACTION_SYS_MES_LEVELUP")
            {
                string facName = this.TargetAlliance;
                int level = customData == null ? 1 : TFUtils.LoadInt(customData, "faction_level");

                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_LEVELUP");
                this.Message = this.Message.Replace("<faction_name>", facName);
                // For example, faction_level 3 fills <faction_level> with "3".
                this.Message = this.Message.Replace("<faction_level>", level.ToString());
            }
            else if (this.Message == "!!FACTION_SYS_MES_ACCEPTED")
            {
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_ACCEPTED");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<member_name_by>", by);                
            }
            else if (this.Message == "!!FACTION_SYS_MES_REJECTED")
            {
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_REJECTED");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<member_name_by>", by);
            }
            else if (this.Message == "!!FACTION_SYS_MES_KICKED")
            {
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_KICKED");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<member_name_by>", by);
            }
            else if (this.Message == "!!FACTION_SYS_MES_JOINED")
            {
                string facName = this.TargetAlliance;
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_JOINED");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<faction_name>", facName);
            }
            else if (this.Message == "!!FACTION_SYS_MES_LEFT")
            {
                string facName = this.TargetAlliance;
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_LEFT");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<faction_name>", facName);
            }
            else if (this.Message == "!!FACTION_SYS_MES_TRANSFER")
            {
                string by = customData == null ? "member" : TFUtils.LoadString(customData, "by");
                this.Message = LORNETIALocalization.Get("!!FACTION_SYS_MES_TRANSFER");
                this.Message = this.Message.Replace("<member_name>", this.UserName);
                this.Message = this.Message.Replace("<member_name_by>", by);
            }
        }
        return this;
    }

    /// <summary>
    /// Deserializes the given dict and removes the "timetoken" param if exists.
    /// </summary>
    /// <returns>The and strip time token.</returns>
    /// <param name="_dict">Dict.</param>
    protected virtual Dictionary<string, object> DeserializeAndStripTimeToken(Dictionary<string, object> _dict)
    {
        // With PubNub version 2 or later, the outer timetoken is kept on this instance and the
        // inner "message" dictionary is returned in place of the wrapper. With an older version,
        // no "message" key, or a "message" value that is not a dictionary, the input is returned
        // unchanged.
        Dictionary<string, object> dict = _dict;

        // in pubnub version 2, messages are now wrapped into a new object, so we must extract it out.
        if(PubNubManagerManager.PUBNUBMANAGER_VERSION >= 2) {
            if(dict.ContainsKey("message")) {
                var message = dict["message"] as Dictionary<string, object>;
                if(message != null) {
                    if(dict.ContainsKey("timetoken")) {
                        // Only a boxed long or a string is read. Any other type leaves timeToken
                        // as it was, and so does a string that long.Parse rejects.
                        if(dict["timetoken"].GetType() == typeof(long)) {
                            this.timeToken = (long) dict["timetoken"];
                        }else if(dict["timetoken"].GetType() == typeof(string)) {
                            try {
                                this.timeToken = long.Parse(dict["timetoken"] as string);
                            }catch(Exception) {
                                // can't parse, just continue without a timetoken.
                            }
                        }
                    }
                    dict = message;
                }
            }
        }
        return dict;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Gets the time ago from the total passed minutes.
    /// </summary>
    /// <returns>The time ago.</returns>
    public static string GetTimeAgo(DateTime dateTime)
    {
        DateTime now = TFUtils.ServerTimeUtc;

        // DateTime.MinValue falls through to "0" plus the seconds-ago text.
        if(dateTime != DateTime.MinValue) {
            TimeSpan span = now - dateTime;

            // Any negative span, that is a time ahead of the server clock, is also under 60
            // seconds and shows as now.
            if(span.TotalSeconds < 60f) {
                return LORNETIALocalization.Get("!!CHAT_NOW");
            }

            int days = span.Days;
            int hours = span.Hours;
            int minutes = span.Minutes;
            int secs = span.Seconds;

            // Only the largest nonzero unit is shown. 1 day 3 hours gives "1" plus the singular
            // day text, 2 days gives the plural text, and 2 hours 10 minutes gives "2" plus the
            // hours text. Minutes and seconds use one key whatever the count.
            if(Math.Abs(days) >= 1) {
                return Math.Abs(days) <= 1 ? days + " " + LORNETIALocalization.Get("!!DAY_AGO") : days + " " + LORNETIALocalization.Get("!!DAYS_AGO");
            }else if(Math.Abs(hours) >= 1) {
                return Math.Abs(hours) <= 1 ? hours + " " + LORNETIALocalization.Get("!!HR_AGO") : hours + " " + LORNETIALocalization.Get("!!HRS_AGO");
            }else if(Math.Abs(minutes) >= 1) {
                return Math.Abs(minutes) != 1 ? minutes + " " + LORNETIALocalization.Get("!!MIN_AGO") : minutes + " " + LORNETIALocalization.Get("!!MIN_AGO");
            }else if(Math.Abs(secs) >= 0) {
                return Math.Abs(secs) != 1 ? secs + " " + LORNETIALocalization.Get("!!SEC_AGO") : secs + " " + LORNETIALocalization.Get("!!SEC_AGO");
            }
        }
        return 0 + " " + LORNETIALocalization.Get("!!SEC_AGO");
    }

    /// <summary>
    /// Gets the time ago. Convenience method.
    /// </summary>
    /// <returns>The time ago.</returns>
    public string GetTimeAgo()
    {
        // Uses TimeOfSubmission, which Deserialize derives from the millisecond timestamp.
        return GetTimeAgo(TimeOfSubmission);
    }

    /// <summary>
    /// Gets the message of this chat, but returns a special text corresponding to player
    /// blocking.
    /// </summary>
    /// <returns>The message with blocking.</returns>
    public string GetMessageWithPlayerBlocking()
    {
        // The block check uses UDID. Only the returned text changes; the stored Message is left as
        // it is.
        return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsUserBlocked(this.UDID) ? LORNETIALocalization.Get("!!MESSAGE_BLOCKED") : this.Message;
    }

    #endregion

    #region Equals & Operator Overrides

    /// <summary>
    /// Determines whether the specified <see cref="ChatEntryInfo"/> is equal to the current <see cref="ChatEntryInfo"/>.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="ChatEntryInfo"/>.</param>
    /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
    /// <see cref="ChatEntryInfo"/>; otherwise, <c>false</c>.</returns>
    public override bool Equals(object obj)
    {
        // base.GetType() returns the runtime type, so entries of different classes never compare
        // equal, even a ChatEntryInfo against a subclass with the same fields.
        if (obj == null || base.GetType() != obj.GetType ())
        {
            return false;
        }

        ChatEntryInfo other = (ChatEntryInfo) obj;

        // timeToken, isUser, Type and Polarity are not compared. Subclass overrides add their own
        // fields after this check passes.
        return string.Equals (this.UDID, other.UDID) 
            && string.Equals (this.UserName, other.UserName) 
            && string.Equals (this.Message, other.Message) 
            && string.Equals (this.TargetAlliance, other.TargetAlliance)
            && string.Equals (this.TeamID, other.TeamID)
            && string.Equals (this.portrait, other.portrait)
            && this.TimeOfSubmission.Equals (other.TimeOfSubmission)
            && this.TimestampSubmissionMS == other.TimestampSubmissionMS;
    }

    #endregion

    #region Enums

    /// <summary>
    /// Deserialize parses these by name, so renaming a member changes which incoming values match
    /// it. The values count up from 0 in declaration order, ending at AllianceHelpUpdate = 20.
    /// </summary>
    public enum EType
    {
        Chat = 0,
        AllianceHelp,
        AllianceHelpRemove,
        System,
        Request,
        RequestAccepted,
        RequestRejected,
        RequestRevoked,
        Management,
        MileStone_RosterSize,
        MileStone_PVE,
        MileStone_FC,
        FactionFeud_Chat,
        FactionFeud_Starting,
        FactionFeud_Started,
        FactionFeud_BrawlSummary,
        FactionFeud_Ending,
        FactionFeud_Ended,
        TrainerBuilds,
        TrainerBuilds_v2,
        AllianceHelpUpdate,
    }

    /// <summary>
    /// A missing or unparsable polarity deserializes as Neutral.
    /// </summary>
    public enum PolarityType
    {
        Neutral = 0,
        Positive,
        Negative,
    }

    #endregion
}
