/*
 * Handlers in this part of ICMultiplayer turn alliance messages from the server into changes to
 * local alliance state. Each handler marked with CommMessageHandler receives the message type and
 * an enumerator over the payload fields. It reads those fields in a fixed order with Convert and
 * MoveNext. Most handlers first read GetMessageResponse(message).errorCode and parse the payload
 * only when it is zero. Successful handlers update Singleton<AllianceManager>, mostly its
 * PlayerAlliance and the per-member AllianceUserData records, and then raise the matching event if
 * a listener is attached, show a toast, or do both.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Multiplayer;
using MiniJSON;


public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
    /// <summary>
    /// Handles notice that a user withdrew an application. The payload is the alliance id followed
    /// by the applicant's user id.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRevokeAllianceApplicationReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // Current is read before any MoveNext, so the dispatcher must pass an enumerator already
        // positioned on the first payload field. List<object>.Enumerator is a struct passed by
        // value, so the MoveNext calls here advance only this handler's copy.
        string _allianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _fromUserId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        // Applications are tracked only for the player's own alliance, so a notice carrying any
        // other alliance id changes nothing.
        if (_allianceId == Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
        {
            Singleton<AllianceManager>.Instance.PlayerAlliance.PendingJoinUserIds.Remove(_fromUserId);
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRevokeAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The payload is the alliance id followed by a second field that this handler skips
        // without reading.
        string _allianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        dataEnumerator.MoveNext();

        // Pending invites are kept on the manager as alliance ids rather than on PlayerAlliance,
        // so the removal is not gated on which alliance the player belongs to.
        Singleton<AllianceManager>.Instance.PendingInviteAllianceIds.Remove(_allianceId);
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REVOKE_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessRevokeAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // On a nonzero error code the handler looks the code up in ErrorCodes and stops there,
        // with no payload read and no state changed. The later handlers that call
        // GetMessageResponse use the same pattern.
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload is the alliance id followed by the user whose invite was
            // withdrawn.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();


            string _targetedUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // The invited user is removed from InvitedUserIds only when the message concerns the
            // player's own alliance.
            if (_allianceId == Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.InvitedUserIds.Remove(_targetedUserId);
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessApproveAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The payload is the alliance id followed by the applicant who was approved.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();


            string _targetedUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();


            // Unlike the revoke handlers, this removal is not gated on _allianceId matching
            // PlayerAlliance.ID. The alliance id only reaches listeners through
            // AllianceApplicationApproved.
            AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;

            //Remove the target user from the pending list.
            alliance.PendingJoinUserIds.Remove(_targetedUserId);

            if (AllianceApplicationApproved != null)
            {
                AllianceApplicationApproved(_allianceId, _targetedUserId);
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPROVE_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessApproveAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The field order here is the inviter's user id first and the alliance id second, the
            // reverse of the neighbouring handlers.
            string _inviterUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // Joining one alliance withdraws every other outstanding application. For each pending
            // alliance id, a RevokeAllianceApplication request is built with the current session
            // and a null third argument, then executed immediately, all before the join below.
            IEnumerator<string> pendingApplicationEnumerator = Singleton<AllianceManager>.Instance.GetPendingApplicationEnumerator();
            while (pendingApplicationEnumerator.MoveNext())
            {
                string allianceIdToRevoke = pendingApplicationEnumerator.Current;
                IResult result = Multiplayer.Multiplayer.RevokeAllianceApplication(Singleton<SessionManager>.Instance.theSession, allianceIdToRevoke, null);
                result.Execute();
            }
            // The toast appears only when DevFactionV2_Active is set. Its <faction_name>
            // placeholder is filled with _allianceId, because no alliance name is present in this
            // payload.
            bool devFactionV2_Active = Singleton<UIManager>.Instance.DevFactionV2_Active;
            if (devFactionV2_Active)
            {
                string katakanaString = LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_ACCEPTED");
                katakanaString = katakanaString.Replace("<faction_name>", _allianceId);
                ToastController.ShowSimpleText(katakanaString, "whiplash://dat.Action.alliance");
            }


            // JoinAlliance is called with 0.0 as its third argument. It runs before the "Join"
            // analytics event and the AllianceJoinAccepted event, so listeners are notified only
            // after it returns.
            JoinAlliance(_inviterUserId, _allianceId, 0.0);

            Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataV2("Join", null, null);

            if (AllianceJoinAccepted != null)
            {
                AllianceJoinAccepted(_inviterUserId, _allianceId);
            }
        }
    }


    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_SENT })]
    protected void ProcessRejectAllianceInviteSent(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The payload is the rejecting alliance's id, then a field skipped unread, then the
            // rejected user's id.
            string _userAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            dataEnumerator.MoveNext();
            string _userId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // If we are the alliance who's rejecting, our alliance will be in the _userAllianceId
            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _userAllianceId)
            {
                AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;

                // "Remove" the rejected user from the pending list
                if (alliance.PendingJoinUserIds.Contains(_userId))
                {
                    alliance.PendingJoinUserIds.Remove(_userId);
                }

                // AllianceJoinRejected fires only on the client whose own alliance did the
                // rejecting.
                if (null != AllianceJoinRejected)
                {
                    AllianceJoinRejected(_userId);
                }
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REJECT_INVITE_TO_ALLIANCE_RECEIVED })]
    protected void ProcessRejectAllianceInviteReceived(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The payload has six fields in this order: the user's alliance id, the alliance id, the
        // alliance name, the user id, a JSON array of pending application ids, and a reason.
        string _userAllianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _allianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _allianceName = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _userId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string loadedPendingApplicationString = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _reason = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        List<string> _apps = new List<string>();
        // Each element of the JSON array is cast to string, so any element that is not a string
        // throws InvalidCastException and the handler stops before SetPendingApplications is
        // called.
        List<object> apps = (List<object>)MiniJSON.Json.Deserialize(loadedPendingApplicationString);
        if (apps.Count > 0)
        {
            for (int i = 0; i < apps.Count; i++)
            {
                _apps.Add((string)apps[i]);
            }

        }
        // The rebuilt list is handed to SetPendingApplications in a single call. An empty JSON
        // array still produces that call, with an empty list.
        Singleton<AllianceManager>.Instance.SetPendingApplications(_apps);
        // Of the six fields read, only _allianceName feeds this toast, where it replaces the
        // <faction_name> placeholder in the localized text.
        ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FACTION_JOIN_REQUEST_REJECTED").Replace("<faction_name>", _allianceName), null);

    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_ALLIANCE_MEMBER })]
    protected void ProcessAddAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The payload has five fields in this order: alliance id, user id, display name, avatar,
        // and the alliance's power as an integer.
        string _varAllianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _userId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _name = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _avatar = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        int _power = -1;

        _power = Convert.ToInt32(dataEnumerator.Current);
        dataEnumerator.MoveNext();


        if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId)
        {
            // The Contains guard keeps MemberCount in step with MemberIds. A repeated add notice
            // for the same user changes neither of them.
            if (!Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds.Contains(_userId))
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.MemberCount += 1;
                Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds.Add(_userId);
            }
            AllianceUserData _data = null;
            // The new record carries only the name, id and avatar, with its remaining numeric
            // arguments set to zero. The power value from the payload goes to the alliance, not to
            // this member.
            _data = new AllianceUserData(_name, _userId, _avatar, 0, 0, 0, 0);

            // Power is copied to the alliance only when hasRealAllianceName returns true, and the
            // removal handler below applies the same condition.
            if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.Power = _power;
            }
            // Setting the timestamp to default(DateTime) puts it at DateTime.MinValue, earlier
            // than any real update time.
            Singleton<ICMultiplayer>.Instance.PlayerFactionLastUpdatedTime = default(DateTime);
            Singleton<AllianceManager>.Instance.AddAllianceUserDataIfNotExist(_data);

            // The event fires even when the user was already in MemberIds. It carries the freshly
            // built record, not any record already held by the manager.
            if (OnAllianceMemberJoined != null)
            {
                OnAllianceMemberJoined(_data);
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REMOVE_ALLIANCE_MEMBER })]
    protected void ProcessRemoveAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The payload has five fields in this order: alliance id, name, user id, kick flag, and
        // power. Here the name comes before the user id, the reverse of the add message.
        string _varAllianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _name = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _userId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        bool _kick = Convert.ToBoolean(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        int _power = Convert.ToInt32(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        // The power update is applied only when the removal is for the player's alliance and that
        // alliance has a real name.
        if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId && Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
        {
            Singleton<AllianceManager>.Instance.PlayerAlliance.Power = _power;
        }

        // This block handles other members leaving the player's alliance: the count drops by one,
        // the id and the AllianceUserData record are removed, and OnAllianceMemberRemoved reports
        // whether it was a kick. The local player's own id is excluded here and handled below.
        if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId && Singleton<SessionManager>.Instance.PlayerID != _userId)
        {
            Singleton<AllianceManager>.Instance.PlayerAlliance.MemberCount -= 1;
            Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds.Remove(_userId);
            Singleton<AllianceManager>.Instance.RemoveAllianceUserData(_userId);

            if (OnAllianceMemberRemoved != null)
            {
                OnAllianceMemberRemoved(_varAllianceId, _userId, _kick);
            }
        }

        // When the removed user is the local player, only a kick triggers LeaveAlliance(true). A
        // non-kick removal of the local player changes nothing in this handler.
        if (Singleton<SessionManager>.Instance.PlayerID == _userId)
        {
            // If we have been kicked, leave the alliance
            if (_kick)
            {
                LeaveAlliance(_kick);
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.KICK_ALLIANCE_MEMBER })]
    protected void ProcessKickAllianceMember(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload is the alliance id, the target's alliance id and the target
            // user id, in that order.
            string _varAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _varUserAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _targetUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();


            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId)
            {
            }
        }
    }

    /// <summary>
    /// This method has no CommMessageHandler attribute, unlike the handlers around it. On success
    /// it reads the alliance id, the user's alliance id and the blocked user's id.
    /// </summary>
    protected void ProcessAllianceBlockUser(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            string _varAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _varUserAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _blockedUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId)
            {
                AllianceUserData _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_blockedUserId);
                Singleton<AllianceManager>.Instance.PlayerAlliance.BlockedUserIds.Add(_blockedUserId);
                //blocking does not remove a player from a faction so we do not remove them from the list in the backend since a player can belong to only a faction
            }
        }
    }

    /// <summary>
    /// This method also has no CommMessageHandler attribute. Its payload layout matches the block
    /// method above, and it removes the id from BlockedUserIds instead of adding it.
    /// </summary>
    protected void ProcessAllianceUnblockUser(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            string _varAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _varUserAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _blockedUserId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId)
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.BlockedUserIds.Remove(_blockedUserId);
            }
        }
    }

    /// <summary>
    /// The handler is bound to two message types. For either one, the single payload field is
    /// treated as an alliance id and added to the manager's BlockedAllianceIds.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.BLOCK_ALLIANCE_USER, ICMPMessageType.BLOCK_ALLIANCE })]
    protected void ProcessBlockAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string _blockedAllianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        Singleton<AllianceManager>.Instance.BlockedAllianceIds.Add(_blockedAllianceId);
    }

    /// <summary>
    /// This is the counterpart of ProcessBlockAlliance for the two unblock message types. It
    /// removes the single alliance-id field from BlockedAllianceIds.
    /// </summary>
    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UNBLOCK_ALLIANCE_USER, ICMPMessageType.UNBLOCK_ALLIANCE })]
    protected void ProcessUnblockAlliance(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string _blockedAllianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        Singleton<AllianceManager>.Instance.BlockedAllianceIds.Remove(_blockedAllianceId);
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UPDATE_FACTION_PARAMETER })]
    protected void ProcessUpdateFactionParameter(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;

        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The payload has five fields: alliance id, feud tokens, XP, level and XP to next
            // level. _feudTokens is consumed to keep the later fields aligned, but only XP, level
            // and XP-to-next are stored.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _feudTokens = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _level_XP = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _level = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _level_XPtoNext = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            // HasInstance is checked before the manager is used, so this handler does nothing when
            // no AllianceManager exists, whereas most other handlers here go straight to Instance.
            if (Singleton<AllianceManager>.HasInstance)
            {
                AllianceData data = Singleton<AllianceManager>.Instance.PlayerAlliance;
                if (data != null && data.ID == _allianceId)
                {

                    // The level is captured before it is overwritten so that a rise can be
                    // detected. For example, going from 3 to 4 triggers the "level_up" analytics
                    // event and the toast, while 4 to 4, or any drop, triggers neither.
                    int lastLevel = data.Level;
                    data.XP = _level_XP;
                    data.Level = _level;
                    data.XPtoNext = _level_XPtoNext;

                    if (lastLevel < _level)
                    {
                        Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataV2("level_up", null, null);
                        ToastController.ShowSimpleText("!!FACTION_LEVELED_UP", "whiplash://dat.Action.alliance");
                    }
                }

                // AllianceDataUpdated fires whenever the manager exists, even when PlayerAlliance
                // is null or its id does not match the message.
                if (AllianceDataUpdated != null)
                {
                    AllianceDataUpdated();
                }
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UPDATE_ALLIANCE_DATA })]
    protected void ProcessUpdateAllianceData(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;

        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The payload holds one alliance id, one property name and that property's value as a
            // string. Only a "power" message carries more fields after these.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _property = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _value = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {
                // Each message updates exactly one property. String properties are assigned only
                // when the value differs from the current one. A property name not listed here
                // updates nothing, but AllianceDataUpdated still fires below.
                if (_property == "language" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Language)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Language = _value;
                }
                else if (_property == "symbol" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Symbol)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Symbol = _value;
                }
                else if (_property == "color" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Color)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Color = _value;
                }
                else if (_property == "headline" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Headline)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Headline = _value;
                }
                else if (_property == "description" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Description)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Description = _value;
                }
                else if (_property == "recruitment_status" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.RecruitmentStatus)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.RecruitmentStatus = _value;
                }
                else if (_property == "name" && _value != Singleton<AllianceManager>.Instance.PlayerAlliance.Name)
                {
                    Singleton<AllianceManager>.Instance.PlayerAlliance.Name = _value;
                }
                else if (_property == "influence")
                {
                    // Convert.ToInt64 throws FormatException if the value is not numeric, which
                    // aborts the handler before AllianceDataUpdated is raised.
                    Int64 value = Convert.ToInt64(_value);

                    if (value != Singleton<AllianceManager>.Instance.PlayerAlliance.TotalInfluence)
                    {
                        Singleton<AllianceManager>.Instance.PlayerAlliance.TotalInfluence = value;
                    }
                }
                else if (_property == "syndicate_faction_feud_trophy")
                {
                    // Unlike the other properties, the trophy value is assigned without comparing
                    // it to the current one.
                    Singleton<AllianceManager>.Instance.PlayerAlliance.FactionFeudTrophy = _value;
                }
                else if (_property == "power")
                {
                    int value = Convert.ToInt32(_value);

                    if (value != (int)Singleton<AllianceManager>.Instance.PlayerAlliance.Power)
                    {
                        Singleton<AllianceManager>.Instance.PlayerAlliance.Power = value;
                    }

                    // After the value, a "power" message carries pairs of member id and member
                    // power. These pairs are used to update each member's PlayerPower and to
                    // rebuild the member list.
                    List<string> _users = new List<string>();
                    // Current is now the field after the value, which is the first member id. If
                    // the payload has already ended, Convert.ToString of a null object returns
                    // string.Empty rather than null, so the loop still runs once; both MoveNext
                    // calls return false and it exits with _users empty.
                    string attr = Convert.ToString(dataEnumerator.Current);
                    while (attr != null)
                    {

                        // For example, with remaining fields "u1", 120, "u2", 95: u1 gets power
                        // 120, the id "u2" is read, u2 gets power 95, and then MoveNext fails,
                        // attr stays null and the loop ends. The result is _users = [u1, u2].
                        if (dataEnumerator.MoveNext())
                        {
                            value = Convert.ToInt32(dataEnumerator.Current);
                            // An id with no local AllianceUserData record is skipped: its power is
                            // not stored and the id is left out of _users.
                            AllianceUserData _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(attr);
                            if (_aud != null)
                            {
                                _aud.PlayerPower = value;
                                _users.Add(attr);
                            }
                        }
                        attr = null;

                        // Save off id
                        if (dataEnumerator.MoveNext())
                        {
                            attr = Convert.ToString(dataEnumerator.Current);
                        }
                    }

                    // MemberIds is replaced, and MemberCount reset, only when at least one listed
                    // member was known locally. The new list keeps payload order and contains only
                    // the known members.
                    if (_users.Count > 0)
                    {
                        Singleton<AllianceManager>.Instance.PlayerAlliance.MemberIds = _users;
                        Singleton<AllianceManager>.Instance.PlayerAlliance.MemberCount = _users.Count;
                    }

                }

                // This event fires for every property message about the player's alliance,
                // including property names that matched no branch.
                if (AllianceDataUpdated != null)
                {
                    AllianceDataUpdated();
                }
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.TRANSFER_LEADERSHIP })]
    protected void ProcessTransferOwnership(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // The payload is the alliance id, the outgoing leader's user id, and the new owner's
            // user id, in that order.
            string _varAllianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _userId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _newOwner = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _varAllianceId)
            {
                // Owner is assigned before either branch runs, so it changes even when neither
                // member has a local AllianceUserData record.
                Singleton<AllianceManager>.Instance.PlayerAlliance.Owner = _newOwner;

                string RecieverName = string.Empty;
                AllianceUserData _aud = null;


                if (Singleton<UIManager>.Instance.DevFactionV2_Active)
                {
                    //the role for the new owner
                    string newRole = FactionPermissionsDataManager.Instance.GetHighestRole();

                    // In the V2 path, the new owner gets the highest role from
                    // FactionPermissionsDataManager, and their Rank is derived from that role with
                    // RoleToRank.
                    _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_newOwner);
                    if (_aud != null)
                    {
                        _aud.Role = newRole;
                        _aud.Rank = AllianceUserData.RoleToRank(_aud.Role);
                        RecieverName = _aud.Name;
                    }

                    _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_userId);
                    if (_aud != null)
                    {
                        // The outgoing leader's role comes from GetTargetRole, called with the new
                        // owner's role and -1. If that returns null, the role falls back to
                        // "Recruit". In both cases Rank is recomputed from the role.
                        FactionPermissionData leaderTargetRoleData = FactionPermissionsDataManager.Instance.GetTargetRole(newRole, -1);
                        string newRoleForLeader = "Recruit";

                        if (leaderTargetRoleData != null)
                        {
                            newRoleForLeader = leaderTargetRoleData.ID;
                        }

                        _aud.Role = newRoleForLeader;
                        _aud.Rank = AllianceUserData.RoleToRank(_aud.Role);
                    }

                }
                else //old backend
                {
                    // The older path sets fixed rank numbers only and leaves each member's Role
                    // unchanged.
                    _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_userId);
                    if (_aud != null)
                    {
                        _aud.Rank = 4;// CO_LEADER_RANK
                    }

                    _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_newOwner);
                    if (_aud != null)
                    {
                        _aud.Rank = 5;// LEADER_RANK
                        RecieverName = _aud.Name;
                    }
                }

                if (RecieverName == string.Empty)
                {

                }

                // OnLeadershipChanged receives the outgoing leader and then the new owner. It
                // fires even when neither member was found locally.
                if (OnLeadershipChanged != null)
                {
                    OnLeadershipChanged(_userId, _newOwner);
                }


            }
        }
    }

    /// <summary>
    /// Compares a proposed rank with the rank still stored on the record, so it must be called
    /// before Rank is overwritten. An equal rank returns at once. Higher and lower ranks take
    /// separate branches, and each branch is split again on whether the record belongs to the local
    /// player.
    /// </summary>
    private void ShowRankChangeNotification(AllianceUserData synUserData, int newRank)
    {
        if (newRank == synUserData.Rank)
        {
            return;
        }

        if (newRank > synUserData.Rank)
        {
            if (Singleton<SessionManager>.Instance.PlayerID == synUserData.Id)
            {

            }
        }
        else
        {
            if (Singleton<SessionManager>.Instance.PlayerID == synUserData.Id)
            {

            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.SET_MEMBER_RANK })]
    protected void ProcessSetMemberRank(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);

            // On failure the error code is mapped to an AllianceProcessResult and reported through
            // OnRankChangeAttemptFinished. The success path does not raise this event.
            AllianceProcessResult factionErrorCode = GetfactionErrorCode(errorCode);

            if (OnRankChangeAttemptFinished != null)
            {
                OnRankChangeAttemptFinished(factionErrorCode);
            }
        }
        else
        {
            // The payload is the target user id followed by one field that holds either a numeric
            // rank or a role name.
            string _target_user_id = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            int _new_rank = -1;
            string _new_role = "None";
            // The second field is first tried as a number. If Convert.ToInt32 throws, for example
            // FormatException on a non-numeric string, the catch block reads the same field as a
            // role name instead. A field of 3 gives rank 3 with role "None", while a role string
            // gives rank -1 with that role.
            try
            {
                _new_rank = Convert.ToInt32(dataEnumerator.Current);

            }
            catch (Exception)
            {
                _new_role = Convert.ToString(dataEnumerator.Current);
            }
            dataEnumerator.MoveNext();

            OverwriteUserRole(_target_user_id, _new_role, _new_rank);
        }
    }
    private void OverwriteUserRole(string _target_user_id, string _new_role, int _new_rank)
    {
        // The flag defaults to false when no UIManager exists, so the rank-based path is used.
        bool isNewamnagmentSystem = false;
        if (Singleton<UIManager>.HasInstance)
        {
            // we care about role not anymore we are only forced to support new mamagment system
            isNewamnagmentSystem = Singleton<UIManager>.Instance.DevFactionV2_Active;
        }
        // If the target user has no local record, nothing is changed and no event fires.
        AllianceUserData _aud = Singleton<AllianceManager>.Instance.GetAllianceUserData(_target_user_id);
        if (_aud != null)
        {
            // The old role and rank are captured before the overwrite, because both change events
            // report them.
            string old_role = _aud.Role;
            int oldRank = _aud.Rank;

            //This is to maintain the old notification system
            ShowRankChangeNotification(_aud, _new_rank);

            // ShowRankChangeNotification has already run with _new_rank, which is -1 when the
            // payload carried a role. On the V2 path the role is the source of truth and the rank
            // is derived from it; a numeric payload therefore stores the role "None". Both change
            // events fire on this path.
            if (isNewamnagmentSystem)
            {
                _aud.Role = _new_role;
                _aud.Rank = AllianceUserData.RoleToRank(_aud.Role);
                if (OnUserRoleChange != null)
                {
                    OnUserRoleChange(_aud, old_role);
                }
                if (OnUserRankChanged != null)
                {
                    OnUserRankChanged(_aud, oldRank);
                }
            }
            else
            {
                // On the older path the rank is the source of truth and the role is derived from
                // it with RankToRole. Only OnUserRankChanged fires here.
                _aud.Rank = _new_rank;
                _aud.Role = AllianceUserData.RankToRole(_aud.Rank);
                if (OnUserRankChanged != null)
                {
                    OnUserRankChanged(_aud, oldRank);
                }
            }
        }

    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.APPLICANT_USER_DATA })]
    protected void ProcessAllianceApplicants(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The single payload field is a JSON array of dictionaries, one per applicant.
        string _listOfUserAllianceData = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        string _allianceName = string.Empty;
        int _count = 0;

        List<object> dictionaryObjects = (List<object>)Json.Deserialize(_listOfUserAllianceData);
        // Each dictionary is loaded into a new AllianceUserData through LoadFromDict and then
        // added with AddAllianceUserData, not the IfNotExist variant used when a member joins.
        foreach (object _uad in dictionaryObjects)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)_uad;
            AllianceUserData _userData = new AllianceUserData(string.Empty, string.Empty, 1, 0, 0, 0, 0);
            _userData.LoadFromDict(dict);
            _allianceName = _userData.Name;
            _count++;
            Singleton<AllianceManager>.Instance.AddAllianceUserData(_userData);
        }
        // The toast is shown once per message, even if the array is empty.
        string toast = "!!FACTION_JOIN_REQUEST_RECEIVED";
        ToastController.ShowSimpleText(toast, "whiplash://dat.Action.alliance");
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_PLAYERS_MATCHING_NAME })]
    protected void ProcessPlayersMatchingName(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string listOfUserAllianceData = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        // InviteeUserData is replaced with a new list before parsing, so earlier search results
        // are dropped. An empty JSON array leaves it empty.
        Singleton<AllianceManager>.Instance.InviteeUserData = new List<AllianceUserData>();
        List<object> dictionaryObjects = (List<object>)Json.Deserialize(listOfUserAllianceData);
        foreach (object _uad in dictionaryObjects)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)_uad;
            AllianceUserData _userData = new AllianceUserData(string.Empty, string.Empty, 1, 0, 0, 0, 0);
            _userData.LoadFromDict(dict);

            Singleton<AllianceManager>.Instance.InviteeUserData.Add(_userData);
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UPDATE_ALLIANCE_FUNDS })]
    protected void ProcessUpdateAllianceFunds(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        // The first payload field is skipped, and the funds value is read from the second field.
        dataEnumerator.MoveNext();

        decimal _funds = Convert.ToDecimal(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        // Funds is stored as a float, which holds only about seven significant digits. For
        // example, a value of 123456789 is stored as 123456792. The update is applied to
        // PlayerAlliance without checking any alliance id.
        Singleton<AllianceManager>.Instance.PlayerAlliance.Funds = (float)_funds;
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_ALLIANCE_STORE_ITEM })]
    protected void ProcessAddAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload is the alliance id, the item caption and the cost.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _itemCaption = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _cost = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {


            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.REMOVE_ALLIANCE_STORE_ITEM })]
    protected void ProcessRemoveAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload has the same three fields as the add-item message: alliance
            // id, item caption, cost.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _itemCaption = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _cost = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {


            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.UP_VOTE_ALLIANCE_CATALOG_ITEM })]
    protected void ProcessUpVoteAllianceCatalogItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload is the alliance id, the item caption and the id of the voting
            // user.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _itemCaption = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _userId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.DOWN_VOTE_ALLIANCE_CATALOG_ITEM })]
    protected void ProcessDownVoteAllianceCatalogItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload has the same three fields as the up-vote message: alliance
            // id, item caption, voting user id.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _itemCaption = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _userId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {
            }
        }
    }

    [CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.BUY_ALLIANCE_STORE_ITEM })]
    protected void ProcessBuyAllianceStoreItem(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
        if (errorCode != 0)
        {
            string error = string.Empty;
            ErrorCodes.TryGetValue(errorCode, out error);
        }
        else
        {
            // On success the payload is the alliance id, the item caption and the cost.
            string _allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            string _itemCaption = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            int _cost = Convert.ToInt32(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == _allianceId)
            {
            }
        }
    }

    /// <summary>
    /// This method has no CommMessageHandler attribute. It reads a single string field and advances
    /// past it.
    /// </summary>
    protected void ProcessHelpData(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
    {
        string _helpList = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
    }
}
