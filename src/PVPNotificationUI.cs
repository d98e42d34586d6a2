using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LeagueIconSet
{
    public Image LeagueIcon;
    public Text LeagueDivision;
    public Text LeagueName;
}

/// <summary>
/// Groups the animations played when the notification screen opens and closes.
/// </summary>
[Serializable]
public class PVPNotificationTweenSet
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
}

/// <summary>
/// The announcement of a new PvP tournament, or of a new season (frontEnd_pvp_notification, given
/// "newNotification", a PVPNewNotification): its title, the season's name and the league the
/// player is in. Closing plays the hide tween first.
/// </summary>
public class PVPNotificationUI : UIScreen
{
    public Text TitleLabel;
    public Text SeasonNameLabel;
    public LeagueIconSet CurrentLeague;
    public PVPNotificationTweenSet Tweens;

    /// <summary>
    /// The announcement shown; null when the screen was opened without one.
    /// </summary>
    public PVPNewNotification Notification { get; private set; }

    public override System.Collections.IEnumerator PushRoutine(ScreenInfo info)
    {
        Notification = info != null ? info.TryGet<PVPNewNotification>("newNotification") : null;
        bool newSeason = Notification != null && Notification.isNewSeason;
        UnityUtils.SetText(TitleLabel, LORNETIALocalization.Get(newSeason ? "!!PVP_NEW_SEASON" : "!!PVP_NEW_TOURNAMENT"));
        PVPTournamentEntry tournament = ICMultiplayer.lastActiveTournamentEntry;
        UnityUtils.SetText(SeasonNameLabel, tournament != null ? LORNETIALocalization.Get(tournament.SeasonName) : string.Empty);

        if (CurrentLeague != null)
        {
            WPTournamentPlayerData standing = ICMultiplayer.lastTournamentPlayerData;
            PVPLeaderboardData league = PVPLeaderboardDataManager.Instance.GetData(standing != null ? standing.leagueID : "Unranked", true);
            if (league != null)
            {
                UnityUtils.SetText(CurrentLeague.LeagueName, LORNETIALocalization.Get(league.LeagueName));
                if (CurrentLeague.LeagueIcon != null)
                {
                    LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(league.IconTexture, CurrentLeague.LeagueIcon);
                }
            }
        }

        if (Tweens != null && Tweens.ShowTween != null)
        {
            Tweens.ShowTween.Play();
        }
        yield return base.PushRoutine(info);
    }

    public void OnClickClose()
    {
        if (Tweens != null && Tweens.HideTween != null)
        {
            Tweens.HideTween.PlayWithCallback(CloseScreen);
        }
        else
        {
            CloseScreen();
        }
    }
}
