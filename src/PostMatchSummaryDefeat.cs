/*
 * Holds the Inspector-assigned UI references for the defeat summary, grouped by game mode: The
 * Road, VS, Gauntlet Blitz and Faction Feud, plus a defeat tip and one show tween per mode. It
 * defines no methods. Every field starts as null until it is wired in the Inspector, so code that
 * fills these labels or plays these tweens must cope with any that are left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostMatchSummaryDefeat : MonoBehaviour 
{
    [Header("The Road")]
    [SerializeField]
    public Text roadDefeatSpeechBubble = null;
    [SerializeField] 
    public Text healthPackCounter = null;
    

    [Header("VS")]
    [SerializeField]
    public Text vsDefeatOppName = null;
    [SerializeField]
    public Text vsDefeatNotorietyLoss = null;
    [SerializeField]
    public Text vsDefeatNotoriety = null;    
   

    [Header("Guantlet Bliltz")]
    [SerializeField]
    public Text blitzDefeatRewardName = null;
    /// <summary>
    /// This is a RectTransform rather than a label: it gives a parent position under which a reward
    /// element can be placed.
    /// </summary>
    [SerializeField]
    public RectTransform blitzDefeatRewardSpawnPoint = null;

    [Header("Faction Feud")]
    [SerializeField]
    public Text feudDefeatWarScoreDelta = null;
    [SerializeField]
    public Text feudDefeatWarScore = null;
    [SerializeField]
    public Text feudAllyNameDefeat = null;
    [SerializeField]
    public Image feudAllyFactionLogoDefeat = null;
    [SerializeField]
    public Text feudOppNameDefeat = null;
    [SerializeField]
    public Image feudOppFactionLogoDefeat = null;
    [SerializeField]
    public Text feudOppDefeatWarScore = null;    
    

    [Header("Defeat Tips")]
    [SerializeField]
    public PostMatchDefeatTip quoteTip = null;
    
    [Header("Tween Controllers - Summaries")]
    [SerializeField]
    public UITweenController defeatRoadShowTween = null;    
    [SerializeField]
    public UITweenController defeatVSShowTween = null;    
    [SerializeField]
    public UITweenController defeatBlitzShowTween = null;
    [SerializeField]
    public UITweenController defeatFeudShowTween = null;
    /// <summary>
    /// This is a second feud show tween alongside defeatFeudShowTween. Nothing in this class
    /// chooses between the two.
    /// </summary>
    [SerializeField]
    public UITweenController defeatFeudShowNoWarScoreTween = null;            
}
