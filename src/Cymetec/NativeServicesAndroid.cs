#if UNITY_ANDROID

using UnityEngine;

namespace Cymetec
{
    // Our native services for Android specifically.
    public class NativeServicesAndroid : INativeServices
    {

        #region INativeServices implementation
        public void TryToApproveNotifications()
        {

        }
        public void ScheduleLocalPushNotification(string msg, int secondsUntilShown)
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.UnitySupport"))
            {
                unity.CallStatic("scheduleLocalPushNotification", msg, secondsUntilShown);
            }
        }
        public void ClearLocalPushNotifications()
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.UnitySupport"))
            {
                unity.CallStatic("clearLocalPushNotifications");
            }
        }
        public void Crash()
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.UnitySupport"))
            {
                unity.CallStatic("DoesntExist");
            }
        }
        public void ReportPreviousCrashesTitan()
        {
            
        }
        public void SetHockeyAppUserId(string userId)
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.CymetecUnityApplication"))
            {
                unity.CallStatic("setHockeyAppUserId", userId);
            }
        }
        public string GetExistingCrashSummary()
        {
            return null;
        }
        public void NotifyCymetecPlatformReady()
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.UnitySupport"))
            {
                unity.CallStatic("setCymetecPlatformReady");
            }
        }
        public void GetStashedHockeyAppCrashes()
        {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.cymetec.unity.CymetecUnityApplication"))
            {
                unity.CallStatic("getStashedHockeyAppCrashes");
            }
        }

        public void RequestAppReview()
        {
            // Nothing is done here since we didn't implement this for Android.
        }
        #endregion
    }
}
#endif
