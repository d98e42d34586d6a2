/*
 * Keeps at most one pending PvP tournament announcement in a static slot and hands it to the
 * notification screen once. GenerateNewTournament replaces any pending one, and Show takes and
 * clears it.
 */
using UnityEngine;

public class PVPNewNotification
{
    public WPNotification.NotifyType notifyType;
    public bool isNewSeason;
    private static PVPNewNotification mNewNotification;

    public static void GenerateNewTournament(bool isNewSeason)
    {
        mNewNotification = new PVPNewNotification();
        mNewNotification.notifyType = WPNotification.NotifyType.NewTournament;
        mNewNotification.isNewSeason = isNewSeason;
    }

    public static PVPNewNotification GetNotification(bool reset)
    {
        // Read before Reset so the caller still gets the announcement when reset clears the slot.
        PVPNewNotification result = mNewNotification;
        if (reset)
        {
            Reset();
        }
        return result;
    }

    public static void Reset()
    {
        mNewNotification = null;
    }

    public static bool Show()
    {
        // Clearing here means a second Show returns false until another announcement is generated.
        PVPNewNotification notification = GetNotification(true);
        if (notification != null)
        {
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("newNotification", notification);
            Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_notification", info);
            return true;
        }
        return false;
    }
}
