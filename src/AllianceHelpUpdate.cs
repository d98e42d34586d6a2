/*
 * Models a progress update to an alliance help request, carrying the new current and maximum
 * progress and the helping player's id. It is parsed from the same server keys as AllianceHelpChat
 * and compared on the base fields plus its own.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class AllianceHelpUpdate : ChatEntryInfo
{
    public AllianceHelpUpdate() : base()
    {
        this.Type = EType.AllianceHelpUpdate;
    }

    public string helperPlayerId;

    public int ProgressCurrent;
    public int ProgressMax;
    public string WrestlerId;

    /// <summary>
    /// Server times arrive in seconds and are scaled to milliseconds, and the token must be boxed
    /// as a long. Other base fields keep their constructor defaults and Type stays
    /// AllianceHelpUpdate.
    /// </summary>
    public override ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
    {
        Dictionary<string, object> dict = _dict;

        object timeTokenObject;
        if (dict.TryGetValue("timetoken", out timeTokenObject))
        {
            this.timeToken = (long)timeTokenObject;
        }

        this.UDID = TFUtils.LoadString(dict, "UserId", string.Empty);
        this.isUser = this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId;
        this.UserName = TFUtils.LoadString(dict, "playerName", string.Empty);

        // the server time is in seconds, we convert it to milliseconds.
        this.TimeOfSubmission = TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, "timeSubmission") * 1000L);
        this.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(this.TimeOfSubmission);

        this.WrestlerId = TFUtils.LoadString(dict, "wrestlerId", string.Empty);
        // Missing progress values default to 1, which gives 1 of 1.
        this.ProgressMax = TFUtils.LoadInt(dict, "progressMax", 1);
        this.ProgressCurrent = TFUtils.LoadInt(dict, "progressCurrent", 1);
        // Loaded without an explicit default, unlike the other string fields here.
        this.helperPlayerId = TFUtils.LoadString(dict, "helperPlayerId");

        return this;
    }

    public override bool Equals(object obj)
    {
        bool value = base.Equals(obj);

        if (value)
        {
            AllianceHelpUpdate other = (AllianceHelpUpdate)obj;

            return string.Equals(this.WrestlerId, other.WrestlerId) 
                && this.ProgressCurrent == other.ProgressCurrent
                && this.ProgressMax == other.ProgressMax
                && string.Equals(this.helperPlayerId, other.helperPlayerId);
        }
        return false;
    }
}
