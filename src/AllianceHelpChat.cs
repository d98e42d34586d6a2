/*
 * Models an alliance help request posted in chat. Deserialize fills it from a server dictionary
 * and scales server times from seconds to milliseconds. The progress and expiry fields then drive
 * IsExpired, IsActive, IsComplete and CanClick, and GetExpireTime turns the same state into a
 * status label. SelfClicked is set only on the client.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;
using JsonFx.Json;

/// <summary>
/// A chat entry that asks alliance members for help.
/// </summary>
public class AllianceHelpChat : ChatEntryInfo
{

    public AllianceHelpChat() : base()
    {
        this.Type = EType.AllianceHelp;
    }

    #region Serialized Variables

    public string WrestlerId;
    [JsonIgnore]
    public string WrestlerName;
    public int ProgressCurrent;
    public int ProgressMax;
    public DateTime TimeExpire;

    // this is strictly a client variable.
    [JsonIgnore]
    public bool SelfClicked;

    #endregion

    /// <summary>
    /// Replaces the base parser and reads this entry's own key names ("UserId", "playerName").
    /// Message, TargetAlliance, TeamID, Polarity and portrait keep their defaults, and Type stays
    /// AllianceHelp.
    /// </summary>
    public override ChatEntryInfo Deserialize(Dictionary<string, object> _dict)
    {
        Dictionary<string, object> dict = _dict;

        object timeTokenObject;
        if (dict.TryGetValue("timetoken", out timeTokenObject))
        {
            // The unbox needs the token to be boxed as a long; any other boxed type throws here,
            // unlike the Convert-based read in the base parser.
            this.timeToken = (long)timeTokenObject;
        }

        this.UDID = TFUtils.LoadString(dict, "UserId", string.Empty);
        this.isUser = this.UDID == Singleton<SessionManager>.Instance.theSession.ThePlayer.playerId;
        this.UserName = TFUtils.LoadString(dict, "playerName", string.Empty);

        // the server time is in seconds, we convert it to milliseconds.
        this.TimeOfSubmission = TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, "timeSubmission") * 1000L);
        this.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(this.TimeOfSubmission);

        this.WrestlerId = TFUtils.LoadString(dict, "wrestlerId", string.Empty);
        // When both progress values are missing they default to 1, so the entry reads as 1 of 1:
        // IsComplete is true and IsActive is false.
        this.ProgressMax = TFUtils.LoadInt(dict, "progressMax", 1);
        this.ProgressCurrent = TFUtils.LoadInt(dict, "progressCurrent", 1);

        // the server time is in seconds, we convert it to milliseconds.
        this.TimeExpire = TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, "timeExpire") * 1000L);

        return this;
    }

    public bool IsExpired
    {
        get
        {
            return TFUtils.ServerTimeUtc >= this.TimeExpire;
        }
    }

    public bool CanClick
    {
        get
        {
            return this.UDID != Singleton<SessionManager>.Instance.PlayerID && this.IsActive;
        }
    }

    public bool IsActive
    {
        get
        {
            return !SelfClicked && !IsExpired && this.ProgressCurrent < this.ProgressMax;
        }
    }

    public bool IsComplete
    {
        get
        {
            return this.ProgressCurrent >= this.ProgressMax;
        }
    }

    public string GetExpireTime()
    {
        // Completion is checked before expiry, so a filled request reads "Complete" even after its
        // expiry time.
        if (this.IsComplete)
        {
            return "Complete";
        }
        else if (this.IsExpired)
        {
            return "Expired";
        }

        DateTime targetTime = this.TimeExpire;
        DateTime curTime = TFUtils.ServerTimeUtc;
        // The clock is read again here. A span of less than one whole second, on either side of
        // zero, has Seconds 0 and gives "Expires in 0 Sec". Only a span at least a second past
        // expiry reaches the final "Expired" branch.
        TimeSpan span = targetTime - curTime;

        int days = span.Days;
        int hours = span.Hours;
        int minutes = span.Minutes;
        int secs = span.Seconds;

        string timeString = "Expires in ";
        // Only the largest nonzero unit is shown: 1 day 5 hours gives "Expires in 1 Day", 3 hours
        // 20 minutes gives "Expires in 3 Hrs", and half a second gives "Expires in 0 Sec".
        if (days >= 1)
        {
            timeString += Math.Abs(days) <= 1 ? days + " Day" : days + " Days";
        }
        else if (hours >= 1)
        {
            timeString += Math.Abs(hours) <= 1 ? hours + " Hrs" : hours + " Hrs";
        }
        else if (minutes >= 1)
        {
            timeString += Math.Abs(minutes) != 1 ? minutes + " Min" : minutes + " Min";
        }
        else if (secs >= 0)
        {
            timeString += Math.Abs(secs) != 1 ? secs + " Sec" : secs + " Sec";
        }
        else
        {
            return "Expired";
        }

        return timeString;
    }

    public override bool Equals(object obj)
    {
        bool value = base.Equals(obj);

        if (value)
        {
            // The base check already required the same runtime type. WrestlerName and SelfClicked
            // are not compared.
            AllianceHelpChat other = (AllianceHelpChat)obj;

            return string.Equals(this.WrestlerId, other.WrestlerId) 
                && this.ProgressMax == other.ProgressMax
                && this.ProgressCurrent == other.ProgressCurrent
                && this.TimeExpire == other.TimeExpire;
        }
        return false;
    }
}
