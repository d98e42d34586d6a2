using UnityEngine;

namespace Cymetec
{
    public class NativeServices : INativeServices
    {
        // Use this to access our native services
        public static NativeServices Instance { get { return instance; } }
        private INativeServices Impl
        {
            get
            {
                if (servicesImpl == null)
                 {
                    // Choose platform.
                    #if UNITY_ANDROID
                       servicesImpl = new NativeServicesAndroid();
                    #else
                       servicesImpl = new NativeServicesStub();
                    #endif
                }
                return servicesImpl;
            }
        }
        #region INativeServices implementation
        public void TryToApproveNotifications()
        {
            Impl.TryToApproveNotifications();
        }
        public void ScheduleLocalPushNotification(string msg, int secondsUntilShown)
        {
            Impl.ScheduleLocalPushNotification(msg,secondsUntilShown);
        }
        public void ClearLocalPushNotifications()
        {
            Impl.ClearLocalPushNotifications();
        }
        public void Crash()
        {
            Impl.Crash();
        }
        public void SetHockeyAppUserId(string userId)
        {
            Impl.SetHockeyAppUserId(userId);
        }
        public string GetExistingCrashSummary()
        {
            return Impl.GetExistingCrashSummary();
        }
        public void NotifyCymetecPlatformReady()
        {
            Impl.NotifyCymetecPlatformReady();
        }
        public void GetStashedHockeyAppCrashes()
        {
            Impl.GetStashedHockeyAppCrashes();
        }

        public void RequestAppReview()
        {
            Impl.RequestAppReview();
        }
        #endregion

        // Singleton instance
        private static NativeServices instance = new NativeServices();
        // Protected constructor to prevent other instances
        protected NativeServices() {}

        // Our service implementation.
        private INativeServices servicesImpl;
    }
}
