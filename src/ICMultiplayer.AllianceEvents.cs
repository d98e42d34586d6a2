using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The alliance events the alliance handlers raise, the faction error mapping, the match-start
/// error popup and the reader for an opponent's item lists.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	// The alliance handlers raise these under their own names; each is the event the screens
	// listen to (onProcess..., declared with the handlers).

	/// <summary>
	/// Raised with the alliance id and the applicant's user id when an officer approves an
	/// application (onProcessApproveAllianceInviteSent).
	/// </summary>
	private Action<string, string> AllianceApplicationApproved { get { return bcf; } }

	/// <summary>
	/// Raised after an alliance data update message has been worked in (onProcessUpdateAllianceData).
	/// </summary>
	private Action AllianceDataUpdated { get { return onProcessUpdateAllianceData; } }

	/// <summary>
	/// Raised with the inviter's user id and the alliance id when the player's join is accepted
	/// (onProcessAllianceJoinRequestAccepted).
	/// </summary>
	private Action<string, string> AllianceJoinAccepted { get { return bch; } }

	/// <summary>
	/// Raised with the applicant's user id when the player's alliance rejects an application
	/// (onProcessRejectAllianceInviteSent).
	/// </summary>
	private Action<string> AllianceJoinRejected { get { return bcg; } }

	/// <summary>
	/// Raised with the new member's data when someone joins the player's alliance
	/// (onProcessAddAllianceMember).
	/// </summary>
	private Action<AllianceUserData> OnAllianceMemberJoined { get { return bci; } }

	/// <summary>
	/// Raised with the alliance id, the removed user's id and whether they were kicked
	/// (onProcessRemoveAllianceMember).
	/// </summary>
	private Action<string, string, bool> OnAllianceMemberRemoved { get { return bcj; } }

	/// <summary>
	/// Raised with the previous owner's and the new owner's user ids (onProcessTransferOwnership).
	/// </summary>
	private Action<string, string> OnLeadershipChanged { get { return bck; } }

	/// <summary>
	/// Raised with the result when the server refuses a rank change.
	/// </summary>
	public event Action<AllianceProcessResult> OnRankChangeAttemptFinished;

	/// <summary>
	/// Raised with the member and their previous rank after a rank change (onProcessSetMemberRank).
	/// </summary>
	private Action<AllianceUserData, int> OnUserRankChanged { get { return onProcessSetMemberRank; } }

	/// <summary>
	/// Raised with the member and their previous role after a role change
	/// (onProcessSetMemberRankV2).
	/// </summary>
	private Action<AllianceUserData, string> OnUserRoleChange { get { return bcd; } }

	/// <summary>
	/// Turns a faction error code into a result listeners can show, by the codes' meaning in
	/// ErrorCodes: -16 and -43 (the name is taken), -20 (no permission), -24 (not open, apply to
	/// join) and -25 (full) have results of their own; every other code reports plain Error.
	/// </summary>
	private AllianceProcessResult GetfactionErrorCode(int errorCode)
	{
		switch (errorCode)
		{
			case -16:
			case -43:
				return AllianceProcessResult.ErrorCreateAlreadyExists;
			case -20:
				return AllianceProcessResult.ErrorPermissionDenyed;
			case -24:
				return AllianceProcessResult.ErrorFactionIsRequestOnly;
			case -25:
				return AllianceProcessResult.ErrorFactionIsFull;
		}
		return AllianceProcessResult.Error;
	}

	/// <summary>
	/// Shows the server error popup for a match that could not start (or a team join or leave
	/// that failed), with the translated error text. The callback runs when it is closed.
	/// </summary>
	private void ProcessPVPMatchStartError(int errorCode, SimplePopupController.PopupButtonCallback callback)
	{
		string errorMsg = string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), TranslateErrorCode(errorCode));
		Singleton<SimplePopupController>.Instance.ShowServerErrorMessage(LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR"), errorMsg, errorCode.ToString(), callback, null);
	}

	/// <summary>
	/// Reads an opponent's card, badge or trainer list: each entry is an object with "ID" and
	/// "level". A null list gives an empty array.
	/// </summary>
	private WPOpponentItemInfo[] ReadOpponentItemsList(List<object> items)
	{
		if (items == null)
		{
			return new WPOpponentItemInfo[0];
		}
		WPOpponentItemInfo[] result = new WPOpponentItemInfo[items.Count];
		for (int i = 0; i < items.Count; i++)
		{
			Dictionary<string, object> item = (Dictionary<string, object>)items[i];
			WPOpponentItemInfo info = new WPOpponentItemInfo();
			info.ID = Convert.ToString(item["ID"]);
			info.level = Convert.ToInt32(item["level"]);
			result[i] = info;
		}
		return result;
	}
}
