/// <summary>
/// A gift from the player's faction; acknowledged when the player collects it.
/// </summary>
public class WPNotificationFactionGift : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.FactionGift;

	public WPNotificationFactionGift()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
