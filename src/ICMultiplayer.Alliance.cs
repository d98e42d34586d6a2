/*
 * Applies server replies about the player's own alliance and about other alliances to the
 * AllianceManager singleton. Each handler is tagged with the message types it serves, checks the
 * reply's error code, then reads fields from the data enumerator in a fixed order that must match
 * the server payload. Successful create, join and accept replies subscribe chat channels through
 * JoinAlliance, and matching disband or leave replies go through LeaveAlliance, which
 * unsubscribes, resets state and clears analytics properties. Results reach listeners through
 * events whose accessors forward to private delegate fields, and through the bca delegate, which
 * receives an AllianceProcessResult. The enumerator is a struct passed by value, so each handler
 * advances only its own copy.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region ICMultiplayer Alliance Messaging System

///
/// ICMultiplayer -  Network multiplayer communication for batched responses.
///

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
    /// <summary>
    /// Outcome passed to the bca delegate by the create, join and apply handlers. The join and
    /// apply handlers take their error values from GetfactionErrorCode. Error is the first member,
    /// so it is also the default value; reordering members changes their integer values.
    /// </summary>
    public enum AllianceProcessResult
    {
        Error,
        SuccessCreate,
        SuccessJoin,
        SuccessRequestJoin,
        SuccessPlayerFactionInfo,
        SuccessMessageFactionWar,
        SuccessJoinAlliance,
        ErrorCreateAlreadyExists,
        SuccessForfeitMatchup,
        ErrorRequestJoin,
        ErrorFactionIsRequestOnly,
        ErrorFactionIsFull,
        ErrorPermissionDenyed,
        ErrorFactionRankFull
    }

    /// <summary>
    /// Every event in this file forwards add and remove to a private delegate field, so handlers
    /// raise an event by invoking that field after a null check, as LeaveAlliance does with bcj.
    /// </summary>
    public event Action<AllianceUserData, string> onProcessSetMemberRankV2
    {
        add { bcd += value; }
        remove { bcd -= value; }
    }

    public event Action<string> onProcessAllianceApplicationReceived
    {
        add { bce += value; }
        remove { bce -= value; }
    }

    public event Action<string, string> onProcessApproveAllianceInviteSent
    {
        add { bcf += value; }
        remove { bcf -= value; }
    }

    public event Action<string> onProcessRejectAllianceInviteSent
    {
        add { bcg += value; }
        remove { bcg -= value; }
    }

    public event Action<string, string> onProcessAllianceJoinRequestAccepted
    {
        add { bch += value; }
        remove { bch -= value; }
    }

    public event Action<AllianceUserData> onProcessAddAllianceMember
    {
        add { bci += value; }
        remove { bci -= value; }
    }

    /// <summary>
    /// Raised by LeaveAlliance with the alliance ID, the session player ID and whether the player
    /// was kicked.
    /// </summary>
    public event Action<string, string, bool> onProcessRemoveAllianceMember
    {
        add { bcj += value; }
        remove { bcj -= value; }
    }

    public event Action<string, string> onProcessTransferOwnership
    {
        add { bck += value; }
        remove { bck -= value; }
    }

    /// <summary>
    /// Listeners receive null rather than an empty list when the reply is the literal "[]".
    /// </summary>
    public event Action<List<AllianceData>> onProcessOtherAlliances
    {
        add { bcl += value; }
        remove { bcl -= value; }
    }

    /// <summary>
    /// Listeners receive null when the reply parses to null or to an empty list.
    /// </summary>
    public event Action<List<AllianceData>> onProcessOpenAlliances
    {
        add { bcm += value; }
        remove { bcm -= value; }
    }

    /// <summary>
    /// Payload order on success: faction ID, role or legacy rank, display name, then three JSON
    /// lists of blocked, pending-apply and pending-invite IDs. An error reply changes no alliance
    /// state.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.UPDATE_PLAYER_ALLIANCE_DATA)]
    protected void ProcessUpdatePlayerAllianceData(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;
        bool promoteDemote = false;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            // Each field is read from Current before MoveNext, so the enumerator must arrive
            // positioned on the first field.
            var factionId =              Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            // Kept as object because the server may send either a role string or a legacy integer
            // rank; the branches below test its type.
            var factionRank =     dataEnumerator.Current;
            dataEnumerator.MoveNext();
            var allianceDisplayName =    Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            var blocked_syndicate_ids =  Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
            var pending_apply_syndicate_ids =Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var pending_invite_syndicate_ids =  Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            //if we are updating our alliance now we need to preserve the previous data for the "Transfer Ownership" analytics
            Singleton<AllianceManager>.Instance.PreUpdateAllianceDataForAnalytics = Singleton<AllianceManager>.Instance.PlayerAlliance.Clone();

            // A blank or whitespace-only ID means no alliance: only the name is cleared and the
            // old ID is left in place.
            if (string.IsNullOrEmpty(factionId.Trim()))
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.Name = string.Empty;
            }
            else
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.ID = factionId;
                Singleton<AllianceManager>.Instance.PlayerAlliance.Name = allianceDisplayName;
            }

            // The lookup uses the session player ID, while OverwriteUserRole below is given the
            // saved player data ID.
            var allianceUserData = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);

            string role = string.Empty;
            int rank = -1;

            // Nothing below runs when the player has no alliance user entry; an integer rank
            // skips the role change notice but still updates the rank and lists.
            if (allianceUserData != null)
            {
                // the new thing string Role
                role = factionRank as string ?? string.Empty;
                // Only a non-empty role that differs from the stored role can produce a promotion
                // or demotion.
                if (!string.IsNullOrEmpty(role) && allianceUserData.Role != role)
                {
                    var oldData = FactionPermissionsDataManager.Instance.GetData(allianceUserData.Role);
                    var newData = FactionPermissionsDataManager.Instance.GetData(role);
                    // Both roles need permission data and their FactionRank values must differ;
                    // two roles with the same rank produce no toast and no "Assign Rank" event.
                    if (oldData != null &&
                        newData != null &&
                        oldData.FactionRank != newData.FactionRank)
                    {
                        // The toast can be suppressed, but the "Assign Rank" analytics event below
                        // is still sent.
                        if (!RankToastDisabled &&
                            Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
                        {
                            var toastText = string.Empty;
                            // A lower FactionRank counts as higher standing: moving from rank 3 to
                            // rank 1 gives 3 > 1, so the promoted text is shown.
                            if (oldData.FactionRank > newData.FactionRank)
                            {
                                toastText = LORNETIALocalization.Get("!!FACTION_TOAST_PROMOTED");
                                // The "<new_role>" placeholder in the localized text is replaced
                                // with the new role's display name.
                                toastText = toastText.Replace("<new_role>", newData.Name);
                            }
                            else
                            {
                                toastText = LORNETIALocalization.Get("!!FACTION_TOAST_DEMOTED");
                                toastText = toastText.Replace("<new_role>", newData.Name);
                            }
                            ToastController.ShowSimpleText(toastText);
                        }
                        promoteDemote = true;
                        Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataV2("Assign Rank");
                    }
                }
                var UpdateVarsMessage = new Dictionary<string, object>();
                // A non-empty string is a role; a non-string is the legacy integer rank; an empty
                // role string sets neither.
                if (!string.IsNullOrEmpty(role))
                {
                    UpdateVarsMessage["role"] = role;
                }
                else if (!(factionRank is string))
                {
                    // the old int
                    rank = Convert.ToInt32(factionRank);
                    UpdateVarsMessage["rank"] = rank;
                }

                // "[]" is matched literally to produce a typed empty list; any other text is passed
                // on as the JSON parser's list, which the alliance manager reads id by id.
                UpdateVarsMessage["blocked_syndicate_ids"] = blocked_syndicate_ids == "[]" ? new List<string>() : Json.Deserialize(blocked_syndicate_ids);
                UpdateVarsMessage["pending_apply_syndicate_ids"] = pending_apply_syndicate_ids == "[]" ? new List<string>() : Json.Deserialize(pending_apply_syndicate_ids);
                UpdateVarsMessage["pending_invite_syndicate_ids"] = pending_invite_syndicate_ids == "[]" ? new List<string>() : Json.Deserialize(pending_invite_syndicate_ids);

                // Applies the role or rank and all three lists in one call to the alliance
                // manager.
                Singleton<AllianceManager>.Instance.LoadPlayerDataFromDict(UpdateVarsMessage);

                // Exactly one of the two values is meaningful. A role update passes, for example,
                // ("officer", -1), and a legacy update passes ("", 2).
                OverwriteUserRole(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID, role, rank);
            }
        }

        // Reset outside both branches so a suppressed toast affects only this one reply, even when
        // it fails.
        RankToastDisabled = false;
    }

    /// <summary>
    /// Serves both fetch and create replies. On success the payload is a JSON alliance object,
    /// optionally followed by a message threshold. bca is always notified, including on error.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_PLAYER_ALLIANCE, ICMPMessageType.ALLIANCE_CREATED)]
    protected void ProcessPlayerAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        ICMultiplayer.AllianceProcessResult processResult = AllianceProcessResult.Error;

        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);

            // Error code -16 is the only code given its own result here; every other error stays
            // Error.
            if (errorcode == -16)
            {
                processResult = ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists;
            }
        }
        else
        {
            processResult = ICMultiplayer.AllianceProcessResult.SuccessPlayerFactionInfo;
            // The fetch time is recorded only on success.
            PlayerFactionLastUpdatedTime = TFUtils.ServerTimeUtc;

            var allianceData = Convert.ToString(dataEnumerator.Current);
            // The cast throws if the payload is not a JSON object.
            var allianceDataDict = (Dictionary<string, object>)Json.Deserialize(allianceData);

            object factionId, factionDisplayName, factionDescription;
            allianceDataDict.TryGetValue("syndicate_id", out factionId);
            allianceDataDict.TryGetValue("syndicate_display_name", out factionDisplayName);
            // Falls back to syndicate_name when no display name is present.
            if (factionDisplayName == null) allianceDataDict.TryGetValue("syndicate_name", out factionDisplayName);
            allianceDataDict.TryGetValue("syndicate_description", out factionDescription);

            // Channels are subscribed only while the current PlayerAlliance has no real alliance
            // name, checked before it is replaced below, so a refresh of an already loaded
            // alliance does not subscribe again.
            if (!Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
            {
                double messageThreshold = 0;
                if (dataEnumerator.MoveNext())
                {
                    // if we are creating alliance , dataEnumerator contains one more entry
                    messageThreshold = Convert.ToDouble(dataEnumerator.Current);
                }
                JoinAlliance(factionId.ToString(), factionDisplayName.ToString(), messageThreshold);
            }

            // A fresh AllianceData replaces the old object, so no field from the previous alliance
            // carries over into the loaded one.
            Singleton<AllianceManager>.Instance.PlayerAlliance = new AllianceData(string.Empty, " ");
            Singleton<AllianceManager>.Instance.PlayerAlliance.LoadFromDict(allianceDataDict);


            // The creating flag is checked first. If both flags are set, only the creating flag is
            // cleared and the joining flag stays set for a later reply.
            if (WLGlobals.CREATING_ALLIANCE)
            {
                WLGlobals.CREATING_ALLIANCE = false;
                processResult = ICMultiplayer.AllianceProcessResult.SuccessCreate;
            }
            else if (WLGlobals.JOINING_ALLIANCE)
            {
                WLGlobals.JOINING_ALLIANCE = false;
                processResult = ICMultiplayer.AllianceProcessResult.SuccessJoin;
            }
            // Set only on success, so an error reply leaves the loaded flag unchanged.
            Singleton<AllianceManager>.Instance.PlayerAllianceLoaded = true;
        }

        if (bca != null)
        {
            bca(processResult);
        }
    }

    /// <summary>
    /// Appends the fetched alliance to OtherAlliances rather than replacing anything; nothing here
    /// checks for an existing entry with the same ID.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_ALLIANCE)]
    protected void ProcessAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            // Only the first field is used; the MoveNext afterwards only advances this handler's
            // copy.
            var allianceData = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var allianceDataDict = (Dictionary<string, object>)Json.Deserialize(allianceData);
            var newData = new AllianceData(string.Empty, " ");
            newData.LoadFromDict(allianceDataDict);
            Singleton<AllianceManager>.Instance.OtherAlliances.Add(newData);
        }
    }

    /// <summary>
    /// No error code is checked. Only the exact text "[]" counts as empty; other text is parsed as
    /// a list of JSON objects and appended to OtherAlliances, which is not cleared first.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_OTHER_ALLIANCES)]
    protected void ProcessOtherAlliances(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var allianceData = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        List<AllianceData> factions = null;
        if (allianceData != "[]")
        {
            factions = new List<AllianceData>();

            var allianceDataList = (List<object>)Json.Deserialize(allianceData);
            // Each element is cast to a dictionary, so a list element that is not a JSON object
            // throws.
            foreach (Dictionary<string, object> allianceDataDict in allianceDataList)
            {
                var newData = new AllianceData(string.Empty, " ");
                newData.LoadFromDict(allianceDataDict);
                factions.Add(newData);
            }
            Singleton<AllianceManager>.Instance.OtherAlliances.AddRange(factions);
        }

        if (bcl != null)
        {
            bcl(factions);
        }
    }

    /// <summary>
    /// OpenAlliances is cleared first, so it always ends up holding only this reply's results, or
    /// nothing at all.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_OPEN_ALLIANCES)]
    protected void ProcessOpenAlliances(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var allianceData = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        List<AllianceData> factions = null;
        Singleton<AllianceManager>.Instance.OpenAlliances.Clear();

        var allianceDataList = (List<object>)Json.Deserialize(allianceData);
        // Empty is judged on the parsed list, so "[ ]" with a space also yields null for
        // listeners, unlike the literal check in ProcessOtherAlliances.
        if (allianceDataList != null && allianceDataList.Count > 0)
        {
            factions = new List<AllianceData>();
            foreach (Dictionary<string, object> allianceDataDict in allianceDataList)
            {
                var newData = new AllianceData(string.Empty, " ");
                newData.LoadFromDict(allianceDataDict);
                factions.Add(newData);
            }
            Singleton<AllianceManager>.Instance.OpenAlliances.AddRange(factions);
        }

        if (bcm != null)
        {
            bcm(factions);
        }
    }

    /// <summary>
    /// The name search reply has the same payload, so the open-alliance handler fills OpenAlliances
    /// and raises the open-alliance event.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_OPEN_ALLIANCES_BY_NAME)]
    protected void ProcessOpenAlliancesByName(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        ProcessOpenAlliances(message, dataEnumerator);
    }

    /// <summary>
    /// Fills LastSearchResult, cleared first, from a JSON list; no event is raised and no error
    /// code is checked.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.GET_ALL_ALLIANCES_BY_NAME)]
    protected void ProcessAllAlliancesByName(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var allianceData = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        List<AllianceData> factions = null;
        Singleton<AllianceManager>.Instance.LastSearchResult.Clear();

        var allianceDataList = (List<object>)Json.Deserialize(allianceData);
        if (allianceDataList != null && allianceDataList.Count > 0)
        {
            factions = new List<AllianceData>();
            foreach (Dictionary<string, object> allianceDataDict in allianceDataList)
            {
                var newData = new AllianceData(string.Empty, " ");
                newData.LoadFromDict(allianceDataDict);
                factions.Add(newData);
            }
            Singleton<AllianceManager>.Instance.LastSearchResult.AddRange(factions);
        }
    }

    /// <summary>
    /// Payload on success: alliance ID, display name and an optional message threshold. bca is
    /// always notified, and error results come from GetfactionErrorCode.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.JOIN_ALLIANCE)]
    protected void ProcessJoinAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        ICMultiplayer.AllianceProcessResult processResult = AllianceProcessResult.Error;

        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);

            processResult = GetfactionErrorCode(errorcode);
        }
        else
        {
            var allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var allianceDisplayName = Convert.ToString(dataEnumerator.Current);

            double messageThreshold = 0;
            // MoveNext both advances to the threshold field and reports whether it exists; without
            // it the threshold stays 0.
            if (dataEnumerator.MoveNext())
            {
                // if we are joining alliance , dataEnumerator contains one more entry
                messageThreshold = (float)Convert.ToDouble(dataEnumerator.Current);
            }
            JoinAlliance(allianceID, allianceDisplayName, messageThreshold);
            // Reported as joined even when no PubNubManager exists and no channel was subscribed.
            processResult = ICMultiplayer.AllianceProcessResult.SuccessJoinAlliance;
        }

        if (bca != null)
        {
            bca(processResult);
        }
    }

    /// <summary>
    /// Subscribes only when a PubNubManager object exists in the scene. It subscribes the faction
    /// chat channels and the PubNub channel named by the alliance ID, which routes messages to
    /// UpdateMessagesHandler with the given threshold. Without a PubNubManager nothing is
    /// subscribed, and nothing here retries.
    /// </summary>
    private void JoinAlliance(string allianceId, string allianceName, double messageThreshold = 0)
    {
        if (FindObjectOfType(typeof(PubNubManager)) != null)
        {
            Singleton<ChatChannelManager>.Instance.SubscribeToFactionChannels(allianceId);
            PubNubManager.Instance.Subscribe(allianceId, UpdateMessagesHandler, null, messageThreshold);
        }
    }

    private void LeaveAlliance(bool isKicked)
    {
        // it is possible that my ID is null, if I was kicked from invalid alliances.
        if (string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID.Trim()))
        {
            return;
        }

        // we were kicked, store alliance
        if (isKicked)
        {
            // The ID is read here, before Reset runs below.
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SaveJoinRequest(Singleton<AllianceManager>.Instance.PlayerAlliance.ID);
        }

        Singleton<ChatChannelManager>.Instance.UnsubscribeToFactionChannels();
        // Unsubscribes using PlayerAlliance.ID while it still holds the alliance being left,
        // before Reset and the blank assignment below.
        PubNubManager.Instance.Unsubscribe(Singleton<AllianceManager>.Instance.PlayerAlliance.ID);
        Singleton<AllianceManager>.Instance.Reset();

        // Clears all five alliance analytics properties so later events do not carry the old
        // alliance.
        Singleton<WPAnalyticsManager>.Instance.ClearProperty("alliance_curr_balance");
        Singleton<WPAnalyticsManager>.Instance.ClearProperty("alliance_rank");
        Singleton<WPAnalyticsManager>.Instance.ClearProperty("alliance_role");
        Singleton<WPAnalyticsManager>.Instance.ClearProperty("alliance_id");
        Singleton<WPAnalyticsManager>.Instance.ClearProperty("alliance_name");

        if (isKicked)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ShowKickPopup = true;
            // Uses the snapshot taken by ProcessUpdatePlayerAllianceData before the update, so the
            // event describes the alliance the player was removed from.
            Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataV2("Kick Out", null, Singleton<AllianceManager>.Instance.PreUpdateAllianceDataForAnalytics);
        }

        if (bcj != null)
        {
            bcj(Singleton<AllianceManager>.Instance.PlayerAlliance.ID, Singleton<SessionManager>.Instance.PlayerID, isKicked);
        }
        // A single space trims to empty, so a second call to LeaveAlliance returns at the guard
        // above.
        Singleton<AllianceManager>.Instance.PlayerAlliance.ID = " ";

        // Abandon our faction feud if you were in one
        if (Singleton<FactionFeudManager>.Instance != null)
        {
            Singleton<FactionFeudManager>.Instance.ClearMatchups();
            // The coroutine runs on this component and is started only when the feud manager
            // instance exists.
            StartCoroutine(Instance.QueueUnifiedUpdateAndRefresh());
        }
    }

    /// <summary>
    /// Leaves only if the disbanded alliance ID equals the player's current alliance, and never as
    /// a kick.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.DISBAND_ALLIANCE)]
    protected void ProcessDisbandAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == allianceID)
            {
                LeaveAlliance(false);
            }
        }
    }

    /// <summary>
    /// Same rule as disband: the reply's alliance ID must match the current alliance.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.LEAVE_ALLIANCE)]
    protected void ProcessLeaveAlliance(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == allianceID)
            {
                LeaveAlliance(false);
            }
        }
    }

    /// <summary>
    /// On success the first field is skipped, then the alliance ID and the player ID are read; no
    /// alliance state changes here.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.INVITE_TO_ALLIANCE_SENT)]
    protected void ProcessAllianceInviteSent(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            dataEnumerator.MoveNext();

            var allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var playerId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// No error code is checked. Field order: player ID, one skipped field, then alliance ID; no
    /// alliance state changes here.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.INVITE_TO_ALLIANCE_RECEIVED)]
    protected void ProcessAllianceInviteReceived(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var playerID = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
        dataEnumerator.MoveNext();
        var allianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();
    }

    /// <summary>
    /// Payload: alliance ID, then display name. The invite is dropped from the pending invites and
    /// channels are joined with a threshold of 0.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.ACCEPT_INVITE_TO_ALLIANCE)]
    protected void ProcessAcceptAllianceInvite(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var allianceDisplayName = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            Singleton<AllianceManager>.Instance.PendingInviteAllianceIds.Remove(allianceID);
            JoinAlliance(allianceID, allianceDisplayName);
        }
    }

    /// <summary>
    /// Payload: alliance ID, then one skipped field; only the pending invite is removed.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.DECLINE_INVITE_TO_ALLIANCE_SENT)]
    protected void ProcessDeclineInviteSent(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceID = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            Singleton<AllianceManager>.Instance.PendingInviteAllianceIds.Remove(allianceID);
        }
    }

    /// <summary>
    /// Payload: alliance ID, then player ID. The player is removed from the invited list only when
    /// the alliance is the player's current one.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.DECLINE_INVITE_TO_ALLIANCE_RECEIVED)]
    protected void ProcessDeclineInviteReceived(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            var playerId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            if (Singleton<AllianceManager>.Instance.PlayerAlliance.ID == allianceId)
            {
                Singleton<AllianceManager>.Instance.PlayerAlliance.InvitedUserIds.Remove(playerId);
            }
        }
    }

    /// <summary>
    /// Payload on success: alliance ID, then one skipped field. The application is recorded as
    /// pending, and bca is notified on success and on error.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.APPLY_TO_ALLIANCE_SENT)]
    protected void ProcessAllianceApplicationSent(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var processResult = AllianceProcessResult.Error;

        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);

            processResult = GetfactionErrorCode(errorcode);
        }
        else
        {
            var allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            Singleton<AllianceManager>.Instance.AddPendingApplication(allianceId);
            processResult = ICMultiplayer.AllianceProcessResult.SuccessRequestJoin;
        }

        if (bca != null)
        {
            bca(processResult);
        }
    }

    /// <summary>
    /// No error code is checked. Only an application to the player's current alliance is recorded,
    /// and then bce is invoked with the applicant's ID; other applications are ignored.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.APPLY_TO_ALLIANCE_RECEIVED)]
    protected void ProcessAllianceApplicationReceived(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        var allianceId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        var playerId = Convert.ToString(dataEnumerator.Current);
        dataEnumerator.MoveNext();

        if (allianceId == Singleton<AllianceManager>.Instance.PlayerAlliance.ID)
        {
            Singleton<AllianceManager>.Instance.PlayerAlliance.PendingJoinUserIds.Add(playerId);

            if (bce != null)
            {
                bce(playerId);
            }
        }
    }

    /// <summary>
    /// Payload on success: alliance ID, then one skipped field; the matching pending application is
    /// removed.
    /// </summary>
    [CommMessageHandler(ICMPMessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT)]
    protected void ProcessRevokeAllianceApplicationSent(ICMPMessageType message, List<System.Object>.Enumerator dataEnumerator)
    {
        int errorcode = Instance.GetMessageResponse(message).errorCode;

        if (errorcode != 0)
        {
            string errorMsg = string.Empty;
            ErrorCodes.TryGetValue(errorcode, out errorMsg);
        }
        else
        {
            var allianceId = Convert.ToString(dataEnumerator.Current);
            dataEnumerator.MoveNext();

            dataEnumerator.MoveNext();

            Singleton<AllianceManager>.Instance.RemovePendingApplication(allianceId);
        }
    }
}

#endregion // ICMultiplayer Alliance Messaging System
