/*
 * Holds the Inspector-assigned UI references for the victory summary, grouped by game mode: The
 * Road, VS, Gauntlet Blitz and Faction Feud, plus the tweens that show and hide each part. It
 * holds data only and has no methods. The VS and feud opponent panels each have a separate show
 * tween and hide tween, so the opponent info can be swapped out for follow-up content instead of
 * only appearing once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostMatchSummaryVictory : MonoBehaviour
{
#pragma warning disable 0649

    [Header("The Road")]
    [SerializeField]
    public Text roadVictorySpeechBubble = null;
    /// <summary>
    /// These label arrays have their lengths set in the Inspector. Nothing here ties an index in
    /// roadVictoryNames to the same index in roadVictoryTaglines.
    /// </summary>
    [SerializeField]
    public Text[] roadVictoryNames = null;
    [SerializeField]
    public Text[] roadVictoryTaglines = null;
    /// <summary>
    /// These two are plain GameObjects, not components, so they can only be switched on or off or
    /// positioned.
    /// </summary>
    [SerializeField]
	public GameObject twoWrestlerSpacer = null;
	[SerializeField]
	public GameObject twoWrestlerInnerSpacer = null;


	[Header("VS")]
    [SerializeField]
    public Text vsVictorySSOppName = null;
    [SerializeField]
    public Text vsVictorySSOppNoteriety = null;
    [SerializeField]
    public Text vsVictorySSWinStreak = null;
    [SerializeField]
    public Text vsVictorySSNoteriety = null;
    [SerializeField]
    public Text vsVictorySSFame = null;
    [SerializeField]
    public Text vsVictorySpeechBubble = null;

    [Header("Guantlet Bliltz")]
    [SerializeField]
    public Text blitzVictoryNextUpName = null;
    [SerializeField]
    public Text blitzVictoryNextUpTagline = null;
    [SerializeField]
    public Text blitzVictoryNextFightNumber = null;
    [SerializeField]
    public Text blitzVictoryNextReward = null;
    /// <summary>
    /// This is a layout anchor under which the next blitz prize element can be placed, not a label.
    /// </summary>
    [SerializeField]
    public RectTransform nextBlitzPrizeSpawnPoint = null;

    [Header("Faction Feud")]
    [SerializeField]
    public Text feudOppName = null;
    [SerializeField]
    public Image feudOppFactionLogo = null;
    [SerializeField]
    public Text feudOppWarScore = null;
    [SerializeField]
    public Text feudAllyName = null;
    [SerializeField]
    public Image feudAllyFactionLogo = null;
    [SerializeField]
    public Text feudAllyWarScore = null;


    [Header("Tween Controllers - Summaries")]
    [SerializeField]
    public UITweenController summaryRoadShowTween = null;
    /// <summary>
    /// The show and hide tweens for the VS opponent info are kept as separate controllers, so each
    /// direction can be played on its own.
    /// </summary>
    [SerializeField]
    public UITweenController summaryVSOppInfoShowTween = null;
    [SerializeField]
    public UITweenController summaryVSOppInfoHideTween = null;
    [SerializeField] 
    public UITweenController summaryVSNextInfoShowTween = null; 
    [SerializeField]
    public UITweenController summaryBlitzShowTween = null;    
    [SerializeField]
    public UITweenController summaryFeudOppInfoShowTween = null;
    [SerializeField]
    public UITweenController summaryFeudOppInfoHideTween = null;
    [SerializeField]
    public UITweenController summaryFeudAllyInfoShowTween = null;
}
