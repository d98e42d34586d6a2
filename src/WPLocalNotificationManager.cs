/// <summary>
/// The game's local notification manager: the reminders of the generic manager, kept across scenes.
/// </summary>
public class WPLocalNotificationManager : LORNETIALocalNotificationManager<WPLocalNotificationManager>
{
}
