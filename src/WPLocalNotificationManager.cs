/// <summary>
/// The game's local notification manager: the reminders of the generic manager, kept across scenes.
/// When the app goes to the background it schedules the player's reminders (unread mail and
/// rewards, the cash contract's bag), unless the player turned local notifications off.
/// </summary>
public class WPLocalNotificationManager : LORNETIALocalNotificationManager<WPLocalNotificationManager>
{
	public override void ScheduleLocalNotifications()
	{
		base.ScheduleLocalNotifications();
		PlayerInfoScript info = Singleton<PlayerInfoScript>.HasInstance ? Singleton<PlayerInfoScript>.Instance : null;
		if (info != null && info.IsReady() && info.SaveData.PlayerData.LocalNotificationsEnabled)
		{
			info.SaveData.PlayerData.SetLocalPushNotification();
		}
	}
}
