/// <summary>
/// A reward for the player's place on a leaderboard; acknowledged when the player collects it.
/// </summary>
public class WPNotificationLeaderboardReward : WPNotification
{
	public const NotifyType NOTIFY_TYPE = NotifyType.LeaderboardReward;

	public WPNotificationLeaderboardReward()
	{
		notifyCategory = WPNotifyCategory.UserNotificationManualAck;
	}
}
