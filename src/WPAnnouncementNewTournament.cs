/// <summary>
/// Broadcast announcement that a new tournament has started.
/// </summary>
public class WPAnnouncementNewTournament : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.NewTournament;

	public WPAnnouncementNewTournament()
	{
		notifyCategory = WPNotifyCategory.Broadcast;
	}
}
