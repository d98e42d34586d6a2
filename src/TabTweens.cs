/*
 * Serializable pair of show and hide tweens for one tab.
 */
using System;
using UnityEngine;

[Serializable]
public class TabTweens
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
}
