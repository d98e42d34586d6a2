using System;
using System.Collections.Generic;

/// <summary>
/// The heal-request and grab-bag events the faction chat and the grab bag screen listen to, and
/// the faction help requests that come in the faction chat as messages of their own: a request,
/// a member's help with one and its removal, each an object with the requester ("UserId"), the
/// wrestler and the request's time, filed in the faction chat's entries; and
/// the handler of an opened grab bag.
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

	/// <summary>
	/// What an opened bag gave: a list of {"bag_id", "item_id", "amount", "balance",
	/// "poster_usage", "converted_to", "converted_to_amount"}, then the analytics transaction; the
	/// mission completion bag's claim answers the same.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GRABBAG_OPEN, ICMPMessageType.CLAIM_MISSION_GRAB_BAG)]
	protected void ProcessGrabBagOpen(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}
		List<GrabBagOpenData> items = new List<GrabBagOpenData>();
		foreach (object entry in (List<object>)dataEnumerator.Current)
		{
			Dictionary<string, object> dict = (Dictionary<string, object>)entry;
			GrabBagOpenData item = new GrabBagOpenData();
			item.bagID = TFUtils.LoadString(dict, "bag_id", string.Empty);
			item.itemID = TFUtils.LoadString(dict, "item_id", string.Empty);
			item.amount = TFUtils.LoadInt(dict, "amount", 1);
			item.balance = TFUtils.LoadInt(dict, "balance", 0);
			item.posterUsage = (PosterUsageType)TFUtils.LoadInt(dict, "poster_usage", (int)PosterUsageType.None);
			item.convertedToItemID = TFUtils.LoadString(dict, "converted_to", string.Empty);
			item.convertedToAmount = TFUtils.LoadInt(dict, "converted_to_amount", 0);
			items.Add(item);
		}
		WPAnalyticsTransaction transaction = null;
		if (dataEnumerator.MoveNext())
		{
			transaction = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);
		}
		Action<List<GrabBagOpenData>, WPAnalyticsTransaction> opened = message == ICMPMessageType.CLAIM_MISSION_GRAB_BAG ? onProcessMissionRewardGrabBagOpen : onProcessGrabBagOpen;
		if (opened != null)
		{
			opened(items, transaction);
		}
	}
}
