/// <summary>
/// A reward granted by customer support; acknowledged when the player collects it.
/// </summary>
public class WPNotificationCsAdminReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.CsAdminReward;

	public WPNotificationCsAdminReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
