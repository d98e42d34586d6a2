/// <summary>
/// Tells the player their league changed; only the newest one is kept, and it is acknowledged on arrival.
/// </summary>
public class WPNotificationLeagueChange : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.LeagueChange;

	public WPNotificationLeagueChange()
	{
		notifyCategory = WPNotifyCategory.UserNotificationAutoAck;
	}
}
