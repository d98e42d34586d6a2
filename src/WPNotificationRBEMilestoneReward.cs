/// <summary>
/// A reward for reaching a ranked-event milestone; acknowledged when collected.
/// </summary>
public class WPNotificationRBEMilestoneReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.RBEMilestoneReward;

	public WPNotificationRBEMilestoneReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
