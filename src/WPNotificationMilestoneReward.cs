/// <summary>
/// A reward for reaching a milestone; acknowledged when the player collects it.
/// </summary>
public class WPNotificationMilestoneReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.MilestoneReward;

	public WPNotificationMilestoneReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
