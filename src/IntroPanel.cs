/*
 * Serializable data holders for the intro panel: color entries, sets of tween controllers and
 * per-team name plates, grouped so a component can expose them as nested fields; none has logic.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class IntroWrestlerColor
{
    public string color_type;
    public Color color_value;
}

[System.Serializable]
public class IntroTweenSet
{
    public UITweenController[] ShowTweens;
}

[System.Serializable]
public class IntroNamePlate
{
    public LORNETIAText P1_Name;
    public LORNETIAText P1_Title;
    public LORNETIAText P2_Name;
    public LORNETIAText P2_Title;
    public LORNETIAText Special_Name;

    public Image P1_GlowA;
    public Image P1_GlowB;
    public Image P2_GlowA;
    public Image P2_GlowB;

    public GameObject Unlinked;
    public GameObject Linked;
    
    public bool isLinked;
}

[System.Serializable]
public class IntroTweenUnit
{
    /// <summary>
    /// One IntroTweenSet per group, each with its own ShowTweens array, so the tweens form an array
    /// of arrays.
    /// </summary>
    public IntroTweenSet[] TweenSets;
    public UITweenController[] VSTweens;
    public UITweenController HideTween;
    public UITweenController HideTween2;


    public IntroNamePlate Team_1;
    public IntroNamePlate Team_2;
}
