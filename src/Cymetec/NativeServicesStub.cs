/*
 * Implements each INativeServices member as a no-op for builds without a native backend, so
 * callers can use the interface unchanged.
 */
using System;

namespace Cymetec
{
    public class NativeServicesStub : INativeServices
    {
        #region INativeServices implementation
        public void TryToApproveNotifications()
        {

        }
        public void ScheduleLocalPushNotification(string msg, int secondsUntilShown)
        {

        }
        public void ClearLocalPushNotifications()
        {

        }
        public void Crash()
        {

        }
        public void SetHockeyAppUserId(String userId)
        {

        }
        public string GetExistingCrashSummary()
        {
            // Null here stands for no crash summary being available.
            return null;
        }
        public void NotifyCymetecPlatformReady()
        {

        }
        public void GetStashedHockeyAppCrashes()
        {
            
        }

        public void RequestAppReview()
        {
        }
        #endregion
    }
}
