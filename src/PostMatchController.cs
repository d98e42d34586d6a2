/*
 * Runs the results screen shown after a battle, with separate PVE and PVP paths.
 * TriggerVictoryBanner plays the win or defeat banner. ShowPostMatchScreen then waits until the
 * battle HUD reports that its banner is done and calls DoShowPostMatchScreen, which records
 * achievements, progression and analytics, builds hidden reward tiles and starts RewardSequence.
 * From there control moves through a chain of coroutines and tween completion callbacks: the
 * guaranteed drop, loot-gem counting that unlocks loot containers at milestones, container
 * reveals, reward counting, and finally the advance button or the PVP level and button steps.
 * Shared flags link the steps: a click seen in Update sets mSkipTriggered to fast-forward
 * whichever count is running, and StopWhileGuaranteed holds RewardSequence until the
 * guaranteed-drop step clears it. The exit handlers may first refresh wrestler and color TP data
 * from the server, then leave for the front end or for a chosen return location.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

public class PostMatchController : MonoBehaviour
{
	/// <summary>
	/// Multiplier applied once in Start to every delay field below and to the duration and delay of
	/// every tween in the listed controllers; several coroutines also multiply their fixed waits by
	/// it. Values under 1 speed the sequence up, e.g. 0.5 turns the default 0.3 s
	/// StarActivateInterval into 0.15 s.
	/// </summary>
	public float PlaySpeed = 0.5f;
	
	[Header("Tween Controllers")]
	public UITweenController PostMatchVictoryShowTween;
	public UITweenController PostMatchDefeatedShowTween;
	public UITweenController PostMatchPVEMatchInfoTween;
	public UITweenController PostMatchPVPMatchInfoTween;
	public UITweenController PostMatchVictoryPVEShowLootTween;
    public UITweenController PostMatchShowTween; //display post match panel
	public UITweenController PostMatchHideTween; 
	public UITweenController PostMatchPVPShowTween;
	public UITweenController PostMatchPVPHideTween;
	public UITweenController PostMatchShowIconCheckTween;
    public UITweenController PostMatchShowResultsGuaranteedTween;

    public UITweenController PostMatchPVEDefeatPt1Tween;
    public UITweenController PostMatchPVEDefeatPt2Tween;
    public UITweenController PostMatchPVEDefeatPt3Tween;

	/// <summary>
	/// One controller per star; the star coroutines play the first N of them, where N is
	/// RewardManager.GetStarCount for the result.
	/// </summary>
	public UITweenController[] StarsActivateTween;     
	/// <summary>
	/// Seconds waited after each star lights, after scaling by PlaySpeed in Start.
	/// </summary>
	public float StarActivateInterval = 0.3f;          
    /// <summary>
    /// Base duration that sets how fast reward tiles and loot-gem counters tick up each frame; a
    /// full loot bar takes this long.
    /// </summary>
    public float RewardCountingTime = 0.5f;           
    /// <summary>
    /// Pause before the reward panel appears, and again before PVE reward tiles start counting.
    /// </summary>
    public float TimeBetweenSegments = 0.3f;     

    public bool is_r16_version = false;

    
	[Header("PVEMatchInfo")]
	public UnityEngine.UI.Text BookName;
	public UnityEngine.UI.Text ChapterName;
	public UnityEngine.UI.Text QuestName;
	public UnityEngine.UI.Text DifficultyText;

	[Header("PVPMatchInfo")]
	public UnityEngine.UI.Text BookNamePVP;
	public UnityEngine.UI.Text ChapterNamePVP;
	public UnityEngine.UI.Text QuestNamePVP;
	public UnityEngine.UI.Text DifficultyTextPVP;

	[Header("Prefabs & Anchors")]
	public Transform GuaranteedItemSlotParent;
	public Transform GuaranteedItemSlot;
	public GameObject GuaranteedIconCheck;
    public UnityEngine.UI.Text GuaranteedLabel;
	public GameObject RewardTilePrefab;

    private RewardManager.QuestRewards mQuestRewardsPVPOpponent = null;
	
	[Header("Rewards")]
	public UnityEngine.UI.VerticalLayoutGroup PVERewardTileGrid;
    /// <summary>
    /// Two tile lists, one per grid index, allocated in OnEnable. DoShowPostMatchScreen adds
    /// exactly one entry to its reward list, so only index 0 receives tiles, and
    /// AddFameBonusFromGrid reads that list.
    /// </summary>
    private List<RewardTileScript>[] mRewardTiles = new List<RewardTileScript>[2];
    private List<RewardTileScript> mRewardTilesPVPOpponent = new List<RewardTileScript>();

	//Victory  
	[Header("UX Flow")]
	[SerializeField] private UnityEngine.UI.Button mButtonAdvance;
	[SerializeField] private LORNETIAText mButtonAdvanceText;

	/// <summary>
	/// Raised when a looted or guaranteed reward carries a Poster; on exit it makes the handlers
	/// fetch wrestler and then color TP data from the server before leaving the scene.
	/// </summary>
	private bool mWrestlerDataUpdateRequired = false;
	private WrestlerItem FakeRecruit = null;
	
	[Header("Loot Counter")]		
	public GameObject[] LootItemSpawnPoints;
	public GameObject ContainerPrefab;
	public Transform LootItemGrid;
	public RewardTileScript LootGemCounter;
	public UnityEngine.UI.Image LootGemCounterFill;
	/// <summary>
	/// One milestone tick tween per required gem threshold; mTicksTweenDone makes each play at most
	/// once per match.
	/// </summary>
	public UITweenController[] TicksTween;

    /// <summary>
    /// Loot containers created for non-null looted entries, in ItemLooted order; the counting loops
    /// unlock entry i once the counter reaches threshold i.
    /// </summary>
    public List<GachaContainerTileScript> LootedTileInGrid = new List<GachaContainerTileScript>();

    /// <summary>
    /// Sized for three milestones, the same count the counter's SetMilestoneTicks calls take from
    /// the required gem list.
    /// </summary>
    private bool[] mTicksTweenDone = new bool[3];
	
    [Header("PVP Post Match")]
    public UITweenController[] PVPVictoryTweenSeries;
	public UITweenController[] PVPVictorySkipStateTweens;

	public UITweenController[] PVPDefeatTweenSeries;
	public UITweenController[] PVPDefeatSkipStateTweens;

    [Header("PVP Tween Step Delays")]
    [SerializeField]
    private float Step1Delay_VictoryPVP = 0.5f;
    [SerializeField]
    private float Step2Delay_VictoryPVP = 0.5f;
    [SerializeField]
    private float Step3Delay_VictoryPVP = 0.5f;
    [SerializeField]
    private float Step4Delay_VictoryPVP = 0.5f;
    [SerializeField]
    private float Step5Delay_VictoryPVP = 0.5f;
    [SerializeField]
    private float Step1Delay_DefeatPVP = 0.5f;
    [SerializeField]
    private float Step2Delay_DefeatPVP = 0.5f;
    [SerializeField]
    private float Step3Delay_DefeatPVP = 0.5f;

    /// <summary>
    /// Indices into PVPVictoryTweenSeries; the Skip members restart at 0, so they share values with
    /// Banner, Trophies and TrophyBonus and only make sense as indices into a separate array.
    /// </summary>
    private enum PVPTweenStateVictory
    {
        Banner = 0,
        Trophies, 
        TrophyBonus,
        Fame,
        Level,  
        Buttons,  
        SkipBannerTrophies = 0,
        SkipFame,
        SkipFinal        
    }
    /// <summary>
    /// Indices into PVPDefeatTweenSeries; as in the victory enum, the Skip members restart at 0 and
    /// overlap Banner and Trophies.
    /// </summary>
    private enum PVPTweenStateDefeat
    {
        Banner = 0,
        Trophies,
        Fame, 
        Prompt,  
        SkipBannerTrophies = 0,
        SkipFinal
    }
    
    //Non Tween Gameobj to set active  
    public Transform PVPLootGemTileSpawnPoint;
    public RewardTileScript PVPLootGemCounter;
    public UnityEngine.UI.Image PVPLootGemCounterFill;
    public GameObject[] PVPFillBarTicks;

    /// <summary>
    /// Used in place of LootItemSpawnPoints when the state is PVP, indexed the same way by looted
    /// entry.
    /// </summary>
    public GameObject[] PVPLootItemSpawnPoints;
    public UITweenController[] PVPTicksTween;
        
    public UITweenController[] PVPStarsActivateTween;

    /// <summary>
    /// Filled by PopulatePVPLeagueInfo as soon as the PVP panel starts to show.
    /// </summary>
    public UnityEngine.UI.Text TrophyPointsTotal;
    public UnityEngine.UI.Text TrophyPointsBonus;
    public UnityEngine.UI.Text WinStreakCount;
    public UnityEngine.UI.Text WinStreakBonus;
    public UnityEngine.UI.Text FamePointsTotal;
    public UnityEngine.UI.Text PlayerRank;
    public UnityEngine.UI.Text PlayerRankPoints;
    public UnityEngine.UI.Text RankPointsGained;
    public UnityEngine.UI.Text PlayerLevelPVP;
    public UnityEngine.UI.Text PlayerXPBarPVP;
    public UnityEngine.UI.Text PlayerXPGainedPVP;
    

    public UnityEngine.UI.Image RankProgressFill;
	public AudioClip StarSound;
    /// <summary>
    /// Loop sound started while stars light when the star count is above one, and stopped by the
    /// exit handlers.
    /// </summary>
    public AudioClip YesLoop;
	
    /// <summary>
    /// Destroyed in Start for English; for any other language its authored text is used as a
    /// localization key and the result is wrapped in parentheses.
    /// </summary>
    public UnityEngine.UI.Text VictorySubtitle;
	public UnityEngine.UI.Text DefeatedSubtitle;

    /// <summary>
    /// Shown only when SetPVPStackCount finds at least one unclaimed reward mail for the current
    /// tournament.
    /// </summary>
    public GameObject PVPStackObject;
    public UnityEngine.UI.Text PVPStackText;

	/// <summary>
	/// Pointed at the same list instance as LootedTileInGrid before reveals start;
	/// RevealMultipleGachaFlow reads it by index.
	/// </summary>
	public List<GachaContainerTileScript> MultiGachaContainerTiles = new List<GachaContainerTileScript>();
    /// <summary>
    /// Seconds between container reveals; unlike most delays it is not scaled by PlaySpeed.
    /// </summary>
    public float GachaRevealTweenInterval = 0.5f;

    /// <summary>
    /// Set by DoShowPostMatchScreen and exposed as PostMatchOpen. While it is still false, a cached
    /// deep link makes Update show the give-up prompt.
    /// </summary>
    private bool postMatchRunning = false;
    /// <summary>
    /// Banner completion callback. A null argument to TriggerVictoryBanner keeps an earlier
    /// callback; it is invoked once and then cleared.
    /// </summary>
    private EventDelegate.Callback mCallback;
    /// <summary>
    /// Gate between RewardSequence and the guaranteed-drop coroutines: set true before
    /// GuarangeedDropSequence starts, cleared by it when there is no tile, or by
    /// ResumeAfterGuaranteed.
    /// </summary>
    private bool StopWhileGuaranteed = false;

    /// <summary>
    /// Set through SetFFWarScore; sent with battle tracking and handed to the faction feud
    /// post-match screen. Stays 0 until set.
    /// </summary>
    protected int matchWarScore;
    protected Dictionary<string, object> scoreBreakdown;
	
	/// <summary>
	/// Recreates both tile lists on every enable, so they exist before DoShowPostMatchScreen adds
	/// to them and start empty for each enable.
	/// </summary>
	void OnEnable()
	{
        for (int i = 0; i < mRewardTiles.Length; i++)
        {
            mRewardTiles[i] = new List<RewardTileScript>();
        }
    }

	void Start()
	{
        //remove language subtitle if using English
        if (VictorySubtitle != null)
		{
			// The subtitle exists only to show a translation; for English the object is destroyed
			// and the field nulled so nothing touches it later.
			LanguageCode lCode = Language.CurrentLanguage();
			if (lCode.ToString().ToLower() == "en")
			{
				Destroy(VictorySubtitle.gameObject);
				VictorySubtitle = null;
			}
			else
			{
                // The label's authored text serves as the localization key, so this runs once; a
                // second pass would look up the already translated text.
                VictorySubtitle.text = "(" + LORNETIALocalization.Get(VictorySubtitle.text) + ")";
			}
		}
		
		if (DefeatedSubtitle != null)
		{
			if (Language.CurrentLanguage().ToString().ToLower() == "en")
			{
				Destroy(DefeatedSubtitle.gameObject);
				DefeatedSubtitle = null;
			}
			else
			{
                DefeatedSubtitle.text = "(" + LORNETIALocalization.Get(DefeatedSubtitle.text) + ")";
			}
		}

        // Delays and tweens are scaled exactly once, here. Tweens played before Start would still
        // use unscaled timings, and a second call would compound the scaling.
        AdjustAllDelaySpeeds();
        AdjustAllTweenSpeeds();

	}

    /// <summary>
    /// Multiplies each delay field by PlaySpeed in place, e.g. the 0.5 s defaults become 0.25 s at
    /// PlaySpeed 0.5.
    /// </summary>
    private void AdjustAllDelaySpeeds()
    {
        //pve 
        StarActivateInterval *= PlaySpeed;
        RewardCountingTime *= PlaySpeed;
        TimeBetweenSegments *= PlaySpeed;
        //pvp Victory
        Step1Delay_VictoryPVP *= PlaySpeed;
        Step2Delay_VictoryPVP *= PlaySpeed;
        // Both steps end up equal: with Step4 set to 0.8 and PlaySpeed 0.5, Step3 becomes 0.4 here
        // and Step4 becomes 0.4 on the next line, and Step3's own inspector value is never read.
        Step3Delay_VictoryPVP = Step4Delay_VictoryPVP * PlaySpeed;  // yes this looks like a mistake, but we swapped the tween step 3 and 4 so the delay has to be applied to the correct script
        Step4Delay_VictoryPVP *= PlaySpeed;
        Step5Delay_VictoryPVP *= PlaySpeed;
        //pvp Defeat
        Step1Delay_DefeatPVP *= PlaySpeed;
        Step2Delay_DefeatPVP *= PlaySpeed;
        Step3Delay_DefeatPVP *= PlaySpeed;
    }

    /// <summary>
    /// Every single controller and every array listed here must be assigned in the inspector,
    /// because they are dereferenced directly with no null check.
    /// </summary>
    private void AdjustAllTweenSpeeds()
    {
        AdjustTweenSpeeds(PostMatchVictoryShowTween);
        AdjustTweenSpeeds(PostMatchDefeatedShowTween);
        AdjustTweenSpeeds(PostMatchPVEMatchInfoTween);
        AdjustTweenSpeeds(PostMatchPVPMatchInfoTween);
        AdjustTweenSpeeds(PostMatchVictoryPVEShowLootTween);
        AdjustTweenSpeeds(PostMatchShowTween);
        AdjustTweenSpeeds(PostMatchHideTween);
        AdjustTweenSpeeds(PostMatchPVPShowTween);
        AdjustTweenSpeeds(PostMatchPVPHideTween);
        AdjustTweenSpeeds(PostMatchShowIconCheckTween);
        AdjustTweenSpeeds(PostMatchShowResultsGuaranteedTween);
        AdjustTweenSpeeds(PostMatchPVEDefeatPt1Tween);
        AdjustTweenSpeeds(PostMatchPVEDefeatPt2Tween);
        AdjustTweenSpeeds(PostMatchPVEDefeatPt3Tween);
        foreach (UITweenController controller in StarsActivateTween)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in TicksTween)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in PVPVictoryTweenSeries)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in PVPVictorySkipStateTweens)
        {
            AdjustTweenSpeeds(controller);
        }

        foreach (UITweenController controller in PVPDefeatTweenSeries)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in PVPDefeatSkipStateTweens)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in PVPTicksTween)
        {
            AdjustTweenSpeeds(controller);
        }
        foreach (UITweenController controller in PVPStarsActivateTween)
        {
            AdjustTweenSpeeds(controller);
        }
    }

    /// <summary>
    /// Scales duration and delay of each tween in the controller. Running it twice on the same
    /// controller compounds, e.g. a 1 s tween ends at 0.25 s with PlaySpeed 0.5.
    /// </summary>
    private void AdjustTweenSpeeds(UITweenController tweenController)
    {
        if (tweenController.Tweens != null)
        {
            for (int i = 0; i < tweenController.Tweens.Length; i++)
            {
                tweenController.Tweens[i].duration *= PlaySpeed;
                tweenController.Tweens[i].delay *= PlaySpeed;
            }
        }
    }

    /// <summary>
    /// Unregisters the OnClickExit back handler that DoShowPostMatchScreen registered, and only
    /// when a BackButtonManager instance exists.
    /// </summary>
    void OnDestroy()
    {
        if(Singleton<BackButtonManager>.HasInstance)
            Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickExit);
    }
	
	//Functions From Battle UI Controller for to work with anchor, PVE and PVP screens
	public bool PostMatchOpen { get { return postMatchRunning; } }
	
	/// <summary>
	/// Entry point for the end-of-battle banner. It sets the guaranteed label text for fight card
	/// or normal mode, then runs the PVE banner coroutine (banner, stars and sounds) or the PVP one
	/// (first tween of the series); either way mCallback fires once the banner finishes.
	/// </summary>
	public virtual void TriggerVictoryBanner(bool win, EventDelegate.Callback callback = null)
	{
		if (callback != null)
            mCallback = callback;

        if(Singleton<WPGame>.Instance.fightCardMode)
        {
            GuaranteedLabel.text = LORNETIALocalization.Get("!!FC_REWARD"); //Reward
        }
        else
        {
            GuaranteedLabel.text = LORNETIALocalization.Get("!!FIRST_VICTORY"); //First Victory Guaranteed
        }

		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			StartCoroutine(ShowVictoryBanner(win));
		}
		else
		{
            // The PVP steps read isVictory instead of taking the result as an argument, so it has
            // to be stored before the banner starts.
            isVictory = win;
			StartCoroutine(ShowVictoryBannerPVP(win));
		}
	}
	
	/// <summary>
	/// Public entry for the results panel. It preloads an interstitial when both the UI flag and
	/// the placement allow it, records the result for battle tracking, then defers the real work
	/// until the HUD banner is done.
	/// </summary>
	public virtual void ShowPostMatchScreen(bool win, WPBattleReward reward = null)
	{
        if (Singleton<UIManager>.Instance.InterstitialAds_Active && LeanplumVars.IsAdvertPlacementActive(WPAdsPlacementType.Interstitial))
        {
            LORNETIASingleton<WPAdsManager>.Instance.LoadInterstitial();
        }

        Singleton<WPAnalyticsManager>.Instance.SetWinForBattleDataTrack(win);

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            isVictory = win;
        }

        StartCoroutine(WaitForVictoryToBeDone(win, reward));
	}

    /// <summary>
    /// Polls once per frame; if the HUD never sets isVictoryBannerDone, the post-match screen never
    /// appears.
    /// </summary>
    IEnumerator WaitForVictoryToBeDone(bool win, WPBattleReward reward = null)
    {
        while (!Singleton<BattleHudController>.Instance.isVictoryBannerDone)
        {
            yield return null;
        }
        DoShowPostMatchScreen(win, reward);
    }
    
	/// <summary>
	/// Does all result bookkeeping and starts the display, in this order: reset per-match flags,
	/// snapshot HP for analytics, achievements, PVE star and progress saving with failure tracking,
	/// reward tile creation and RewardSequence, a direct tracking send when no sequence started,
	/// save, back handler, then gem counter setup.
	/// </summary>
	public void DoShowPostMatchScreen(bool win, WPBattleReward reward = null)
	{
        isVictory = win;
        mWrestlerDataUpdateRequired = false;
        postMatchRunning = true;
        // Cleared so TriggerLootSequence runs once for this match.
        mTriggerLootSequenceStarted = false;
	    
	    //USER HP  		
        int[] teamHP = new int[Singleton<WPGame>.Instance.UserPlayers.Length];
		for(int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; i++)
        	teamHP[i] = (int)Singleton<WPGame>.Instance.UserPlayers[i].HP;

        int[] enemyTeamHP = new int[Singleton<WPGame>.Instance.OpponentPlayers.Length];
		for(int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
        	enemyTeamHP[i] = (int)Singleton<WPGame>.Instance.OpponentPlayers[i].HP;
        	
        
       if(win)
       {
			if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Win_PVP, 1);
			}
			else
			{
				GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Win_PVE, 1);
				GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Daily_Win_PVE, 1); //6.4.0 daily win
				
				// Medal Of Solidarity Achievement For Faction Collection Unlock
				QuestData currentQuestData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

				if (currentQuestData != null && currentQuestData.IsBoss && !Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
					GameAchievementDataDataManager.Instance.CheckPVE_FactionMS(currentQuestData);
			}			
        }

        Singleton<WPAnalyticsManager>.Instance.SetEndHPParametersForBattleDataTrack(teamHP);
        Singleton<WPAnalyticsManager>.Instance.SetEndHPParametersOpponentForBattleDataTrack(enemyTeamHP);

        //DEFEAT PVE
        if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            if (!win)
            {
                ShowPVEDefeat();
            }
            else
            {
		   		// Reached only for a PVE win; CurrentActiveQuest must be set, since its League is
		   		// read without a null check.
		   		QuestData questData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
		   		LeagueData leagueData = questData.League;

                //Save Star Counts
                if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) //only show this for PVE matches
                {
                    int diff = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
                    WPPVEProgressionData pveData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;

                    // Completion and new lists are touched only while the quest's league is
                    // active.
                    if (LeagueDataManager.IsLeagueActive(leagueData))
                    {
                        int quest_star_count = -1;
                        // A quest with fewer than one recorded star counts as never cleared, so it
                        // gets a clearfirsttime flag before the new star count is stored below.
                        pveData.GetQuestStarCount(diff, questData, out quest_star_count);
                        if (quest_star_count < 1)
                        {
                            pveData.AddQuestToNewList(diff, questData, "clearfirsttime", 1);
                        }

                        pveData.AddQuestToCompList(diff, questData, RewardManager.GetStarCount(win));

                        //Check for a chance at "getting" the NEW badges for next quests
                        if (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
                        {
                            // Each following quest still locked on this difficulty gets a
                            // completion entry of -1 and a new flag.
                            foreach (QuestData next_q in Singleton<PlayerInfoScript>.Instance.StateData.NextQuests)
                            {
                                if (!pveData.IsQuestUnlocked(diff, next_q, null))
                                {
                                    // -1 here just sets the star to 0 cuz if it has a star value, it will mess up the pause menu star track (try calling GetGameCounts and see for yourself)
                                    pveData.AddQuestToCompList(diff, next_q, -1);
                                    pveData.AddQuestToNewList(diff, next_q, "new", 1);
                                }
                            }
                        }
                    }

                    //6.3.0 need to know when a match is won for attribute tracking
                    if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
                        pveData.WonQuestInLastPVEBattle = questData.ID;
                }
            }

            // Loss counting and completion attributes are updated for PVE results only.
            HandleLeanplumTracking(win);
        }

        // Records whether a RewardSequence took over the battle tracking send; if not, it is sent
        // directly further down.
        bool rewardSequenceStarted = false;

        //Show Rewards - personal compiled rewards (including gacha), just display panel
        if (((!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && win) || Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) )
        {
            //show win/draw/loss Reward
			List<RewardManager.QuestRewards> rewardList = new List<RewardManager.QuestRewards>();

            if (win)
            {
                RewardManager.DebugForceReward();
            }
			
			if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
			{
				// In PVP the client-side quest reward is built first, and the server battle reward
				// is merged in when one was received.
				RewardManager.GetClientQuestReward(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, win);
				
				if (ICMultiplayer.lastPVPBattleReward != null)
				{
					RewardManager.AddPVPBattleReward(ICMultiplayer.lastPVPBattleReward, win);
				}
			}
			
			// Before the FTUE is complete, rewards are accumulated here with a freshly filled
			// battle transaction.
			if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
	        {
                //SET INFO
                WPAnalyticsTransaction transaction = Singleton<WPAnalyticsManager>.Instance.SetBasicInfoForBattleGameTransaction();

                //6.5.3 add it in first!
                RewardManager.AccumulateRewards(true, transaction);
	        }
	    
		    if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
	        	// Faction feud replaces RewardManager.mQuestRewards with a new QuestRewards whose
	        	// ItemLooted holds these three fixed entries, so the tiles and loot grid below use
	        	// it instead of what was compiled above.
	        	RewardManager.QuestRewards ff_win = new RewardManager.QuestRewards();
	        	
	        	List<RewardEntry> ff_items = new List<RewardEntry>();
	        	RewardEntry ff_drop01 = new RewardEntry("FF_LootBox_Health", 2, 0);
	        	RewardEntry ff_drop02 = new RewardEntry("FF_LootBox_Health", 3, 0);
	        	RewardEntry ff_drop03 = new RewardEntry("FF_LootBox_Health", 5, 0);
	        	ff_items.Add(ff_drop01);
	        	ff_items.Add(ff_drop02);
	        	ff_items.Add(ff_drop03);
	        	
	        	ff_win.ItemLooted = ff_items;
	        	
	        	RewardManager.mQuestRewards = ff_win;
	        }
	        
            // rewardList gets exactly one entry, so the loop below runs once, with index 0.
            rewardList.Add(RewardManager.mQuestRewards);

            //populate 1 or 2 grids depending on win/lose
            for (int gridPopulateIndex = 0; gridPopulateIndex < rewardList.Count; gridPopulateIndex++)
			{

                UnityEngine.UI.VerticalLayoutGroup grid = PVERewardTileGrid;
               
                if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
				{
	                
				    // A positive XP total gets its own tile first, built from a currency ID of the
				    // form PlayerRankXP:amount, e.g. PlayerRankXP:120 for 120 XP.
				    if (RewardManager.mQuestRewards.XP > 0)
				    {
    
                		GameObject xpTileObj = UnityExtensions.InstantiateAsChild(grid.transform, RewardTilePrefab);
	                	RewardTileScript pveXpReward = xpTileObj.GetComponent<RewardTileScript>();
	                	mRewardTiles[gridPopulateIndex].Add(pveXpReward);
	                	pveXpReward.TileMode = RewardTileMode.Currency;
				    
	                	string xpID = string.Format("PlayerRankXP:{0}", RewardManager.mQuestRewards.XP); //custom xp entry
		        
				        RewardEntry entryXP = new RewardEntry(xpID, null, null);
				        pveXpReward.Populate(entryXP);
				        // Tiles are created inactive; RewardSequence activates and counts them one
				        // at a time.
				        xpTileObj.gameObject.SetActive(false);
                    }

				    //CREATE POST MATCH REWARDS (the panel AFTER an individual match)
				    //NOW USING MULTIPLE CURRENCY COMPILED FROM THE REWARD MANAGER 
				    for (int i = 0; i < rewardList[gridPopulateIndex].CurrencyLooted.Count; i++)
				    {
				        GameObject rewardTileObj = UnityExtensions.InstantiateAsChild(grid.transform, RewardTilePrefab);
				        RewardTileScript rewardTile = rewardTileObj.GetComponent<RewardTileScript>();
				        mRewardTiles[gridPopulateIndex].Add(rewardTile);


				        // The currency ID picks the tile mode, which later decides which show
				        // tween plays and whether the counted amount keeps its sign on a loss.
				        if (rewardList[gridPopulateIndex].CurrencyLooted[i].ItemRewarded.Currency.ID == "PVPRankPoint")
				        {
				            rewardTile.TileMode = RewardTileMode.PostMatchRankPoint;
				        }
                        else if(rewardList[gridPopulateIndex].CurrencyLooted[i].ItemRewarded.Currency.ID == "PVPFamePoint")
                        {
                            rewardTile.TileMode = RewardTileMode.PostMatchFamePoint;
                        }
				        else  //STANDARD  "Gem Cluster TP"
				        {
				            rewardTile.TileMode = RewardTileMode.Currency;
				        }


				        rewardTile.Populate(rewardList[gridPopulateIndex].CurrencyLooted[i]);
				        rewardTileObj.gameObject.SetActive(false);
				    }	
				}
				
				// True for the last grid, whose sequence sends battle tracking when it ends.
				bool _track_data_send = gridPopulateIndex == rewardList.Count - 1;
				
				if (gridPopulateIndex == 0)
				{
					// Index 0 is the player's grid and uses the real result; a second grid would
					// count as the opponent with the result inverted.
					StartCoroutine(RewardSequence(mRewardTiles[gridPopulateIndex], true, win, _track_data_send));
				}
				else
				{
					StartCoroutine(RewardSequence(mRewardTiles[gridPopulateIndex], false, !win, _track_data_send));
				}

                rewardSequenceStarted = true;
            }
        }
		
		// Fight card battles carry the card's transaction ID into tracking; every other battle
		// sends an empty string.
		string fightCardTransactionID = string.Empty;
		if (Singleton<WPGame>.Instance.fightCardMode && Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			QuestData currentQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (currentQuest != null)
			{
				FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentQuest.League.ID);
				if(fightCard!=null)
				{
					fightCardTransactionID = fightCard.TransactionID;
				}
			}
		}
		
        // Only a PVE defeat reaches this send, because every other case started a RewardSequence
        // that sends at its end.
        if (!rewardSequenceStarted)
        {
            Singleton<WPAnalyticsManager>.Instance.SendBattleDataTrack(win, RewardManager.GetStarCount(win), (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount, matchWarScore, scoreBreakdown, fightCardTransactionID);    //battle data tracking
        }
   
        Singleton<PlayerInfoScript>.Instance.SaveWP();
      
       	// The back button then runs the same exit as the exit button.
       	Singleton<BackButtonManager>.Instance.AddBackCall(OnClickExit);
        
		// Counter setup runs as a coroutine, after a 0.05 s wait.
		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			StartCoroutine(PopulateLootGemCounter());
		}
		else
		{
			StartCoroutine(PopulateLootGemCounterPVP());
		}

	}
	
	/// <summary>
	/// Counts consecutive losses on one quest: losing the quest that failed last increments the
	/// count, losing another resets it to 1, so losing A, A, B gives 1, 2, 1. A win after the FTUE
	/// resets count and ID, and records completed quest, circuit and tour IDs as user attributes,
	/// sending empty strings when no league or book unlock is recorded.
	/// </summary>
	private void HandleLeanplumTracking(bool win)
	{
	    //@LP Failed Quest 
		if(!win)
		{
			if(Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID == Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount++;
			}
			else
			{
				Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 1;
			}
			
			Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", 
		  		Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, true); //@LP "Increment for each loss. Reset after the quest is completed".
			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
		}
		else if(Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 0; //"Reset after the quest is completed".
			Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = string.Empty; //"Reset after the quest is completed".
			Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", 
			                                                                   Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, false); 
			Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_quest", 
		   	            Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID, false);
		   		
		   	WPPVEProgressionData pveProgData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
			// These unlock markers decide whether the league ID and book ID are reported below or
			// left empty.
			string newbookunlock = pveProgData.GetUnlockFeature("unlock_book");
			string newleagueunlock = pveProgData.GetUnlockFeature("unlock_league");
			string questID = string.Empty;
					
		    if(!string.IsNullOrEmpty(newleagueunlock))
		    {
		        questID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.ID;
		    }
		    Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_circuit", 
				                                                                   questID, false);
		    	
		    string bookID = string.Empty;
			if(!string.IsNullOrEmpty(newbookunlock))
			{
				bookID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookID;
			}
		    Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_tour", 
		                                                                   bookID, true);
		}
	}
	
	 /// <summary>
	 /// Plays the banner tween for the result, waits until it stops, then lights the stars one per
	 /// interval with a sound. mCallback runs only after the stars, so a caller waiting on it sees
	 /// the whole banner.
	 /// </summary>
	 private IEnumerator ShowVictoryBanner(bool win)
    {    
        Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(win);
	    
        UITweenController showTween = (win) 
                                        ? this.PostMatchVictoryShowTween : this.PostMatchDefeatedShowTween;
      
        showTween.Play();
        
        while (showTween.AnyTweenPlaying())
            yield return null;
       
        int starCount = RewardManager.GetStarCount(win);
        
        // With 2 stars and 3 tweens, tweens 0 and 1 play, each followed by a wait, and index 2 is
        // passed over.
        for (int i = 0; i < this.StarsActivateTween.Length; ++i)
        {
            if (starCount > i)
            {
                this.StarsActivateTween[i].Play();
                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(StarSound);
                
                yield return new WaitForSeconds(this.StarActivateInterval);
            }
        //play in loop.
        if(starCount > 1)
        {
            Singleton<LORNETIASoundPlayer>.Instance.PlayLoopSound(YesLoop);
        }
        
        if(starCount > 2)
        {
            Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
        }
        
        }
       
        if (this.mCallback != null)
        {
            this.mCallback.Invoke();
            this.mCallback = null;
        }
    }
	
	 /// <summary>
	 /// Only the first tween of the chosen series plays here; its completion callback invokes
	 /// mCallback once and clears it. The coroutine itself ends one frame later without waiting for
	 /// the tween.
	 /// </summary>
	 private IEnumerator ShowVictoryBannerPVP(bool win)
    {   
        Singleton<LORNETIAMusicController>.Instance.PlayVictoryMusic(win);
	    
        UITweenController showTween = (win) 
                                        ? this.PVPVictoryTweenSeries[0] : this.PVPDefeatTweenSeries[0];
        
        showTween.PlayWithCallback(delegate()
        {    
            if (this.mCallback != null)
            {
                this.mCallback.Invoke();
                this.mCallback = null;
            }           
        }, true);
        
        yield return null;
    }
	
	
	
	//PVP STUFF

	private bool isVictory = false;
	
	private void ActivateStarsPVP()
    {
        StartCoroutine(ShowStarsPVP());    
    }
    
    /// <summary>
    /// Same star lighting as the PVE banner, using the PVP star tweens and no loop sound.
    /// </summary>
    private IEnumerator ShowStarsPVP()
    {    
        int starCount = RewardManager.GetStarCount(isVictory);
        
        for (int i = 0; i < this.PVPStarsActivateTween.Length; ++i)
        {
            if (starCount > i)
            {
                this.PVPStarsActivateTween[i].Play();
                Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(StarSound);
                
                yield return new WaitForSeconds(this.StarActivateInterval);
            }
        }
    }
    
    private void PopulatePVEMatchInfo()
    {
        string bookName = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookName;
        string leagueName = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.Name;
        string questName = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.LevelName;

        this.BookName.text = this.BookNamePVP.text = LORNETIALocalization.Get(bookName);
        this.ChapterName.text = this.ChapterNamePVP.text = LORNETIALocalization.Get(leagueName);
        this.QuestName.text = this.QuestNamePVP.text = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.LevelNo + ":" + LORNETIALocalization.Get(questName);

        if (this.DifficultyText)
        {
            string difficultyName = "Normal";
            switch (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty)
            {
                case 0:
                    difficultyName = LORNETIALocalization.Get("!!MODE_NORMAL");

                    break;
                case 1:
                    difficultyName = LORNETIALocalization.Get("!!MODE_HARD");

                    break;
                case 2:
                    difficultyName = LORNETIALocalization.Get("!!MODE_HELL");

                    break;
            }
            
            this.DifficultyText.text = this.DifficultyTextPVP.text = "Difficulty : " + difficultyName;
        }

    }
    
   
    /// <summary>
    /// Main reward display. It waits, shows the panel, then on a win waits for the guaranteed step.
    /// For PVE it plays the loot tween, counts loot gems and starts container reveals, then counts
    /// each reward tile. For PVP it hands off to the tween chain. It ends by sending tracking when
    /// asked, showing the end buttons and unlocking input.
    /// </summary>
    private IEnumerator RewardSequence(List<RewardTileScript> rewardTiles, bool isPlayer, bool win, bool _track_data_send)
    {
        yield return new WaitForSeconds(this.TimeBetweenSegments);
      
        if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            PostMatchShowTween.Play();
        }
        else
        {
            PostMatchPVPShowTween.Play();
        }
      
        // PVP labels and level-up from battle XP are applied as soon as the panel shows, before
        // any counting.
        if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            PopulatePVPLeagueInfo(win);
        }
        
        yield return new WaitForSeconds(0.5f * PlaySpeed);
      
		// The flag is raised before the coroutine starts, so the wait below cannot pass on the
		// first frame.
		if (win) 
		{
            StopWhileGuaranteed = true; //this variable handled in guaranteed drop sequence
            StartCoroutine(GuarangeedDropSequence());
        }
        
        //WAIT HERE
        while (StopWhileGuaranteed)
        {
            yield return null;
        }
        

      
		if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
	   		if (win)
	    	{
	        	PostMatchVictoryPVEShowLootTween.Play();
	    	}
	  
	   		if (win)
	  		{
	    	 	while(PostMatchVictoryPVEShowLootTween.AnyTweenPlaying())
				{ 
	     	 		yield return null;
				}
		
                yield return new WaitForSeconds(1.0f * PlaySpeed);

                PopulateLootGemsInGridPostMatch();
                // Waits only for the gem counting loop; the container reveal it triggers runs
                // alongside the tile counting below.
                yield return StartCoroutine("LootRevealSequence");
            }

        
            //6.4.7 not show xp gain before reward sequence
            yield return new WaitForSeconds(TimeBetweenSegments );
            
            //6.4.7 Level static label problem after active level up.
            //Save Level before any counting
            int xpAdded = rewardTiles.Sum(t => t.Reward.ItemRewarded.IsCurrencyCategory(CurrencyCategoryEnum.PlayerRankXP) ? t.Reward.Amount : 0);                                       
            int trackedXp = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP - xpAdded;                    
            XPLevelData trackedPlayerLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(trackedXp);
                 
            foreach (RewardTileScript tile in rewardTiles)
            {
                //Allow skipping to work
                mAcceptClick = true;
                
                bool xp_reward = tile.Reward.ItemRewarded.IsCurrencyCategory(CurrencyCategoryEnum.PlayerRankXP);
                if (xp_reward)
                {
                    //6.4.7 Level static label problem after active level up.
                    tile.mLevelData = trackedPlayerLevelData;
                }
                
                int pre_addedIntPlayer = 0;
                
                tile.gameObject.SetActive(true);
				
                if (tile.TileMode == RewardTileMode.PostMatchRankPoint)
                {
                    tile.ShowRankTween.Play();
                }
                else if(tile.TileMode == RewardTileMode.PostMatchFamePoint)
                {
                    tile.ShowFameTween.Play();
                }
                else
                {
                    tile.ShowCurrencyTween.Play();
                }
                yield return new WaitForSeconds( 0.2f * PlaySpeed );
                
                float addedPlayer = 0f;
                int addedIntPlayer = 0;
                // The per-frame step assumes 60 frames per second: 120 over 0.25 s gives 120 /
                // 0.25 / 60 = 8 per frame, about 15 frames. Tiles outside the player's grid get a
                // step of 0.
                float mAddPerFramePlayer = (isPlayer) ? tile.Reward.Amount / RewardCountingTime / 60 : 0f;
                
                if(isPlayer)
                {
                    Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
                }
                
                // Runs until the shown integer reaches the tile amount; a tile of 0 moves straight
                // on.
                while (addedIntPlayer < tile.Reward.Amount)
                {
                    // A skip adds what is left to the next level, capped at the tile amount, so
                    // each click stops at the next level-up instead of the end. E.g. 300 to level
                    // with a 200 tile adds 200 and finishes the tile.
                    if (mSkipTriggered)
                    {
                       int needToFill = trackedPlayerLevelData.mRemainingXPToLevelUp;
                       needToFill = Mathf.Min(needToFill, tile.Reward.Amount);
                       mSkipTriggered = false;
                       
                        addedPlayer += needToFill;
                    }
                    else
                    {
                        addedPlayer += mAddPerFramePlayer;
                    }
                    
                    // CeilToInt makes the first frame show at least 1.
                    addedIntPlayer = Mathf.CeilToInt(addedPlayer);
                    
                    if (addedIntPlayer > tile.Reward.Amount)
                    {
                        addedIntPlayer = tile.Reward.Amount;
                    }
                       
                    // On a loss, amounts show as negative, except fame tiles.
                    bool keepRewardSign = win;
                    if(tile.TileMode == RewardTileMode.PostMatchFamePoint)
                    {
                        keepRewardSign = true; //Always add fame in the match reward sequence. Deduction is handled in match controller.
                    }
                    
                    tile.RewardAdded = (keepRewardSign) ? addedIntPlayer : -addedIntPlayer;
                    tile.CurrentRewardAmount = tile.CurrentRewardAmountStartVal + tile.RewardAdded;
                    
                    //6.4.7 level up check for xp gained add       
                    if(xp_reward)
                    { 
                        // Only the increase since the last frame feeds trackedXp, so each point is
                        // added once.
                        int inc = addedIntPlayer - pre_addedIntPlayer;
                        pre_addedIntPlayer = addedIntPlayer;
                        trackedXp += inc;
                        
                        XPLevelData updatedPlayerLevelData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelDataAt(trackedXp);
                        // Compares the level before and after this frame's XP so any level-up
                        // notices can be raised; they are then shown below.
                        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUp(
                                                                                trackedPlayerLevelData.mCurrentLevel,
                                                                                updatedPlayerLevelData.mCurrentLevel,  false);
                        //Can't auto-update to garantee correct counting overflow.
                        trackedPlayerLevelData = updatedPlayerLevelData;
                        //Each tile needs own level data cuz of animating
                        tile.mLevelData = trackedPlayerLevelData;

                        // Each queued rank-up notice is shown and waited on until it closes,
                        // pausing the count and its sound; mAcceptClick is re-armed after each so
                        // clicks can skip again.
                        GameNoticeNode node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
                        while (node != null)
                        {
                            Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);
                            if(node!=null)
                            {
                                StartCoroutine(PlayerRankUpSequence(node));
                                while(mRankUpSequence)
                                {
                                    yield return new WaitForSeconds(0.1f * PlaySpeed);
                                }
                            }
                            
                            node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
                            Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
                            mAcceptClick = true;
                        }
                    }
                    yield return null;      
                }

                Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);
            
                yield return new WaitForSeconds(0.2f * PlaySpeed);
            }
    		
          
            ShowPostMatchAfterReward();
            UnblockToastMessages();
		}
		else //pvp victory sequence
		{
            // PVP uses the tween chain instead of tile counting.
            ShowPVPTweenSeries(win);
		}
		
		string fightCardTransactionID = string.Empty;
		if (Singleton<WPGame>.Instance.fightCardMode && Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			QuestData currentQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			if (currentQuest != null)
			{
				FightCard fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentQuest.League.ID);
				if(fightCard!=null)
				{
					fightCardTransactionID = fightCard.TransactionID;
				}
			}
		}

        
        // Only the last grid sends tracking; a grid that does not send calls
        // ShowPostMatchAfterReward here instead.
        if(_track_data_send)
        {
		    Singleton<WPAnalyticsManager>.Instance.SendBattleDataTrack(win, 
	            RewardManager.GetStarCount(win), (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount, matchWarScore, scoreBreakdown, fightCardTransactionID); 
            

            //PVE Match - victory result - no track send - defeat result - last track send //match warscore - last track send
            if(!win && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
                ShowPostMatchAfterReward();
        }
        else
        {
            ShowPostMatchAfterReward();
        }
    
		// Input is released at the end of both paths, even while the PVP tween chain may still be
		// running.
		InputLock.Unlock();
    }
	
    /// <summary>
    /// Fills the guaranteed panel; when no tile was created it releases the gate at once. Otherwise
    /// it shows the slot, waits, and lets ResumeAfterGuaranteed release it.
    /// </summary>
    private IEnumerator GuarangeedDropSequence()
    {

        PopulateGuaranteedPanel();
        
        if(mGuaranteedTile == null)
        {
            StopWhileGuaranteed = false;
            yield break;
        }
        
	    GuaranteedItemSlotParent.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f * PlaySpeed);

        //6.5.4.fix to reinstate tutorial segement for guaranteed drop
		yield return StartCoroutine(ResumeAfterGuaranteed());

        yield return null;
    }
	
	/// <summary>
	/// Plays the check icon tween only when mIsFirstTime. OnClickAdvanceOnGuaranteed also starts
	/// it, in which case it clears the gate again.
	/// </summary>
	private IEnumerator ResumeAfterGuaranteed()
    {
     	yield return new WaitForSeconds(0.2f * PlaySpeed);
        
        if(mIsFirstTime)
        {
            PostMatchShowIconCheckTween.Play();
           
            yield return new WaitForSeconds(0.3f * PlaySpeed);
        }
        
        StopWhileGuaranteed = false;
    }
	
	//Handle loot count
	private void PopulateLootGemsInGridPostMatch()
	{
		for(int i=0; i < RewardManager.mQuestRewards.ItemLooted.Count; i++)
		{
			if(RewardManager.mQuestRewards.ItemLooted[i] == null)
				continue;
				
			//6.5.0 support for two separate loot sets
			GameObject container = (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) ? UnityExtensions.InstantiateAsChild(LootItemSpawnPoints[i], ContainerPrefab)
				: UnityExtensions.InstantiateAsChild(PVPLootItemSpawnPoints[i], ContainerPrefab);
				
			GachaContainerTileScript containerTile = container.GetComponent<GachaContainerTileScript>();
			
            containerTile.TileMode = GachaContainerTileMode.PostMatch;
            // Moves the container onto the loot grid's layer so it renders with the grid.
            UnityExtensions.ChangeLayer(container, LootItemGrid.gameObject.layer);
            containerTile.Populate(RewardManager.mQuestRewards.ItemLooted[i], PosterTileMode.DisplayOnly);
			containerTile.LockLoot();
            LootedTileInGrid.Add(containerTile);
            
            if (!mWrestlerDataUpdateRequired)
            {
                if (RewardManager.mQuestRewards.ItemLooted[i].ItemRewarded.Poster != null)
                    mWrestlerDataUpdateRequired = true;
            }
		}	
	}

    /// <summary>
    /// Fills the PVP result labels from ICMultiplayer.lastPVPBattleReward and
    /// lastTournamentPlayerData, applies level-up from the battle's XP and redraws the level UI.
    /// Both objects must be set before the panel shows.
    /// </summary>
    private void PopulatePVPLeagueInfo(bool win)
    {
        TrophyPointsTotal.text = (win) ? "+" + ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString() : ICMultiplayer.lastPVPBattleReward.rankpointdelta.ToString();
        TrophyPointsBonus.text = MiscParams.PVPFameBonusWinStreak.ToString();
		
		int iWinStreak = ICMultiplayer.lastPVPBattleReward.winstreak;
		int winstreakMax = PVPConfigDataManager.Instance.maxWinStreak;
		// The bonus uses the streak capped at maxWinStreak: streak 7, max 5 and fameBonus 10 gives
		// a bonus of 50, and the label shows the max text.
		int myWinStreak = (iWinStreak > winstreakMax) ? winstreakMax : iWinStreak;
		
        int iWinStreakBonus = PVPConfigDataManager.Instance.fameBonus * myWinStreak;
		
		WinStreakCount.text = iWinStreak >= winstreakMax ? LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + LORNETIALocalization.Get("!!MAX") : LORNETIALocalization.Get("!!PVP_WIN_STREAK_ALT") + ": " + iWinStreak;
		// A loss always shows a bonus of 0, whatever the streak.
		WinStreakBonus.text = win ? (iWinStreakBonus > 0 ? "+" : "") + iWinStreakBonus.ToString() : "0";
        FamePointsTotal.text = (win ? "+" : "") + ICMultiplayer.lastPVPBattleReward.famepointdelta.ToString();
        PlayerRank.text = ICMultiplayer.lastTournamentPlayerData.currentRank.ToString();
        PlayerRankPoints.text = ICMultiplayer.lastPVPBattleReward.rankpoint.ToString();
        RankPointsGained.text = "+" + ICMultiplayer.lastPVPBattleReward.xp.ToString();
        
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(ICMultiplayer.lastPVPBattleReward.xp);
        GameNoticeNode node = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
        
        XPLevelData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXpLevelData;
        
         playerData.PopulateUI(false, PlayerLevelPVP
                                    , PlayerXPBarPVP
                                    , null
                                    , RankProgressFill);
        
        StringBuilder strBuilder = new StringBuilder();
        
        strBuilder.Append("SCS: PVP Results Data");
        strBuilder.Append("\n").Append("Current Rank: ").Append(ICMultiplayer.lastTournamentPlayerData.currentRank);
        strBuilder.Append("\n").Append("Fame: ").Append(ICMultiplayer.lastTournamentPlayerData.fame);
        strBuilder.Append("\n").Append("Fame Last Milestone: ").Append(ICMultiplayer.lastTournamentPlayerData.fameLastMilestone);
        
        strBuilder.Append("\n").Append("League ID: ").Append(ICMultiplayer.lastTournamentPlayerData.leagueID);
        strBuilder.Append("\n").Append("Rank Point: ").Append(ICMultiplayer.lastTournamentPlayerData.rankpoint);
        strBuilder.Append("\n").Append("Win Streak: ").Append(ICMultiplayer.lastTournamentPlayerData.winStreak);
        
        strBuilder.Append("\n").Append("Fame Point: ").Append(ICMultiplayer.lastPVPBattleReward.famepoint);
        strBuilder.Append("\n").Append("Fame Point Delta: ").Append(ICMultiplayer.lastPVPBattleReward.famepointdelta);
        strBuilder.Append("\n").Append("Rank Point: ").Append(ICMultiplayer.lastPVPBattleReward.rankpoint);
        strBuilder.Append("\n").Append("Rank Point Delta: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointdelta);
        strBuilder.Append("\n").Append("Rank Point Delta Opponent: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointdeltaopponent);
        strBuilder.Append("\n").Append("Rank Point Opponent: ").Append(ICMultiplayer.lastPVPBattleReward.rankpointopponent);
        strBuilder.Append("\n").Append("XP: ").Append(ICMultiplayer.lastPVPBattleReward.xp);
        
        strBuilder.Append("\n").Append("PVP Fame Bonus Win Streak: ").Append(MiscParams.PVPFameBonusWinStreak);
   }
   


	/// <summary>
	/// Starts the PVP chain; every step branches on isVictory.
	/// </summary>
	private void ShowPVPTweenSeries(bool win)
	{
	    StartCoroutine(PVPVictorySeries_Delay1());
	}
    
	/// <summary>
	/// Victory chain: trophies, then stars and trophy bonus, then fame, loot containers and gem
	/// count, then reveals or level, then buttons. Defeat chain: trophies, fame, gem count, then
	/// the prompt.
	/// </summary>
	IEnumerator PVPVictorySeries_Delay1()
	{
        //banner and trophies animate
        if (isVictory)
        {
            yield return new WaitForSeconds(Step1Delay_VictoryPVP);
            
            // PlayWithCallback moves on to the next step when this tween finishes.
            PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Trophies].PlayWithCallback(PVPVictoryTweenStep2, true);
         
        }
	    else
	    {
            yield return new WaitForSeconds(Step1Delay_DefeatPVP);
	        
            PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Trophies].PlayWithCallback(PVPDefeatTweenStep2, true);
        }
	} 


      //trophy bonus and item reveal
    private void PVPVictoryTweenStep2()
	{
        //Animate stars
        ActivateStarsPVP();
        
		StartCoroutine(PVPVictorySeries_Delay2());
    }
    
    IEnumerator PVPVictorySeries_Delay2()
	{
        yield return new WaitForSeconds(Step2Delay_VictoryPVP);
        
		
		PVPVictoryTweenSeries[(int)PVPTweenStateVictory.TrophyBonus].PlayWithCallback(PVPVictoryTweenStep3, true);
	}
	

  //FAME
	private void PVPVictoryTweenStep3()
	{
        StartCoroutine(PVPVictorySeries_Delay3());
    }
    
    IEnumerator PVPVictorySeries_Delay3()
	{
        yield return new WaitForSeconds(Step3Delay_VictoryPVP);
        
        StartCoroutine(PVPVictoryTweenStep4());
    }
    
	/// <summary>
	/// Polls until the fame tween stops, then builds the loot containers and starts the PVP gem
	/// count.
	/// </summary>
	private IEnumerator PVPVictoryTweenStep4()
	{
        UITweenController FameTween = PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Fame];
		FameTween.Play();
        while(FameTween.AnyTweenPlaying())
        {    
			yield return null;
		}
		
		PopulateLootGemsInGridPostMatch();
		StartCoroutine(LootRevealSequencePVP());
		
	}
	
	//LEVEL UP MOVED
	private IEnumerator PVPVictoryTweenStep5()
	{
	    
        yield return new WaitForSeconds(Step4Delay_VictoryPVP);
        
        PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Level].Play();
        
        StartCoroutine(PVPVictorySeries_Delay5());
    }
    
    IEnumerator PVPVictorySeries_Delay5()
	{
        yield return new WaitForSeconds(Step5Delay_VictoryPVP);
        SetPVPStackCount();
        PVPVictoryTweenSeries[(int)PVPTweenStateVictory.Buttons].Play();
        
        
    }
	
	private void PVPDefeatTweenStep2()
	{
        StartCoroutine(PVPDefeatSeries_Delay2());
    }
    
    IEnumerator PVPDefeatSeries_Delay2()
	{
        yield return new WaitForSeconds(Step2Delay_DefeatPVP);
        
		
		PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Fame].PlayWithCallback(PVPDefeatTweenStep3, true);
	}
	
	private void PVPDefeatTweenStep3()
	{
        StartCoroutine(PVPDefeatSeries_Delay3());
    }
    
	IEnumerator PVPDefeatSeries_Delay3()
	{
        yield return new WaitForSeconds(Step3Delay_DefeatPVP);
        
		StartCoroutine(LootRevealSequencePVP());
	}
	
	/// <summary>
	/// Counts unclaimed mails in the PVP mailbox tagged with the current tournament ID, leaving out
	/// LeaderboardReward mails. Every mail there needs a notify_id entry, read by key, and
	/// lastActiveTournamentEntry must be set whenever the mailbox exists.
	/// </summary>
	private void SetPVPStackCount()
	{
        if (this.PVPStackObject == null || this.PVPStackText == null)
            return;
            
		Mailbox pvpMailBox = Singleton<MailManager>.Instance.GetMailBox("PVP");
		PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
		int unclaimCount = 0;
		if (pvpMailBox != null)
		{
			foreach (MailData mail in pvpMailBox.List)
			{
				bool isCurrentTournament = mail.CustomData.ContainsKey("tourney") && (string)mail.CustomData["tourney"] == entry.TournamentID;
				bool isFinishMail = (string)mail.CustomData["notify_id"] == "LeaderboardReward";
				if (isCurrentTournament && !mail.IsClaimed && !isFinishMail)//pre finish have zero rewards. ignore those and calculate only real reward mails.
				{
					unclaimCount++;
				}
			}
		}
		PVPStackObject.SetActive(unclaimCount > 0);
		PVPStackText.text = unclaimCount.ToString();
	}
	
    /// <summary>
    /// Resets the PVE counter after a short wait: fill 0, max from ThreeLootDropReq, ticks from the
    /// first three required counts, and text "0/" plus the last count, e.g. 0/30 for [10, 20, 30].
    /// The list needs at least three entries.
    /// </summary>
    private IEnumerator PopulateLootGemCounter()
    {
    	yield return new WaitForSeconds(0.05f);
    	
		List<int> gemcountList;
		gemcountList = RewardManager.GetListOfRequiredGemCount();
		int maxCount = gemcountList[gemcountList.Count - 1];
		LootGemCounterFill.fillAmount = 0;
		LootGemCounter.MaxLootGemCount = MiscParams.ThreeLootDropReq;
		
		LootGemCounter.SetMilestoneTicks(gemcountList[0], gemcountList[1], gemcountList[2]);
		LootGemCounter.Amount.text = "0/" + maxCount.ToString();
	}
	
	/// <summary>
	/// PVP version of the reset, with the max taken from the third PVPFameDropReq entry.
	/// </summary>
	private IEnumerator PopulateLootGemCounterPVP()
    {
    	yield return new WaitForSeconds(0.05f);
    	
		List<int> gemcountList;
		gemcountList = RewardManager.GetListOfRequiredGemCount();
		int maxCount = gemcountList[gemcountList.Count - 1];
		PVPLootGemCounterFill.fillAmount = 0;
		PVPLootGemCounter.MaxLootGemCount = MiscParams.PVPFameDropReq[2];
		PVPLootGemCounter.SetMilestoneTicks(gemcountList[0], gemcountList[1], gemcountList[2]);
		
        if (PVPLootGemCounter.Amount != null)
        {
            PVPLootGemCounter.Amount.text = "0/" + maxCount.ToString();
        }
	}

	/// <summary>
	/// Counts destroyed loot gems up on the PVE counter, easing the fill bar and unlocking
	/// container i when threshold i is reached, then calls TriggerLootSequence.
	/// </summary>
	private IEnumerator LootRevealSequence()
	{
		List<int> requiredGemCountList;
		requiredGemCountList = RewardManager.GetListOfRequiredGemCount();

        float addedPlayer = 0f;
        int addedIntPlayer = 0;
        int maxRequiredGem = MiscParams.ThreeLootDropReq;
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP == true)
            maxRequiredGem = MiscParams.PVPFameDropReq[2];

        int destroyedLootGemCount = (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount;
        // Counting time scales with the share of the max reached, so a full bar takes
        // RewardCountingTime. RewardCountingTime 0.25, max 30 and 15 gems give 0.125 s and 15 /
        // 0.125 / 60 = 2 gems a frame. With 0 gems the loop never runs.
        float lootGemCountingTime = RewardCountingTime / maxRequiredGem * destroyedLootGemCount; //always take same amount of time with any loot count
        float mAddPerFramePlayer = destroyedLootGemCount / lootGemCountingTime / 60f;
	    
        //Set milestone step thresholds for visual ticks
		LootGemCounter.MaxLootGemCount = maxRequiredGem;
		PVPLootGemCounter.SetMilestoneTicks(requiredGemCountList[0], requiredGemCountList[1], requiredGemCountList[2]);
		
		LootGemCounter.StartAmountTextAnim();
        Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
      
		mAcceptClick = true;
        
		while (addedIntPlayer < destroyedLootGemCount)
		{
			// A skip jumps straight to the full count.
			if (mSkipTriggered)
            {
                addedPlayer = destroyedLootGemCount;
                mSkipTriggered = false;
            }
            else
            {
                addedPlayer += mAddPerFramePlayer;
            }
			
			addedIntPlayer = Mathf.CeilToInt(addedPlayer);
			
            if (addedIntPlayer > destroyedLootGemCount)
                addedIntPlayer = destroyedLootGemCount;
                               
			LootGemCounter.RewardAdded  = addedIntPlayer;
            // SmoothStep eases the fill: 15 of 30 gives 0.5, while 10 of 30 gives about 0.26.
            LootGemCounterFill.fillAmount = Mathf.SmoothStep(0, 1, (float)addedIntPlayer / maxRequiredGem);
			
			//unlock item and drag
			for (int i = 0; i < requiredGemCountList.Count; i++)
			{
				if (LootGemCounter.RewardAdded >= requiredGemCountList[i])
				{
					if (LootedTileInGrid.Count > i)
					{
						LootedTileInGrid[i].Unlock();
					    
					    //tween animation
					    if (!mTicksTweenDone[i])
					    {
					        TicksTween[i].Play();
					        mTicksTweenDone[i] = true;
					    }

                    }
				}
			}
			
			yield return null;
		}
    
        Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);
		
		TriggerLootSequence();
	}
	
	/// <summary>
	/// Same counting as LootRevealSequence, driving the PVP counter and fill bar.
	/// </summary>
	private IEnumerator LootRevealSequencePVP()
	{
		List<int> requiredGemCountList;
		requiredGemCountList = RewardManager.GetListOfRequiredGemCount();

        float addedPlayer = 0f;
        int addedIntPlayer = 0;
        int maxRequiredGem = MiscParams.ThreeLootDropReq;
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP == true)
            maxRequiredGem = MiscParams.PVPFameDropReq[2];

        int destroyedLootGemCount = (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount;
        float lootGemCountingTime = RewardCountingTime / maxRequiredGem * destroyedLootGemCount; //always take same amount of time with any loot count
        float mAddPerFramePlayer = destroyedLootGemCount / lootGemCountingTime / 60f;
	    
        //Set milestone step thresholds for visual ticks
		PVPLootGemCounter.MaxLootGemCount = maxRequiredGem;
		PVPLootGemCounter.StartAmountTextAnim();

        Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(true);
      
		mAcceptClick = true;
        
		while (addedIntPlayer < destroyedLootGemCount)
		{
			if (mSkipTriggered)
            {
                addedPlayer = destroyedLootGemCount;
                mSkipTriggered = false;
            }
            else
            {
                addedPlayer += mAddPerFramePlayer;
            }
			
			addedIntPlayer = Mathf.CeilToInt(addedPlayer);
			
            if (addedIntPlayer > destroyedLootGemCount)
                addedIntPlayer = destroyedLootGemCount;
                   
			PVPLootGemCounter.RewardAdded  = addedIntPlayer;
			
            PVPLootGemCounterFill.fillAmount = Mathf.SmoothStep(0, 1, (float)addedIntPlayer / maxRequiredGem);
			
			//unlock item and drag
			for (int i = 0; i < requiredGemCountList.Count; i++)
			{
				if (PVPLootGemCounter.RewardAdded >= requiredGemCountList[i])
				{
					if (LootedTileInGrid.Count > i)
					{
						LootedTileInGrid[i].Unlock();                        
					    //tween animation
					    if (!mTicksTweenDone[i])
					    {
					        TicksTween[i].Play();
					        mTicksTweenDone[i] = true;
					    }

					}
				}
			}
			
			yield return null;
		}
    
        Singleton<LORNETIASoundPlayer>.Instance.PlayExpBarSound(false);
	    
		TriggerLootSequence();
	}
	
	/// <summary>
	/// Set by a click in Update while mAcceptClick is true; each counting loop consumes it once.
	/// </summary>
	private bool mSkipTriggered = false;
	/// <summary>
	/// Armed by the counting loops and cleared by the click that sets mSkipTriggered, so one click
	/// gives one skip.
	/// </summary>
	private bool mAcceptClick = false;
	
	private int mOpenedLootCount = 0;
	
	private bool mSkipAdvanceConfirmation = false;
	
	/// <summary>
	/// Runs once per match. PVE with loot reveals the containers; PVE without loot does nothing
	/// more. A PVP win reveals, or goes straight to the level step when there is no loot; a PVP
	/// loss updates the stack count and plays the prompt tween.
	/// </summary>
	public void TriggerLootSequence()
	{
		if(!mTriggerLootSequenceStarted)
		{
		    mTriggerLootSequenceStarted = true;
		    
		    if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		    {
		        if (RewardManager.GetLootCount() > 0)
				{
                    // Same list instance, so reveals follow container creation order.
                    MultiGachaContainerTiles = LootedTileInGrid; 
                    StartCoroutine(LootRevealPostMatch(RewardManager.mQuestRewards));
				}
		        else
		        {
		            return; 
		        }

		    }
		    else
		    {
		        if (isVictory)
		        {
					if (RewardManager.GetLootCount() > 0)
					{
                        MultiGachaContainerTiles = LootedTileInGrid; 
                        StartCoroutine(LootRevealPostMatch(RewardManager.mQuestRewards));
					}
                    else
                    {
                        StartCoroutine(PVPVictoryTweenStep5()); //lvl stacks count show up here  
                    }

		        }
                else
                {
                    SetPVPStackCount();
                    PVPDefeatTweenSeries[(int)PVPTweenStateDefeat.Prompt].Play();
                }
		    }
        }
	   
	}
    
    public IEnumerator LootRevealPostMatch(RewardManager.QuestRewards questRewards)
	{
		yield return new WaitForSeconds(0.5f * PlaySpeed);
        
        //Reveal Multiple Gacha Tiles
    	yield return StartCoroutine(RevealMultipleGachaFlow());
	}
	
	/// <summary>
	/// Reveals containers by index up to GetLootCount, hiding the matching milestone icon, then
	/// unlocks input and shows the end buttons. Indexes past the container list are passed over;
	/// MilestoneLootBoxIcons needs an entry for each revealed index.
	/// </summary>
	private IEnumerator RevealMultipleGachaFlow()
    {
	    IsLastItem = false;
	    
	    int totalBoxCount = RewardManager.GetLootCount();

        for (int i = 0; i < totalBoxCount; ++i)
        {
            GachaContainerTileScript tile = (i < MultiGachaContainerTiles.Count) ? MultiGachaContainerTiles[i] : null;
            if (tile != null)
            {
            	if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            	{
					if(LootGemCounter.MilestoneLootBoxIcons[i] != null)
                	    LootGemCounter.MilestoneLootBoxIcons[i].SetActive(false);
				}
				else
				{
					if(PVPLootGemCounter.MilestoneLootBoxIcons[i] != null)
                	    PVPLootGemCounter.MilestoneLootBoxIcons[i].SetActive(false);
				}

                    tile.RevealContent();
                    yield return new WaitForSeconds(GachaRevealTweenInterval);
                
            }
        }
			
        UnlockInput();
	    
        // False while reveals run and true once they are done.
        IsLastItem = true;
        
        ShowPostMatchAfterReward();
        
        UnblockToastMessages();
        
    }
    
    
    private bool mRankUpSequence = false;

    /// <summary>
    /// Holds mRankUpSequence true while the notice stays active, polling every 0.05 s scaled by
    /// PlaySpeed; RewardSequence waits on the flag.
    /// </summary>
    private IEnumerator PlayerRankUpSequence(GameNoticeNode _node)
    {
        mRankUpSequence = true;
        while (_node.IsActive())
        {
            yield return new WaitForSeconds(0.05f * PlaySpeed);
        }

        mRankUpSequence = false;
    }

    /// <summary>
    /// Adds the bonus to the first fame tile in grid 0, to both the added and current amounts;
    /// nothing happens if there is none. Tiles are created in the PVE branch of
    /// DoShowPostMatchScreen.
    /// </summary>
    public virtual void AddFameBonusFromGrid(int bonusAmount)
    {
        RewardTileScript fameTile = mRewardTiles[0].Find(m => m.TileMode == RewardTileMode.PostMatchFamePoint);
        if (fameTile != null)
        {
            fameTile.RewardAdded += bonusAmount;
            fameTile.CurrentRewardAmount += bonusAmount;
        }
    }
    
    private RewardEntry mGuaranteedEntry = null;
	
	private GameObject mGuaranteedObj;
	private GameObject mGuaranteedTile;
	 
	//static first loot
	private bool mIsFirstTime = false;
    
    public bool IsLastItem = false;
	
	private bool mTriggerLootSequenceStarted = false;
	
	private void UnlockInput()
	{
		InputLock.Unlock();
	}
	
	/// <summary>
	/// Returns without creating a tile when the quest has no guaranteed drop, which makes
	/// GuarangeedDropSequence release the gate. The entry is the rewards' guaranteed entry; in
	/// fight card mode it is replaced by the tier reward at the quest's index in its league, and if
	/// it is still null, a new entry is built from the quest's GuaranteedDrop.
	/// </summary>
	private void PopulateGuaranteedPanel()
    {
		if(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.GuaranteedDrop == null)
        {
            return;
		}
        
        mIsFirstTime = RewardManager.mQuestRewards.GuaranteedRewardEntry != null || !Singleton<TutorialController>.Instance.IsBlockComplete("Backstage4");

        mGuaranteedEntry = RewardManager.mQuestRewards.GuaranteedRewardEntry;
	    	
       if (Singleton<WPGame>.Instance.fightCardMode)
		{
			//Current fight card to know current quest
			//Add the guarantee drop from Rewards Data Format
			int currentQuestIndexInLeague = 0;
			QuestData currentQuestData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			FightCard currentFightCardMode = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentQuestData.League.ID);
			
			// The index stays 0 if the quest is not found in its league's list.
			for(int i = 0;i < currentQuestData.League.Quests.Count;i++)
				{
					if(currentQuestData.League.Quests[i].ID == currentQuestData.ID)
					{
						currentQuestIndexInLeague = i;
						break;
					}
				}
			
			FightCardRewardsData.RewardItem itemReward = currentFightCardMode.GetRewardTier().Items[currentQuestIndexInLeague];
			
			mGuaranteedEntry = itemReward.reward;
		}
		
		if(mGuaranteedEntry == null)
		{
			 mGuaranteedEntry = new RewardEntry(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.GuaranteedDrop, null, null);
		}
		
		// && binds tighter than ||, so the tween plays for a first-time PVE result or for any
		// fight card quest.
		if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && mIsFirstTime || Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
		{
			PostMatchShowResultsGuaranteedTween.Play();
		}
		
		CurrencyTileScript.TileMode currencyTileMode = CurrencyTileScript.TileMode.WithAmount;

        mGuaranteedTile = Singleton<ItemManager>.Instance.PopulateItemPanel(
                                                                                GuaranteedItemSlot.gameObject,
                                                                                mGuaranteedEntry,
                                                                                PosterTileMode.PostMatch,
																				currencyTileMode,
																				false,
                                                                                false);
		
		// The check icon shows only when this is not a first-time drop.
		GuaranteedIconCheck.SetActive(!mIsFirstTime); //6.4.5 - guaranteed icon is not forced
        
        if (mIsFirstTime && mGuaranteedEntry.ItemRewarded != null && (!mWrestlerDataUpdateRequired))
        {
             if (mGuaranteedEntry.ItemRewarded.Poster != null)
                    mWrestlerDataUpdateRequired = true;
		}
      
		
        if (!Singleton<TutorialController>.Instance.IsBlockComplete("Fight1"))
        {
            //6.4.8 moved before guaranteed drop tut && force trigger
            Singleton<TutorialController>.Instance.AdvanceToState("Loot1_TapAdvance");
        }

    }
	
	public void OnClickAdvanceOnGuaranteed()
    {
        StartCoroutine(ResumeAfterGuaranteed());
    }

	/// <summary>
	/// Chains three defeat tweens through completion callbacks, ending in ShowPostMatchAfterReward;
	/// fight card and faction feud modes exit right after the first part.
	/// </summary>
	private void ShowPVEDefeat()
	{
        PostMatchPVPShowTween.Play();
       
        if (Singleton<WPGame>.Instance.fightCardMode || Singleton<WPGame>.Instance.factionFeudMode)
        {
            PostMatchPVEDefeatPt1Tween.PlayWithCallback(OnClickExit, true);
        }
        else
        {
            PostMatchPVEDefeatPt1Tween.PlayWithCallback(ShowPVEDefeat2, true);
        }
	}
	 
	 private void ShowPVEDefeat2()
	 {
         PostMatchPVEDefeatPt2Tween.PlayWithCallback(ShowPVEDefeat3, true);
	 }
	  
	 private void ShowPVEDefeat3()
	 {
         PostMatchPVEDefeatPt3Tween.PlayWithCallback(ShowPostMatchAfterReward, true);
         // The interstitial trigger fires when part three starts, not when it ends.
         Singleton<WPAnalyticsManager>.Instance.TriggerInterstitialForLeanPlum("trigger.interstitial_quest_fail", string.Empty, string.Empty);
	 }
    
    private void OnClickGiveUpPVP()
    {
        Singleton<WPGame>.Instance.SetGameState(GameState.P1Defeated);
	}

    /// <summary>
    /// PVE localizes the advance button label and shows the button; PVP starts the level step. In
    /// PVP a survey counter is also kept: a stored 2 gives exp 3, which opens the survey and marks
    /// it done.
    /// </summary>
    public void ShowPostMatchAfterReward()
    {
        if(!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            mButtonAdvanceText.text = LORNETIALocalization.Get(mButtonAdvanceText.text);
            mButtonAdvance.gameObject.SetActive(true);
        }
        else
        {
           	//moved lvlstack show after loot function
            StartCoroutine(PVPVictoryTweenStep5());
        }
		
		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced("Survey2"))
		{
			int exp = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetAccumulatedExperience("Survey2") + 1;
			if (exp >= 3)
			{
				Singleton<GameNoticeManager>.Instance.JumpToSurvey("!!Survey_Url2");
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience("Survey2");
			}
			else
			{
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AccumulateExperience("Survey2", exp);
			}
		}//random survey
    }

    /// <summary>
    /// Stored for the tracking send and the faction feud screen; call before the match ends so both
    /// see the value.
    /// </summary>
    public virtual void SetFFWarScore(int match_war_score, Dictionary<string, object> score_breakdown)
    {
        this.matchWarScore = match_war_score;
        this.scoreBreakdown = score_breakdown;
    }
    
    /// <summary>
    /// Fight card mode pushes its reward or lose screen with the card data and returns; faction
    /// feud pushes its post-match screen and returns. Otherwise it stops the loop sound, then
    /// refreshes wrestler data first when needed, or in the tutorial leaves by quest ID, and
    /// finally ends the post-match.
    /// </summary>
    public void OnClickExit()
    {
    	//own return paths for fight card.
        if (Singleton<WPGame>.Instance.fightCardMode)
        {
            QuestData currentQuestData = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
			FightCard currentFightCardMode = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(currentQuestData.League.ID);
			
			int currentQuestIndexInLeague = 0;
			for(int i = 0;i < currentQuestData.League.Quests.Count;i++)
			{
				if(currentQuestData.League.Quests[i].ID == currentQuestData.ID)
				{
					currentQuestIndexInLeague = i;
					break;
				}
			}
			
            if (isVictory)
            {
            	if(currentFightCardMode != null)
            	{
	            	UIScreen.ScreenInfo screen = new UIScreen.ScreenInfo();
	                screen.Add("rewards", currentFightCardMode.Rewards);
	                screen.Add("rewardUnlocked", currentQuestIndexInLeague);
	                screen.Add("tier", currentFightCardMode.GetCurrentTier());
	                screen.Add("accColor1", currentFightCardMode.Data.SecondaryColor_1);
	                screen.Add("accColor2", currentFightCardMode.Data.SecondaryColor_2);
	                screen.Add("bgColor1", currentFightCardMode.Data.PrimaryColor_1);
	                screen.Add("bgColor2", currentFightCardMode.Data.PrimaryColor_2);
	                screen.Add("quests", currentFightCardMode.League.Quests);
	                screen.Add("currentFightCard", currentFightCardMode);
	                screen.Add("isPostMatch", true);
					screen.Add("postMatchController", this);
	                screen.Add("fullScreenCloseButton", true);
	                // Passed as true when the first player's HP, cast to int, is 0 or below.
	                screen.Add("noPlayerHealthRemaining", (int)Singleton<WPGame>.Instance.Players[0].HP <= 0);
	        
	                Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_rewards", screen);
				}
            }
            else
            {
            	if(currentFightCardMode!=null)
            	{
					UIScreen.ScreenInfo screen = new UIScreen.ScreenInfo();
                    screen.Add("currentFightCard", currentFightCardMode);
					screen.Add("postMatchController", this);
					screen.Add("quest", currentQuestData);
					
					Singleton<UIManager>.Instance.QueuePush("frontEnd_fight_card_lose_match", screen);
				}
            }
                
            return;
        }
        
	        if(Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
	        {
				UIScreen.ScreenInfo screen = new UIScreen.ScreenInfo();
				screen.Add("infoMatchVictory", isVictory);
				screen.Add("infoPostMatchCon", this);
				screen.Add("infoWarScore", matchWarScore);
				Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_postmatch", screen);
	        	return;
	        }
    
        Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);	
		
		
		bool updatingWrestlerData = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            if (mWrestlerDataUpdateRequired)
            {
                updatingWrestlerData = true;

                // The refresh continues in WrestlerUpdated and ColorTPUpdated, which end in
                // EndPostMatchAfterTPUpdate, so this path must not end the post-match itself.
                TFServerOp sendMergeData = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, sendMergeData);
                sendMergeData.Execute();
            }
        }
        else
        {
           string questID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
           // Tutorial quests with these IDs leave through ExitTutorialFight; any other ID falls
           // through to the normal end.
           if(questID!=null)
            switch(questID)
            {
                case "Q_FTUE_000":
                ExitTutorialFight("Fight1");
                return;
                case "Q_FTUE_001":
                ExitTutorialFight("Fight2");                
                return;
                case "Q_FTUE_003":
                ExitTutorialFight("Fight4");
                return;
            }
        }
		
        if (!updatingWrestlerData)
        {
            EndPostMatchAfterTPUpdate();
        }
    }
    
    /// <summary>
    /// Used from the fight card screens: the same refresh-or-end choice as OnClickExit, but
    /// tutorial quests wait for their block through StartFrontendSequenceInFTUE whatever the
    /// result.
    /// </summary>
    public void OnClickExitFightCard()
	{
		Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);
		
		bool updatingWrestlerData = false;
		if (Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			if (mWrestlerDataUpdateRequired)
			{
				updatingWrestlerData = true;
				
				TFServerOp sendMergeData = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, 
				                                                                WrestlerUpdated);
				Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, sendMergeData);
				sendMergeData.Execute();
			}
		}
		else
		{
           string questID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
           if(questID!=null)
            switch(questID)
            {
                case "Q_FTUE_000":
                StartCoroutine(StartFrontendSequenceInFTUE("Fight1"));
                return;
                case "Q_FTUE_001":
                StartCoroutine(StartFrontendSequenceInFTUE("Fight2"));                
                return;
                case "Q_FTUE_003":
                StartCoroutine(StartFrontendSequenceInFTUE("Fight4"));
                return;
            }
		}
        
		
		if (!updatingWrestlerData)
		{
			EndPostMatchAfterTPUpdate();
		}
	}
	
	/// <summary>
	/// Clears IsFactionFeud here only when a refresh is pending, so the later end takes the fade
	/// path; without a refresh EndPostMatchAfterTPUpdate clears it.
	/// </summary>
	public void OnClickExitFactionFeud()
    {
        Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(YesLoop);

        bool updatingWrestlerData = false;
        if (Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            if (mWrestlerDataUpdateRequired)
            {
                updatingWrestlerData = true;

                TFServerOp sendMergeData = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, 
                                                                                WrestlerUpdated);
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, sendMergeData);
                sendMergeData.Execute();
            }
        }
       
        if (!updatingWrestlerData)
        {
            EndPostMatchAfterTPUpdate();
        }
		
		else if(Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false; //we moved this flag to later because of active user problem.
        }
        
    }
	
	/// <summary>
	/// On success fetches color TP data next; on failure ends at once without it.
	/// </summary>
	private void WrestlerUpdated(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            TFServerOp colorTPsendMergeData = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, ColorTPUpdated);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, colorTPsendMergeData);
            colorTPsendMergeData.Execute();
        }
        else
        {
            EndPostMatchAfterTPUpdate();
        }
    }

    /// <summary>
    /// Ends the post-match whether or not the fetch succeeded.
    /// </summary>
    private void ColorTPUpdated(bool success, Dictionary<string, object> dict)
    {
        EndPostMatchAfterTPUpdate();

    }
    
    /// <summary>
    /// If user access post match from deeplink then back to frontend tabs otherwise accessing back to  scene.
    /// </summary>
    private void EndPostMatchAfterTPUpdate()
    {
        //pvp rematch
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && DeepLinkManager.CachedTargetURI == null)
        {
            // A PVP match with no cached deep link returns to the PVP screen and skips the fade
            // below.
            LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet); //reset to avoid a deep link return issue after PVP
            GotoFrontEnd.To(SceneFlowManager.ReturnLocation.Pvp);
            return;
        }
        
        if(Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
        	Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
        	if (DeepLinkManager.CachedTargetURI == null)
        	{
	        	// Players with an empty or single-space alliance ID go to the main menu, all
	        	// others to faction feud; a null manager or alliance also yields FactionFeud.
	        	SceneFlowManager.ReturnLocation location =  (Singleton<AllianceManager>.Instance != null 
	        		&& Singleton<AllianceManager>.Instance.PlayerAlliance != null 
	        		&& (string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID) 
	        		|| Singleton<AllianceManager>.Instance.PlayerAlliance.ID == " ")) 
	        		? SceneFlowManager.ReturnLocation.MainMenu : SceneFlowManager.ReturnLocation.FactionFeud;
	        		
	        	LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
	            GotoFrontEnd.To(location);
	            return;
			}
		}
        
        // Every other case, including any cached deep link, fades to black and then loads the
        // front end.
        Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade);
    }
    
    /// <summary>
    /// Battle again with no cached deep link goes straight to PVP pre-match; every other target is
    /// stored as the return location before the fade.
    /// </summary>
    private void EndPostMatchAfterTPUpdateWithDeepLink(SceneFlowManager.ReturnLocation returnLocation)
    {
        //pvp rematch
        if (returnLocation == SceneFlowManager.ReturnLocation.PvpPreMatch && DeepLinkManager.CachedTargetURI == null)
        {
            LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet); //reset to avoid a deep link return issue after PVP
            GotoFrontEnd.To(returnLocation);
            return;
        }
        else
        {
            LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(returnLocation);
            Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade);
        }

       
    }

    /// <summary>
    /// Same refresh-or-end choice as the exit handlers, but without refresh it ends toward the
    /// requested location.
    /// </summary>
    private void DeepLinkEndMatch(SceneFlowManager.ReturnLocation returnLocation)
    {
        bool updatingWrestlerData = false;
        if (Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            if (mWrestlerDataUpdateRequired)
            {
                updatingWrestlerData = true;

                TFServerOp sendMergeData = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, 
                                                                                WrestlerUpdated);
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, sendMergeData);
                sendMergeData.Execute();
            }
        }

        if (!updatingWrestlerData)
        {
            EndPostMatchAfterTPUpdateWithDeepLink(returnLocation);
        }
    }
    
    /// <summary>
    /// Battle again: return to the PVP pre-match screen.
    /// </summary>
    public void OnClickBattleAgain()
    {
        DeepLinkEndMatch(SceneFlowManager.ReturnLocation.PvpPreMatch);
    }
    
    public void OnClickBackToPVP()
    {
        OnClickExit();
    }
    
    /// <summary>
    /// Return to the roster screen.
    /// </summary>
    public void OnClickRoster()
    {
            
        DeepLinkEndMatch(SceneFlowManager.ReturnLocation.Roster);
    }
    
    /// <summary>
    /// Return to the gacha main screen.
    /// </summary>
    public void OnClickLoot()
    {
        DeepLinkEndMatch(SceneFlowManager.ReturnLocation.GachaMain);        
    }
    
    /// <summary>
    /// Set once the give-up prompt has shown for a cached deep link; the fade load then resets the
    /// return location.
    /// </summary>
    bool mExitTriggeredByDeepLink = false;

    public void LoadFrontEndSceneAfterFade()
    {
		 // When the FTUE is not done but Fight4 is complete, the downloader is told to run its
		 // after-FTUE download and slideshow on the front end.
		 if (Singleton<TutorialController>.HasInstance 
		   && !Singleton<TutorialController>.Instance.IsFTUEComplete() 
		   && Singleton<TutorialController>.Instance.IsBlockComplete("Fight4"))
		{
			LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
		}
		if(mExitTriggeredByDeepLink)
        {
           LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet); //reset to avoid a deep link return issue after loading front end
        }
        LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
    }

    /// <summary>
    /// A tutorial fight won waits for its block to end the exit; one lost is played again from its
    /// first step, as a start before its block is done plays it (ConnectScreenController).
    /// </summary>
    private void ExitTutorialFight(string block)
    {
        // A won tutorial fight waits for its block before exiting.
        if (isVictory)
        {
            StartCoroutine(StartFrontendSequenceInFTUE(block));
            return;
        }
        Singleton<TutorialController>.Instance.StartTutorialBlock(block);
        LORNETIASingleton<SceneFlowManager>.Instance.LoadBattleScene(false);
    }

    /// <summary>
    /// Waits for the tutorial block, then for ICMultiplayer to stop blocking, and ends through
    /// ColorTPUpdated, that is EndPostMatchAfterTPUpdate.
    /// </summary>
    private IEnumerator StartFrontendSequenceInFTUE(string _ftue_block_id)
    {
        while (!Singleton<TutorialController>.Instance.IsBlockComplete(_ftue_block_id))
        {
            yield return null;
        }
        
        while(Singleton<ICMultiplayer>.Instance.IsBlocked())
        {
            yield return null;
        }
        ColorTPUpdated(true, null);
    }
    
    /// <summary>
    /// Two jobs: once per controller, when a deep link is cached and no post-match is running, ask
    /// whether to give up the match; and while mAcceptClick is set, turn the next left click into a
    /// skip request.
    /// </summary>
    void Update()
    {
	    if (DeepLinkManager.CachedTargetURI != null 
		 && !mExitTriggeredByDeepLink
		 && postMatchRunning == false)
	    {
	    	string header = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
            string body = LORNETIALocalization.Get("!!GIVE_UP_PROMPT1");
	    	if(Singleton<PlayerInfoScript>.Instance.StateData.IsPVP == true)
			{
				body = LORNETIALocalization.Get("!!GIVE_UP_PROMPT2");
			}
			
			Singleton<SimplePopupController>.Instance.ShowPrompt(header,
												  body,
												  OnClickStayAfterDeeplink,
												  OnClickQuitAfterDeeplink,
												  LORNETIALocalization.Get("!!BUTTON_STAY"),
												  LORNETIALocalization.Get("!!BUTTON_QUIT")
			  );
            mExitTriggeredByDeepLink = true; //to make sure only trigger once
        }
		
		if(!mAcceptClick)
			return;
		
		if (mAcceptClick && !mSkipTriggered && Input.GetMouseButtonDown(0))
        {
			mSkipTriggered = true;
            mAcceptClick = false;
        }
   
	}
	
	/// <summary>
	/// Staying needs no action; the prompt does not return, since mExitTriggeredByDeepLink is
	/// already set.
	/// </summary>
	private void OnClickStayAfterDeeplink()
	{
	}
	
	private void OnClickQuitAfterDeeplink()
	{
		OnClickExit();
	}
	
	
    /// <summary>
    /// Stops two named toasts and clears the toast block flag, only when a ToastController exists.
    /// </summary>
    private void UnblockToastMessages()
    {
        if (Singleton<ToastController>.HasInstance)
        {
            Singleton<ToastController>.Instance.Stop("AllianceHelpReceived");
            Singleton<ToastController>.Instance.Stop("ItemReceived");
            Singleton<ToastController>.Instance.block = false;
        }
    }
}
