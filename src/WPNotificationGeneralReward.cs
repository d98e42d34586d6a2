/// <summary>
/// A general reward that is never shown in the list; acknowledged on arrival.
/// </summary>
public class WPNotificationGeneralReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.GeneralReward;

	public WPNotificationGeneralReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationAutoAck;
	}
}
