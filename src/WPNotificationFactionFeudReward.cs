/// <summary>
/// A reward from a faction feud; acknowledged when the player collects it.
/// </summary>
public class WPNotificationFactionFeudReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.FactionFeudReward;

	public WPNotificationFactionFeudReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
