using System;
using System.Collections.Generic;

/// <summary>
/// The heal-request and grab-bag events the faction chat and the grab bag screen listen to, and
/// the faction help requests that come in the faction chat as messages of their own: a request,
/// a member's help with one and its removal, each an object with the requester ("UserId"), the
/// wrestler and the request's time, filed in the faction chat's entries.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	[CommMessageHandler(ICMPMessageType.GET_HEAL_REQUEST, ICMPMessageType.GET_ACCEPT_HEAL, ICMPMessageType.REMOVE_HEAL_REQUEST)]
	protected void ProcessFactionHelp(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		Dictionary<string, object> entry = dataEnumerator.Current as Dictionary<string, object>;
		if (GetMessageResponse(message).errorCode != 0 || entry == null)
		{
			return;
		}
		FactionChatChannel channel = (FactionChatChannel)Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION);
		switch (message)
		{
			case ICMPMessageType.GET_HEAL_REQUEST:
				channel.AddAllianceHelp((AllianceHelpChat)new AllianceHelpChat().Deserialize(entry));
				break;
			case ICMPMessageType.GET_ACCEPT_HEAL:
				channel.AddAllianceUpdate((AllianceHelpUpdate)new AllianceHelpUpdate().Deserialize(entry));
				break;
			default:
				channel.AddAllianceHelpRemove((AllianceHelpRemove)new AllianceHelpRemove().Deserialize(entry));
				break;
		}
	}

	/// <summary>
	/// Raised with the requester's user id, the wrestler id and the request's time when a heal
	/// request is removed.
	/// </summary>
	public event Action<string, string, DateTime> onProcessRemoveHealRequest;

	/// <summary>
	/// Raised with the requester, the wrestler, the helper, the request's time and the progress
	/// (current, max) when a faction member accepts a heal request.
	/// </summary>
	public event Action<string, string, string, DateTime, int, int> onProcessAcceptHeal;

	/// <summary>
	/// Raised with the items and the transaction when a bought grab bag is opened.
	/// </summary>
	public event Action<List<GrabBagOpenData>, WPAnalyticsTransaction> onProcessGrabBagOpen;

	/// <summary>
	/// Raised with the items and the transaction when a mission reward's grab bag is opened.
	/// </summary>
	public event Action<List<GrabBagOpenData>, WPAnalyticsTransaction> onProcessMissionRewardGrabBagOpen;
}
