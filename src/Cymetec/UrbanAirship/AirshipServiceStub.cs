/*
 * Implements the push tag service plus local notification methods, all with empty bodies, so each
 * call returns without doing anything.
 */
using UnityEngine;

namespace Cymetec.UrbanAirship
{
    public class AirshipServiceStub : MonoBehaviour, IAirshipService
    {
        public void SetPushTag(string tagName)
        {
        }

        public void RemovePushTag(string tagName)
        {
        }
    
        public void TryToApproveNotifications()
        {
            
        }
        public void ScheduleLocalPushNotification(string msg, int secondsUntilShown)
        {
            
        }
        public void ClearLocalPushNotifications()
        {
            
        }
    }
}
