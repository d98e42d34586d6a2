using System;
using System.Collections.Generic;

/// <summary>
/// The heal-request and grab-bag events the faction chat and the grab bag screen listen to.
/// </summary>
public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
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
