using System;
using System.Collections.Generic;

/// <summary>
/// One server notification (a reward, a league change, a faction gift) or broadcast
/// announcement. Each kind is a subclass with its own NOTIFY_TYPE, whose name is the server's
/// "notify_id" for it; Create builds one from the raw object.
/// </summary>
public class WPNotification
{
	/// <summary>
	/// The kinds of notification; each name is the "notify_id" the server sends.
	/// </summary>
	public enum NotifyType
	{
		NewTournament,
		LeaderboardReward,
		MilestoneReward,
		RBELeaderboardReward,
		RBEMilestoneReward,
		LeagueChange,
		GeneralReward,
		CsAdminReward,
		FactionGift,
		FactionFeudReward
	}

	/// <summary>
	/// How a notification is acknowledged: broadcasts never, auto-ack ones as soon as they arrive,
	/// manual-ack ones when the player dismisses them.
	/// </summary>
	public enum WPNotifyCategory
	{
		Broadcast,
		UserNotificationAutoAck,
		UserNotificationManualAck
	}

	/// <summary>
	/// The notification's own id, sent back when it is acknowledged.
	/// </summary>
	public string id;

	/// <summary>
	/// Server time of the notification, in milliseconds.
	/// </summary>
	public ulong ts;

	public WPNotifyCategory notifyCategory;

	/// <summary>
	/// Makes a T from the raw object: "id", "ts" (ms) and, when present, "category" (a
	/// WPNotifyCategory name); without it the kind's own default category stays.
	/// </summary>
	public static WPNotification Create<T>(Dictionary<string, object> notifyRaw) where T : WPNotification, new()
	{
		T notification = new T();
		object value;
		if (notifyRaw.TryGetValue("id", out value) && value != null)
		{
			notification.id = Convert.ToString(value);
		}
		if (notifyRaw.TryGetValue("ts", out value) && value != null)
		{
			notification.ts = Convert.ToUInt64(value);
		}
		if (notifyRaw.TryGetValue("category", out value) && value != null)
		{
			string categoryName = Convert.ToString(value);
			if (Enum.IsDefined(typeof(WPNotifyCategory), categoryName))
			{
				notification.notifyCategory = (WPNotifyCategory)Enum.Parse(typeof(WPNotifyCategory), categoryName);
			}
		}
		return notification;
	}
}
