/*
 * Generic singleton base that schedules local notifications when the app pauses and clears them
 * when it starts or resumes, through the EtceteraAndroid plugin. ScheduleLocalNotifications here
 * only clears the existing ones, so an override that calls it first starts from an empty set.
 */
using UnityEngine;

public class LORNETIALocalNotificationManager<T> : LORNETIASingleton<T> where T : MonoBehaviour
{
    protected virtual void Start()
    {
        this.CancelLocalNotifications();
    }

    protected virtual void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            this.ScheduleLocalNotifications();
        }
        else
        {
            this.CancelLocalNotifications();
        }
    }

    public virtual void ScheduleLocalNotifications()
    {
        this.CancelLocalNotifications();
    }

    public virtual void CancelLocalNotifications()
    {
        EtceteraAndroid.cancelAllNotifications();
    }

    public virtual void ScheduleLocalNotification(int secondsFromNow, string message, string buttonText = null)
    {
        EtceteraAndroid.scheduleNotification(secondsFromNow, message, null, null, null, -1);
    }
}
