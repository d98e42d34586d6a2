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
