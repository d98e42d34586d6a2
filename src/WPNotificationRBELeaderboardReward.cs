/// <summary>
/// A reward for the player's place on a ranked-event leaderboard; acknowledged when collected.
/// </summary>
public class WPNotificationRBELeaderboardReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.RBELeaderboardReward;

	public WPNotificationRBELeaderboardReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
