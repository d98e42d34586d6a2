/*
 * Models a chat signal that the help request for a wrestler is gone. It is parsed from the same
 * server keys as AllianceHelpChat and compared on the shared base fields plus WrestlerId.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class AllianceHelpRemove : ChatEntryInfo
{
    public AllianceHelpRemove() : base()
    {
        this.Type = EType.AllianceHelpRemove;
    }

    public string WrestlerId;

    /// <summary>
    /// Does not call the base parser; it reads only the sender, the submission time and WrestlerId.
    /// The timetoken must be boxed as a long or the unbox throws.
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

        return this;
    }

    public override bool Equals(object obj)
    {
        bool value = base.Equals(obj);

        if (value)
        {
            AllianceHelpRemove other = (AllianceHelpRemove)obj;

            // Reached only after the base check passed, which already required matching runtime
            // types.
            return string.Equals(this.WrestlerId, other.WrestlerId);
        }
        return false;
    }
}
