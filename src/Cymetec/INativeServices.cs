namespace Cymetec
{
	/// <summary>
	/// What the platform's native code does for the game: local notifications, crash reporting
	/// and the store review prompt. NativeServices picks the platform's implementation.
	/// </summary>
	public interface INativeServices
	{
		/// <summary>
		/// Asks the player to allow notifications.
		/// </summary>
		void TryToApproveNotifications();

		/// <summary>
		/// Shows msg as a notification secondsUntilShown seconds from now.
		/// </summary>
		void ScheduleLocalPushNotification(string msg, int secondsUntilShown);

		void ClearLocalPushNotifications();

		/// <summary>
		/// Crashes the app on purpose, to test crash reporting.
		/// </summary>
		void Crash();

		void SetHockeyAppUserId(string userId);

		/// <summary>
		/// The summary of the crash reported at the last start, or null when there was none.
		/// </summary>
		string GetExistingCrashSummary();

		/// <summary>
		/// Tells the native side the platform SDK is ready.
		/// </summary>
		void NotifyCymetecPlatformReady();

		/// <summary>
		/// Sends the crashes kept on the device to crash reporting.
		/// </summary>
		void GetStashedHockeyAppCrashes();

		void RequestAppReview();
	}
}
