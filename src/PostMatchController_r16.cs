/*
 * Runs the post-match screen: it picks a victory or defeat flow for the mode just played (PVP,
 * faction feud, fight card or the default quest path), builds the reveal commands that flow plays,
 * and owns the small and big buttons under them. Run creates and starts the flow.
 * MatchResultReceived, called from outside or directly by Run when skipServer is set, records
 * analytics, progression and rewards, then fires onMatchResultReceived so the initial reveal's
 * wait can finish. Reveals are resolved by component type from children or from prefabs loaded on
 * demand. Every exit path goes through Exit, which may refresh wrestler and color data from the
 * server before EndPostMatchAfterTPUpdate routes to the front end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Commands;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchController_r16 : MonoBehaviour 
{
    /// <summary>
    /// Show and hide tweens for the button bar; isButtonsShow records which of the two ran last, so
    /// ShowSummaryButtons knows whether it must hide the bar before swapping the layout.
    /// </summary>
    [SerializeField]
    private UITweenController buttonsShow;

    [SerializeField]
    private UITweenController buttonsHide;

    [SerializeField]
    private GameObject buttonSpacer;

    // PVP
    [SerializeField]
    GameObject PVPStackObject;
    [SerializeField]
    Text PVPStackText;

    [SerializeField]
    private GameObject smallButton;

    [SerializeField]
    private Text smallButtonLabel;

    [SerializeField]
    private GameObject bigButton;

    [SerializeField]
    private Text bigButtonLabel;

    /// <summary>
    /// Parent transform for the items prefab, which is looked up by itemsPrefabName through
    /// UIPrefabs and instantiated only when a placeholder reveal first needs it.
    /// </summary>
    [Space][SerializeField]
    private Transform itemsRoot;

    [SerializeField]
    private string itemsPrefabName;

    [SerializeField]
    private Transform summaryRoot;

    [SerializeField]
    private string summaryPrefabName;

    // Some Hacks needed for loot box controller
    [Space]
    public UITweenController victoryReShowTween;
    public UITweenController defeatReShowTween;

    [Space]
    public AudioClip XPSound;

    // Run
    public Type flowType { get; private set; }

    public string title { get; private set; }

    public string subtitle { get; private set; }

    public string logoPath { get; private set; }

    public string skylinePath { get; private set; }

    public string skylinePathGeneric { get; private set; }

    public bool isVictory { get; set; }

    public bool skipServer { get; set; }

    // Matchwar score coming from server
    public int? matchWarScore { get; set; }

    public int factionFeudPlayerHPDelta { get; set; }

    public Dictionary<string, object> scoreBreakdown { get; set; }

    /// <summary>
    /// Battle reward read by the win-streak properties; while it is null, both the streak and the
    /// bonus report 0.
    /// </summary>
    public WPBattleReward pvpReward { get; set; }
    
    // Get the real win streak
    public int VSWinStreak
    {
        get
        {
            // A missing reward counts as no streak rather than an error, so the UI can read this
            // before any reward has arrived.
            if (pvpReward != null)
            {
                return pvpReward.winstreak;
            }
            else
            {
                return 0;
            }
        }
    }

    public int VSMaxWinStreak
    {
        get
        {
            // Cap from PVP config, used to clamp the streak in VSWinStreakBonus.
            return PVPConfigDataManager.Instance.maxWinStreak;
        }
    }

    public int VSWinStreakBonus
    {
        get
        {
            if (pvpReward == null)
            {
                return 0;
            }

            // Example: winstreak 7, maxWinStreak 5 and fameBonus 10 clamp the streak to 5 and give
            // a bonus of 50; winstreak 3 under the same cap gives 30.
            int currentWinStreak = Mathf.Min(VSWinStreak, VSMaxWinStreak);
            var winStreakBonus = PVPConfigDataManager.Instance.fameBonus * currentWinStreak;

            return winStreakBonus;
        }
    }

    /// <summary>
    /// The running flow; null until Run, so the skip, tap and prefab-insert paths all depend on Run
    /// having been called first.
    /// </summary>
    private PostMatchFlowCommand currFlow;

    /// <summary>
    /// Maps each reveal component's concrete type to its instance; filled from children on first
    /// use and extended each time the items or summary prefab is loaded.
    /// </summary>
    private Dictionary<Type, PostMatchReveal> reveals = new Dictionary<Type, PostMatchReveal>();

    private bool isButtonsShow;

    private GameObject itemsObj;

    private GameObject summaryObj;

    /// <summary>
    /// Set once MatchResultReceived has completed; CreateInitialReveal reads it to skip waiting for
    /// an event that has already fired.
    /// </summary>
    private bool endMatchResultReceived;

    /// <summary>
    /// Keeps the skip button from being shown twice, whether the flow's showSkipAllButton event,
    /// MatchResultReceived or Run triggers it; OnClickSkip clears it again.
    /// </summary>
    private bool isSkipAllButtonShow;

    /// <summary>
    /// Backing delegate for onMatchResultReceived; MatchResultReceived invokes it directly.
    /// </summary>
    private Action bmr;

    public bool wrestlerDataUpdateRequired { get; set; }

    /// <summary>
    /// Set by Run; Update raises the deep-link quit prompt only while this is false.
    /// </summary>
    private bool postMatchRunning;

    /// <summary>
    /// Set when the deep-link prompt has been shown, so Update prompts only once and
    /// LoadFrontEndSceneAfterFade later clears the stored return location.
    /// </summary>
    private bool mExitTriggeredByDeepLink;

    /// <summary>
    /// Stored by Exit and read after any server round trips finish, which is why it is a field and
    /// not passed along as a parameter.
    /// </summary>
    private SceneFlowManager.ReturnLocation returnLocation;

    /// <summary>
    /// Custom accessors update bmr with a compare-and-swap loop, so concurrent subscribers cannot
    /// overwrite each other's change.
    /// </summary>
    public event Action onMatchResultReceived
    {
        add
        {
            Action action = bmr;

            Action b;
            do
            {
                b = action;
                // CompareExchange swaps in the combined delegate only if bmr still equals b; if
                // another thread changed it in between, the returned value differs from b and the
                // loop retries with the fresh value.
                action = System.Threading.Interlocked.CompareExchange(ref bmr, b + value, b);
            }
            while (action != b);
        }
        remove
        {
            Action action = bmr;

            Action action2;

            do
            {
                action2 = action;
                // Same retry loop for removal; removing a handler that is not subscribed leaves
                // the delegate unchanged.
                action = System.Threading.Interlocked.CompareExchange(ref bmr, action2 - value, action2);
            }
            while (action != action2);
        }
    }

    /// <summary>
    /// Resets the result and skip flags and builds the summary-button table, which
    /// ShowSummaryButtons needs before any flow reaches its summary.
    /// </summary>
    void Start()
    {
        endMatchResultReceived = false;
        isSkipAllButtonShow = false;
        InitSummaryButtonsFactory();
    }

    void OnDestroy()
    {
        // Stops a flow still running when the controller is destroyed, such as when the scene
        // unloads mid-reveal.
        if (currFlow != null)
        {
            currFlow.Stop();
        }
    }

    private PostMatchFlowCommand CreateFlow(Type postMatchFlowType)
    {
        // The flow type needs a constructor that takes this controller; if the created object is
        // not a PostMatchFlowCommand, the as cast gives null.
        return Activator.CreateInstance(postMatchFlowType, new object[] { this }) as PostMatchFlowCommand;
    }

    /// <summary>
    /// Returns the command for reveal type T: from the component's own Create when it is already
    /// registered, otherwise a placeholder that loads the prefab holding it.
    /// </summary>
    public PostMatchRevealCommand CreateReveal<T>() where T : PostMatchReveal
    {
        // The child scan runs only while the table is empty; later entries come from the prefab
        // loaders.
        if (reveals.Count == 0)
        {
            var refs = GetComponentsInChildren<PostMatchReveal>();
            foreach (var r in refs)
            {
                reveals.Add(r.GetType(), r);
            }
        }

        if (reveals.ContainsKey(typeof(T)))
        {
            return reveals[typeof(T)].Create(this);
        }

        // Example: PostMatchXP is not a child at first, so this returns a command that loads the
        // items prefab and then splices the real PostMatchXP command into the flow.
        return CreateLoadPrefabCommand(typeof(T)); 
    }

    /// <summary>
    /// Builds the opening sequence: mode info, the outcome and, if needed, a wait for the server
    /// result all run in parallel, and DestroySS runs only after all of them finish.
    /// </summary>
    public PostMatchRevealCommand CreateInitialReveal()
    {
        List<Command> commands = new List<Command>();
        commands.Add(CreateReveal<PostMatchModeInfo>());
        commands.Add(CreateReveal<PostMatchOutcome>());

        // The wait is added only when a server result is still due; with skipServer or a result
        // that has already arrived it would never complete, because the event has already fired or
        // never will.
        if (!skipServer && !endMatchResultReceived)
        {
            
            // Each lambda is the subscribe or unsubscribe step that the wait command calls on
            // onMatchResultReceived.
            commands.Add(new WaitForEventCommand(a => onMatchResultReceived += a, a => onMatchResultReceived -= a));
        }

        PostMatchRevealCommand v = new PostMatchRevealCommand();
        v.Add(new ParallelCommand(commands.ToArray()), false);

        // DestroySS is queued as its own step after the parallel group, so it cannot run before
        // the opening reveals and, when needed, the server result are done.
        v.Add(
            new ActionCommand(
                () =>
                {
                    DestroySS();
                }
                ), false
            );

        return v;
    }

    /// <summary>
    /// Turns off the fight camera before calling the fight controller's DestroySS; both singletons
    /// must still exist when the initial reveal finishes.
    /// </summary>
    private void DestroySS()
    {
        Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = false;
        Singleton<WrestlerFightController>.Instance.DestroySS();
    }

    /// <summary>
    /// Placeholder for a reveal whose component lives in a prefab not yet loaded: when run, it
    /// loads that prefab, then inserts the real reveal command into the current flow.
    /// </summary>
    private PostMatchRevealCommand CreateLoadPrefabCommand(Type revealType)
    {
        var revealCommand = new PostMatchRevealCommand();
        revealCommand.Add(new ActionCommand(
              () =>
              {
                  // Load Item Prefab
                  if (revealType == typeof(PostMatchSingleItem) || revealType == typeof(PostMatchLootBoxes) || revealType == typeof(PostMatchXP))
                  {
                      // Single item, loot box and XP reveals share the items prefab; a second load
                      // is skipped while itemsObj is still set.
                      LoadItemsPrefab();
                  }

                  // Load Summary Prefab
                  if (revealType == typeof(PostMatchSummary))
                  {
                      // The summary replaces the items prefab, so the items object is destroyed
                      // before the summary prefab is loaded.
                      DestroyItemsPrefab();
                      LoadSummaryPrefab();
                  }

                  PostMatchReveal command;
                  // The lookup succeeds only when the loaded prefab actually holds a component of
                  // revealType; otherwise the placeholder finishes without adding anything.
                  if (reveals.TryGetValue(revealType, out command))
                  {
                      // Inserts the new command at index GetCompleteCount() + 1 of the running
                      // flow, so it needs currFlow to be set by Run.
                      currFlow.InsertCommand(currFlow.GetCompleteCount() + 1, command.Create(this));
                  }
              }), false);

        return revealCommand;
    }

    /// <summary>
    /// Instantiates the items prefab under itemsRoot once and registers its reveal components.
    /// </summary>
    private void LoadItemsPrefab()
    {
        if (itemsObj == null)
        {
            itemsObj = UnityExtensions.InstantiateAsChild(itemsRoot, UIPrefabs.GetPrefab(itemsPrefabName));

            var refs = itemsObj.GetComponentsInChildren<PostMatchReveal>();

            foreach (var r in refs)
            {
                // Dictionary.Add throws on a duplicate key, so a reveal type may appear only once
                // across the children and the loaded prefabs.
                reveals.Add(r.GetType(), r);
            }
        }
    }

    private void DestroyItemsPrefab()
    {
        // Destroys the items object; reveals still holds entries for its components.
        Destroy(itemsObj);
    }

    /// <summary>
    /// Same pattern as LoadItemsPrefab for the summary prefab under summaryRoot.
    /// </summary>
    private void LoadSummaryPrefab()
    {
        if (summaryObj == null)
        {
            summaryObj = UnityExtensions.InstantiateAsChild(summaryRoot, UIPrefabs.GetPrefab(summaryPrefabName));

            var refs = summaryObj.GetComponentsInChildren<PostMatchReveal>();

            foreach (var r in refs)
            {
                reveals.Add(r.GetType(), r);
            }
        }
    }

    /// <summary>
    /// Both flash tweens come from the registered PostMatchOutcome reveal and are null until that
    /// reveal has been registered.
    /// </summary>
    public UITweenController flashUpTween
    {
        get
        {
            PostMatchReveal reveal;
            return reveals.TryGetValue(typeof(PostMatchOutcome), out reveal) ?
                        ((PostMatchOutcome)reveal).flashUpTween :
                        null;
        }
    }

    public UITweenController flashDownTween
    {
        get
        {
            PostMatchReveal reveal;
            return reveals.TryGetValue(typeof(PostMatchOutcome), out reveal) ?
                        ((PostMatchOutcome)reveal).flashDownTween :
                        null;
        }
    }

    /// <summary>
    /// Handles the end-of-match result: queues an interstitial, records analytics and achievements,
    /// updates quest progression, prepares rewards, saves, registers the back button and then fires
    /// onMatchResultReceived. Called once per match, either from outside or from Run when
    /// skipServer is set.
    /// </summary>
    public void MatchResultReceived()
    {
  
        // The interstitial is only loaded here, and only when both the UI flag and the placement
        // setting allow it.
        if (Singleton<UIManager>.Instance.InterstitialAds_Active && LeanplumVars.IsAdvertPlacementActive(WPAdsPlacementType.Interstitial))
        {
            LORNETIASingleton<WPAdsManager>.Instance.LoadInterstitial();
        }

        Singleton<WPAnalyticsManager>.Instance.SetWinForBattleDataTrack(isVictory);

        // Snapshots each player's final HP, cast to int, for the two battle-track analytics calls
        // below.
        int[] endHPUser = new int[Singleton<WPGame>.Instance.UserPlayers.Length];
        int[] endHPOpponent = new int[Singleton<WPGame>.Instance.OpponentPlayers.Length];
        for (int i = 0; i < Singleton<WPGame>.Instance.UserPlayers.Length; i++)
        {
            endHPUser[i] = (int)Singleton<WPGame>.Instance.UserPlayers[i].HP;
        }
        for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; i++)
        {
            endHPOpponent[i] = (int)Singleton<WPGame>.Instance.OpponentPlayers[i].HP;
        }

        // Wins give one PVP achievement, or two PVE achievements, plus a faction milestone check
        // for a boss quest that is not a fight card.
        if (isVictory)
        {
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Win_PVP, 1);
            }
            else
            {
                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Win_PVE, 1);
                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Daily_Win_PVE, 1);

                QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                if (quest != null)
                {
                    if (quest.IsBoss)
                    {
                        if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
                        {
                            GameAchievementDataDataManager.Instance.CheckPVE_FactionMS(quest);
                        }
                    }
                }
            }
        }

        Singleton<WPAnalyticsManager>.Instance.SetEndHPParametersForBattleDataTrack(endHPUser);
        Singleton<WPAnalyticsManager>.Instance.SetEndHPParametersOpponentForBattleDataTrack(endHPOpponent);

        // PVE win progression; the nested faction feud check keeps feud wins out of quest
        // progress.
        if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && isVictory)
        {
            QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

            LeagueData leagueData = quest.League;
            bool isDaily = false;
            if (leagueData != null)
                isDaily = leagueData.DailyLeague;

            if (!Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
                int difficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
                WPPVEProgressionData PVEData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                if (LeagueDataManager.IsLeagueActive(leagueData))
                {
                    // GetQuestStarCount reports the times the quest was cleared through
                    // clearedTime; a value below 1 marks a first clear and adds the
                    // "clearfirsttime" entry.
                    int clearedTime = -1;
                    PVEData.GetQuestStarCount(difficulty, quest, out clearedTime);
                    if (clearedTime < 1)
                    {
                        PVEData.AddQuestToNewList(difficulty, quest, "clearfirsttime", 1);
                    }

                    // Records the stars earned; the star count comes from the victory flag alone.
                    PVEData.AddQuestToCompList(difficulty, quest, RewardManager.GetStarCount(this.isVictory));

                    // Each follow-up quest not yet unlocked is added with -1 stars and flagged
                    // "new", which unlocks it for the same difficulty.
                    if (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
                    {
                        foreach (QuestData curQuest in Singleton<PlayerInfoScript>.Instance.StateData.NextQuests)
                        {
                            if (!PVEData.IsQuestUnlocked(difficulty, curQuest, null))
                            {
                                PVEData.AddQuestToCompList(difficulty, curQuest, -1);
                                PVEData.AddQuestToNewList(difficulty, curQuest, "new", 1);
                            }
                        }
                    }
                }

                // Fight-card wins do not overwrite the last won quest ID.
                if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
                {
                    PVEData.WonQuestInLastPVEBattle = quest.ID;
                }
            }

            HandleLeanplumTracking(isVictory);
        }

        bool sendToGoogleAnalytics = false;

        //If PVE victory, or a VS match, then item reward takes place.
        if (((isVictory && !Singleton<PlayerInfoScript>.Instance.StateData.IsPVP) || Singleton<PlayerInfoScript>.Instance.StateData.IsPVP))
        {
            List<RewardManager.QuestRewards> QuestRewardList = new List<RewardManager.QuestRewards>();

            if (isVictory)
            {
                RewardManager.DebugForceReward();
            }

            // PVP rewards combine the client-side quest reward with the server battle reward, the
            // latter only when it arrived.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                RewardManager.GetClientQuestReward(Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest, isVictory);

                if (ICMultiplayer.lastPVPBattleReward != null)
                {
                    RewardManager.AddPVPBattleReward(ICMultiplayer.lastPVPBattleReward, isVictory);
                }
            }
            
            // Before the tutorial is finished, rewards are accumulated here with a battle
            // transaction record.
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
            {
                WPAnalyticsTransaction WPAT = Singleton<WPAnalyticsManager>.Instance.SetBasicInfoForBattleGameTransaction();
                RewardManager.AccumulateRewards(true, WPAT);
            }

            // Faction feud replaces mQuestRewards with a fixed list of three entries, discarding
            // any rewards prepared above.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud) {
                RewardManager.QuestRewards RandFF = new RewardManager.QuestRewards();
                var ItemLootedFF = new List<RewardEntry>();
                var rewardFFA = new RewardEntry("FF_LootBox_Health", 2);
                var rewardFFB = new RewardEntry("FF_LootBox_Health", 3);
                var rewardFFC = new RewardEntry("FF_LootBox_Health", 5);
                ItemLootedFF.Add(rewardFFA);
                ItemLootedFF.Add(rewardFFB);
                ItemLootedFF.Add(rewardFFC);
                RandFF.ItemLooted = ItemLootedFF;
                RewardManager.mQuestRewards = RandFF;
            }

            QuestRewardList.Add(RewardManager.mQuestRewards);
        }

        // Stays empty unless fight-card mode is on, the quest is a fight card and a fight card is
        // found for its league.
        string transactionID = string.Empty;

        if (Singleton<WPGame>.Instance.fightCardMode)
        {
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
            {
                var curQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                if (curQuest != null)
                {
                    var fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(curQuest.League.ID);
                    
                    if (fightCard != null)
                    {
                        transactionID = fightCard.TransactionID;
                    }
                }
            }
        }

        if (!sendToGoogleAnalytics)
        {
            // Exceptions from the battle-track call are swallowed so that a failed analytics send
            // cannot stop the save, the back-button registration and the result event below.
            try
            {
                Singleton<WPAnalyticsManager>.Instance.SendBattleDataTrack(isVictory, RewardManager.GetStarCount(isVictory), (int)Singleton<WPGame>.Instance.Teams[0].lootGemCount, matchWarScore == null ? 0 : matchWarScore.Value, scoreBreakdown, transactionID);
            }
            catch (Exception)
            {
            }
        }

        // Saving comes before the event fires, so listeners that continue the flow already see the
        // saved state.
        Singleton<PlayerInfoScript>.Instance.SaveWP();
        Singleton<BackButtonManager>.Instance.AddBackCall(OnClickBackButton);
        // Firing the event completes the WaitForEventCommand in the initial reveal, if one is
        // waiting.
        if (bmr != null)
        {
            bmr();
        }

        // If Run has not yet created a flow, the skip button is deferred; Run shows it once it
        // sees this flag.
        endMatchResultReceived = true;
        if (!isSkipAllButtonShow && currFlow != null)
        {
            ShowSkipAllButton();
        }
    }

    /// <summary>
    /// Updates analytics user attributes: a loss increments or restarts the count of failed
    /// attempts on the same quest; a win resets it and reports the completed quest, circuit and
    /// tour.
    /// </summary>
    private void HandleLeanplumTracking(bool win)
    {
        
        if (!win)
        {
            // Example: failing quest A, then A again, gives counts 1 and 2; a later failure on
            // quest B restarts at 1.
            if (Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID == Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
                Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount += 1;
            else
                Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 1;

            Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, true);
            Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
        }
        else
        {
            if (Singleton<TutorialController>.Instance.IsFTUEComplete() == false)
                return; //Don't do anything at all if ftue is not complete

            Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount = 0;
            Singleton<PlayerInfoScript>.Instance.StateData.PreviouslyFailedQuestID = string.Empty;
            Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.failed_same_quest_count", Singleton<PlayerInfoScript>.Instance.StateData.FailedQuestCount, false);
            Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_quest", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID, false);

            //Trigger circuit / tour completion states.
            WPPVEProgressionData progressData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
            // The league and book IDs are reported only when the matching unlock feature is
            // non-empty; otherwise an empty string is sent for that attribute.
            string unlockBook = progressData.GetUnlockFeature("unlock_book");
            string unlockLeague = progressData.GetUnlockFeature("unlock_league");
            string leagueID = string.Empty;
            if (!String.IsNullOrEmpty(unlockLeague))
            {
                leagueID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.ID; //League ID the won quest is part of.
            }
            Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_circuit", leagueID, false);
            string bookID = string.Empty;
            if (!String.IsNullOrEmpty(unlockBook))
            {
                bookID = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuestLeague.BookID; //Book ID the won quest is part of.
            }
            Singleton<WPAnalyticsManager>.Instance.SetUserAttributeForLeanplum("lp.completed_tour", bookID, true);
        }
    }

    /// <summary>
    /// Polls each frame for a pending deep link; before Run starts the post-match, it asks the
    /// player whether to stay or quit.
    /// </summary>
    void Update()
    {
        if (DeepLinkManager.CachedTargetURI != null)
        {
            if (!mExitTriggeredByDeepLink)
            {
                if (!postMatchRunning)
                {
                    string sTitle = LORNETIALocalization.Get("!!GIVE_UP_TITLE");
                    string sPrompt1 = LORNETIALocalization.Get("!!GIVE_UP_PROMPT1");
                    // PVP uses a different prompt text.
                    if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
                        sPrompt1 = LORNETIALocalization.Get("!!GIVE_UP_PROMPT2");
                    Singleton<SimplePopupController>.Instance.ShowPrompt(sTitle, sPrompt1,
                            OnClickStayAfterDeeplink, OnClickQuitAfterDeeplink,
                            LORNETIALocalization.Get("!!BUTTON_STAY"), LORNETIALocalization.Get("!!BUTTON_QUIT"));
                    mExitTriggeredByDeepLink = true;
                }
            }
        }
    }

    /// <summary>
    /// Staying needs no action; mExitTriggeredByDeepLink is already set, so the prompt does not
    /// return.
    /// </summary>
    void OnClickStayAfterDeeplink()
    {
    }

    void OnClickQuitAfterDeeplink()
    {
        OnClickExit();
    }

    /// <summary>
    /// The device back button presses whichever button is visible, checking the big button first.
    /// </summary>
    void OnClickBackButton()
    {
        if (bigButton.activeSelf)
        {
            if (bigButtonHandler != null)
            {
                bigButtonHandler();
            }

        }
        else if (smallButton.activeSelf)
        {
            if (smallButtonHandler != null)
            {
                smallButtonHandler();
            }
        }
    }

    /// <summary>
    /// Fade callback that loads the front end; it first sets tutorial download flags and clears the
    /// return location if a deep link caused the exit.
    /// </summary>
    public void LoadFrontEndSceneAfterFade()
    {
        // When the tutorial is still in progress but block "Fight4" is complete, the asset
        // downloader is told to run its post-tutorial download and slideshow.
        if (Singleton<TutorialController>.HasInstance && !Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            var isCompleted = Singleton<TutorialController>.Instance.IsBlockComplete("Fight4");
            if (isCompleted)
            {
                LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
                LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
            }
        }

        // Clearing the return location lets the front end follow the pending deep link instead of
        // a stored destination.
        if (mExitTriggeredByDeepLink)
        {
            LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
        }

        LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
    }

    /// <summary>
    /// Tutorial exit: waits frame by frame until the given tutorial block completes and the
    /// multiplayer layer is no longer blocked, then continues as if the color data had been
    /// updated.
    /// </summary>
    IEnumerator StartFrontendSequenceInFTUE(string _ftue_block_id)
    {
        while (!Singleton<TutorialController>.Instance.IsBlockComplete(_ftue_block_id))
        {
            yield return null;
        }

        while (Singleton<ICMultiplayer>.Instance.IsBlocked())
        {
            yield return null;
        }

        // Calls the color callback with success and no data, reusing the normal end path.
        ColorTPUpdated (true, null);        
    }

    /// <summary>
    /// Both arguments are ignored, so server success or failure both end the post-match.
    /// </summary>
    void ColorTPUpdated(bool success, Dictionary<string, object> dict)
    {
        EndPostMatchAfterTPUpdate();
    }

    /// <summary>
    /// Routes to the front end according to returnLocation, or by game mode when none was set;
    /// direct routes clear the stored return location and use GotoFrontEnd, while others fade to
    /// black first.
    /// </summary>
    void EndPostMatchAfterTPUpdate()
    {
        if(returnLocation != SceneFlowManager.ReturnLocation.NotSet)
        {
            // Battle Again goes straight back to PVP pre-match only when no deep link is pending;
            // with one pending it falls to the final else and fades with that location stored.
            if(returnLocation == SceneFlowManager.ReturnLocation.PvpPreMatch
               && DeepLinkManager.CachedTargetURI == null)
            {
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
                GotoFrontEnd.To(returnLocation);
            }
            else if(returnLocation == SceneFlowManager.ReturnLocation.FactionFeudPrep)
            {
				SceneFlowManager.ReturnLocation returnLoc;
				// Without an alliance manager, player alliance or usable ID (empty or a single
				// space), the player goes to the main menu instead of feud prep.
				if (Singleton<AllianceManager>.Instance == null || Singleton<AllianceManager>.Instance.PlayerAlliance == null || string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID) || Singleton<AllianceManager>.Instance.PlayerAlliance.ID == " ")
                {
					returnLoc = SceneFlowManager.ReturnLocation.MainMenu;
                }
				else
				{
					returnLoc = SceneFlowManager.ReturnLocation.FactionFeudPrep;
				}
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
                GotoFrontEnd.To(returnLoc);
            }
            else if(returnLocation == SceneFlowManager.ReturnLocation.FightCardHub)
            {
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
                GotoFrontEnd.To(returnLocation);
            }
            else
            {
                // Any other return location, such as PVEPrep, is stored and applied by the
                // front-end load after the fade.
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(returnLocation);
                Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade, false);
            }
        }
        else
        {
            // With no return location, a PVP match returns to the PVP screen unless a deep link is
            // pending.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP && DeepLinkManager.CachedTargetURI == null)
            {
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);

                GotoFrontEnd.To(SceneFlowManager.ReturnLocation.Pvp);
            }
            else if(Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
                // The feud flag is cleared here so the next battle is not treated as a faction
                // feud.
                Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
                if(DeepLinkManager.CachedTargetURI == null)
                {
					SceneFlowManager.ReturnLocation returnLoc;
					if (Singleton<AllianceManager>.Instance == null || Singleton<AllianceManager>.Instance.PlayerAlliance == null || string.IsNullOrEmpty(Singleton<AllianceManager>.Instance.PlayerAlliance.ID) || Singleton<AllianceManager>.Instance.PlayerAlliance.ID == " ")
                    {
						returnLoc = SceneFlowManager.ReturnLocation.MainMenu;
                    }
					else
					{
						returnLoc = SceneFlowManager.ReturnLocation.FactionFeud;
					}
                    LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
                    GotoFrontEnd.To(returnLoc);
                }
                else
                {
                    Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade, false);
                }
            }
            else
            {
                // Default for quest matches: fade, then load the front end with no stored
                // location.
                Singleton<ScreenFadeController>.Instance.ShowBlackFade(LoadFrontEndSceneAfterFade, false);

            }
        }
    }


    /// <summary>
    /// Server callback after the wrestler refresh: on success it refreshes color data next and ends
    /// through ColorTPUpdated; on failure it ends at once.
    /// </summary>
    void WrestlerUpdated(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            TFServerOp sOp = Multiplayer.Multiplayer.GetAllColorTP(Singleton<SessionManager>.Instance.theSession, ColorTPUpdated);
            // The op is registered with BlockTillMessage before Execute; IsBlocked, which the
            // tutorial coroutine also polls, refers to this blocking.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, sOp);
            sOp.Execute();
        }
        else
        {
            EndPostMatchAfterTPUpdate();
        }
    }

    /// <summary>
    /// True when any looted item, or the first-time reward, carries a poster, which means local
    /// wrestler data must be refreshed from the server before leaving.
    /// </summary>
    bool WrestlerDataUpdateRequired()
    {
            for (int i = 0; i < RewardManager.mQuestRewards.ItemLooted.Count; i++)
            {
                if (RewardManager.mQuestRewards.ItemLooted[i].ItemRewarded.Poster != null)
                {
                    return true;
                }
            }
        // GetFirstTimeReward returns null for every flow except quest and fight-card victories, so
        // the poster check is skipped for those flows.
        if ((GetFirstTimeReward() != null) && (GetFirstTimeReward().ItemRewarded.Poster != null)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Common exit point for every button: stores the destination, then takes the tutorial path,
    /// the server refresh path or ends at once.
    /// </summary>
    void Exit(SceneFlowManager.ReturnLocation returnLocation = SceneFlowManager.ReturnLocation.NotSet)
    {
        this.returnLocation = returnLocation;

        if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            // Before the tutorial is finished, only the three listed quest IDs start the front-end
            // sequence, each waiting on its own tutorial block; any other quest returns here
            // without leaving.
            switch (Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID)
            {
            //if first battle won, start moving into map post battle tutorial sequence
            case "Q_FTUE_000":
                    StartCoroutine(StartFrontendSequenceInFTUE("Fight1"));
                    break;
            case "Q_FTUE_001":
                    StartCoroutine(StartFrontendSequenceInFTUE("Fight2"));
                    break; 
			case "Q_FTUE_003":
                    StartCoroutine(StartFrontendSequenceInFTUE("Fight4"));
                    break; 
            }                
            return;
        }


        // The refresh chain is GetWrestlers, WrestlerUpdated, GetAllColorTP, ColorTPUpdated and
        // finally EndPostMatchAfterTPUpdate.
        if (WrestlerDataUpdateRequired())
        {
            TFServerOp sOp = Multiplayer.Multiplayer.GetWrestlers(Singleton<SessionManager>.Instance.theSession, WrestlerUpdated);
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, sOp);
            sOp.Execute();
        }
        else
        {
            EndPostMatchAfterTPUpdate();
		}
    }

    /// <summary>
    /// Shows how many unclaimed PVP mails belong to the last active tournament, hiding the badge
    /// when there are none; does nothing if either UI reference is unassigned.
    /// </summary>
    public void SetPVPStackCount()
    {
        if(PVPStackObject == null || PVPStackText == null)
        {
            return;
        }

        Mailbox mb = Singleton<MailManager>.Instance.GetMailBox("PVP");
        PVPTournamentEntry tourney = ICMultiplayer.lastActiveTournamentEntry;
        int stackCount = 0;
        if(mb != null)
        {
            foreach (MailData mail in mb.List)
            {
                // A mail counts only if its "tourney" entry equals the tournament ID, it is
                // unclaimed and its notify_id is not "LeaderboardReward".
                bool tourneyMatch = mail.CustomData.ContainsKey("tourney")
                    && (string)mail.CustomData["tourney"] == tourney.TournamentID;
                
                // The notify_id lookup is unconditional, so each mail in the box must carry that
                // key.
                bool validReward = (string)mail.CustomData["notify_id"] != "LeaderboardReward";
                if (tourneyMatch && !mail.IsClaimed && validReward)
                {
                    stackCount++;
                }
            }
        }

        // Example: two matching unclaimed mails show the badge with "2"; zero hides it while the
        // text still becomes "0".
        PVPStackObject.SetActive(stackCount > 0);
        PVPStackText.text = stackCount.ToString();
    }

    /// <summary>
    /// Entry point: stores the outcome, picks and starts the flow, and handles the case where the
    /// match result has already arrived.
    /// </summary>
    public void Run(bool isVictory, bool skipServer)
    {
        postMatchRunning = true;
        this.isVictory = isVictory;
        this.skipServer = skipServer;
        // The flow type is fixed before SetTitleInfo and the summary-button lookup read it.
        flowType = GetType(isVictory);

        SetTitleInfo(flowType);

        currFlow = CreateFlow(flowType);
        // The flow raises these events to ask for the summary or skip buttons; each handler
        // unsubscribes itself on first use.
        currFlow.showSummaryButtons += ShowSummaryButtons;
        currFlow.showSkipAllButton += ShowSkipAllButton;

        currFlow.Start();

        // With skipServer the result is processed at once; the flow has already started, so
        // MatchResultReceived shows the skip button itself.
        if (skipServer)
        {
            MatchResultReceived();
        }

        // Covers a result that arrived before Run, when no flow existed to show the skip button.
        if (endMatchResultReceived && !isSkipAllButtonShow) 
        {
            ShowSkipAllButton();
        }
    }

    /// <summary>
    /// Picks the flow type by mode in the order PVP, faction feud, fight card, then the default
    /// quest path; example: a fight-card defeat gives PostMatchFightCardDefeatFlow.
    /// </summary>
    private Type GetType(bool isVictory) 
    {
        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            return isVictory ? typeof(PostMatchVSVictoryFlow) : typeof(PostMatchVSDefeatFlow);
        }

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            return isVictory ? typeof(PostMatchFactionFeudVictoryFlow) : typeof(PostMatchFactionFeudDefeatFlow);
        }

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
        {
            return isVictory ? typeof(PostMatchFightCardVictoryFlow) : typeof(PostMatchFightCardDefeatFlow);
        }

        return isVictory ? typeof(PostMatchTheRoadVictoryFLow) : typeof(PostMatchTheRoadDefeatFlow);
    }

    /// <summary>
    /// Only quest-path and fight-card victories have a first-time reward; every other flow gives
    /// null.
    /// </summary>
    public RewardEntry GetFirstTimeReward()
    {
        if (flowType == typeof(PostMatchTheRoadVictoryFLow))
        {
            return GetTheRoadFirstTimeRewardEntry();
        }
        else if (flowType == typeof(PostMatchFightCardVictoryFlow))
        {
            return GetFightCardFirstTimeRewardEntry();
        }
        else 
        {
            return null;
        }
    }

    private RewardEntry GetTheRoadFirstTimeRewardEntry()
    {
        // For the quest path, the guaranteed entry of the prepared quest rewards is used.
        var firstTimeRewardEntry = RewardManager.mQuestRewards.GuaranteedRewardEntry;

        return firstTimeRewardEntry;
    }

    /// <summary>
    /// Finds the position of the current quest in its league and returns the reward at the same
    /// position in the fight card's reward tier.
    /// </summary>
    private RewardEntry GetFightCardFirstTimeRewardEntry()
    {
        // Stays 0 if the quest is not found in its league, which falls back to the first tier
        // item.
        var index = 0;
        var curQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
        var fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(curQuest.League.ID);

        // Get index of the quest that was just compeleted among all quests
        for (int i = 0; i < curQuest.League.Quests.Count; i++)
        {
            if (curQuest.League.Quests[i].ID == curQuest.ID)
            {
                index = i;
                break;
            }
        }

        // Example: the third quest of the league (index 2) gives the reward of Items[2].
        var item = fightCard.GetRewardTier().Items[index];

        return item.reward;
    }

    /// <summary>
    /// Fills title, subtitle, logo and skyline for the header: opponent names and league or faction
    /// for PVP and feuds, level and circuit for quests.
    /// </summary>
    private void SetTitleInfo(Type flowType)
    {
        subtitle = String.Empty;
        logoPath = null;
        // Both skylines start generic; only the quest branch can replace skylinePath.
        skylinePath = "UI/Skylines/Skyline_Generic";
        skylinePathGeneric = "UI/Skylines/Skyline_Generic";

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP || Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            // Opponent Combat Name
            PlayerState[] esa = Singleton<WPGame>.Instance.OpponentPlayers;
            // Joins opponent form names with " / "; example: two opponents A and B give "A / B".
            for (int i = 0; i < esa.Length; i++)
            {
                title += esa[i].Wrestler.Form.Name;
                if (i < esa.Length - 1)
                {
                    title += " / ";
                }
            }

            if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
            {
                // Rewards claimed in VS will ALWAYS correspond to the league that the player just challenged
                // (user's league unless forced to face someone below their league)
                
                string leagueID = ICMultiplayer.lastTournamentPlayerData != null ?
                                    ICMultiplayer.lastTournamentPlayerData.leagueID :
                                    "Unranked";

                // The league falls back to "Unranked" when no tournament player data is present.
                PVPLeaderboardData leagueData = PVPLeaderboardDataManager.Instance.GetData(leagueID, true);

                // A selected opponent's player name replaces the joined form names.
                WPOpponentData opponentData = Singleton<PVPHubController>.Instance.SelectedOpponent;
                if(opponentData != null)
                {
                    title = opponentData.playerName;
                }
                subtitle = LORNETIALocalization.Get(leagueData.LeagueName);
                PVPTournamentEntry activeTourney = ICMultiplayer.lastActiveTournamentEntry;
                logoPath = activeTourney.LogoArt;
            }
            else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
                FactionFeudMatchup oppMatch = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
                if (oppMatch != null)
                {
                    // The title becomes the opponent member claimed by the local player, when one
                    // is found.
                    string memberClaimingId = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberIDClaimedByMemberID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
                    FactionFeudMember member = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetMemberByID(memberClaimingId);
                    if (member != null)
                    {
                        title = member.name;
                    }

                    // Opponent Faction Name
                    subtitle = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.factionName;
                }
                else
                {
                    // Set default values
                    title = String.Empty;
                    subtitle = String.Empty;
                }

                // Logo
                logoPath = Singleton<FactionFeudManager>.Instance.curFactionFeud.battleHubOTAArt;
            }
        }
        else
        {
            // Quest branch: the title is "<LevelNo>  -  <localized level name>" when LevelNo is
            // set, and the localized name alone otherwise.
            var curQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;

            // Level Name
            if (curQuest.LevelNo != null)
            {
                title = curQuest.LevelNo + "  -  " + LORNETIALocalization.Get(curQuest.LevelName);
            }
            else
            {
                title = LORNETIALocalization.Get(curQuest.LevelName);
            }
            if (curQuest.League != null)
            {
                // Template 0 of the league supplies the background theme used to pick the skyline.
                MapNodeTemplateData levelTemplate = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(curQuest.League.ID, 0);
                if (levelTemplate != null)
                {
                    string bgTheme = levelTemplate.BGTheme;
                    if (bgTheme != null)
                    {
                        // Example: "Orlando_Tut" maps to "UI/Skylines/Skyline_Orlando", and a null
                        // theme gives "UI/Skylines/Skyline_Generic".
                        if (bgTheme == "Orlando_Tut")
                        {
                            bgTheme = "Orlando";
                        }
                    }
                    else
                    {
                        bgTheme = "Generic";
                    }
                    skylinePath = "UI/Skylines/Skyline_" + bgTheme;
                }
            }

            // Fight cards use a fixed subtitle and the card's hub image; other quests with a
            // league use its book name and logo.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
            {
                var fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(curQuest.League.ID);

                // Circuit Name
                subtitle = LORNETIALocalization.Get("!!NAV_TITLE_FIGHT_CLUB");

                // Logo
                logoPath = fightCard.Data.BattleHubImageOTA;
            }
            else if (curQuest.League != null)
            {
                // Circuit Name
                subtitle = curQuest.League.BookName;

                // Logo
                logoPath = curQuest.League.LogoArt;
            }
            // Runs last, so a quest without a league always ends with an empty subtitle and the
            // generic logo.
            if (curQuest.League == null)
            {
                // Circuit Name
                subtitle = String.Empty;

                // Logo
                logoPath = "UI/EventLogos/FrontEnd_EventLogo_Generic";
            }
        }
    }

    // SummaryButtons

    private Dictionary<Type, Action> summaryButtonsFactory;

    /// <summary>
    /// Button actions set by the summary or skip setup; the tap, click and back-button paths call
    /// them only when they are non-null.
    /// </summary>
    private Action smallButtonHandler;

    private Action bigButtonHandler;

    /// <summary>
    /// Maps flow types to their summary-button setup; types not listed, which are the victory flows
    /// other than VS, get the single Continue button from SetupSummaryButtonsDefault.
    /// </summary>
    private void InitSummaryButtonsFactory()
    {
        summaryButtonsFactory = new Dictionary<Type, Action>();
        summaryButtonsFactory.Add(typeof(PostMatchVSVictoryFlow), SetupSummaryButtonsForVS);
        summaryButtonsFactory.Add(typeof(PostMatchVSDefeatFlow), SetupSummaryButtonsForVS);
        summaryButtonsFactory.Add(typeof(PostMatchFactionFeudDefeatFlow), SetupSummaryButtonsForFactionFeudDefeat);
        summaryButtonsFactory.Add(typeof(PostMatchFightCardDefeatFlow), SetupSummaryButtonsForFightCardDefeat);
        summaryButtonsFactory.Add(typeof(PostMatchTheRoadDefeatFlow), SetupSummaryButtonsForTheRoadDefeat);
    }

    /// <summary>
    /// Hides the small button and shows the spacer so Continue stands alone.
    /// </summary>
    private void SetupSummaryButtonsDefault()
    {
        smallButton.SetActive(false);
        buttonSpacer.SetActive(true);
        bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
        bigButtonHandler = OnClickExit;
    }

    /// <summary>
    /// Both VS flows share this layout; Back to VS is a plain exit, which returns to the PVP
    /// screen.
    /// </summary>
    private void SetupSummaryButtonsForVS()
    {
        smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_BACK_TO_VS");
        smallButtonHandler = OnClickVSBackToVS;
        bigButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_BATTLE_AGAIN");
        bigButtonHandler = OnClickVSBattleAgain;
    }

    private void SetupSummaryButtonsForFactionFeudDefeat()
    {
        smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_VIEW_BRAWL");
        smallButtonHandler = OnClickFactionFeudViewBrawl;

        FactionFeudMatchup match = Singleton<FactionFeudManager>.Instance.curOpponentMatchup;
        FactionFeudMember member = null;
        if (match != null)
            member = Singleton<FactionFeudManager>.Instance.curOpponentMatchup.GetClaimingMember(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID);
        // Example: a claimed member with 2 fights offers Try Again, while 3 or more, or no member,
        // shows Continue.
        if (member != null && member.numberOfFightsByClaimed < 3)
        {
            bigButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_TRY_AGAIN");
            bigButtonHandler = OnClickFactionFeudTryAgain;
        }
        else
        {
            bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
            bigButtonHandler = OnClickExit;
        }
    }

    private void SetupSummaryButtonsForFightCardDefeat()
    {
        smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_VIEW_BLITZ");
        smallButtonHandler = OnClickFightCardViewBlitz;

        var curQuest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
        var fightCard = Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(curQuest.League.ID);

        // When every fight-card wrestler is injured, retrying is not offered.
        if (fightCard.CheckAllWrestlersInjured())
        {
            bigButtonLabel.text = LORNETIALocalization.Get("!!CONTINUE");
            bigButtonHandler = OnClickExit;
        }
        else
        {
            bigButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_TRY_AGAIN");
            bigButtonHandler = OnClickFightCardTryAgain;
        }
    }

    private void SetupSummaryButtonsForTheRoadDefeat()
    {
        smallButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_BACK_TO_MAP");
        smallButtonHandler = OnClickTheRoadBackToMap;
        bigButtonLabel.text = LORNETIALocalization.Get("!!PM_SUMMARY_TRY_AGAIN");
        bigButtonHandler = OnClickTheRoadTryAgain;
    }

    // Show SummaryButtons

    private void ShowSummaryButtons()
    {
        // Unsubscribes before doing anything, so repeated requests from the flow are ignored; the
        // recursive call below simply removes a handler that is already gone.
        currFlow.showSummaryButtons -= ShowSummaryButtons;

        // If the skip button is showing, the bar first plays its hide tween and re-enters this
        // method from the callback, now with isButtonsShow false, to lay out and show the summary
        // buttons.
        if (isButtonsShow)
        {
            isButtonsShow = false;
            buttonsHide.PlayWithCallback(
                        () => 
                        {
                            ShowSummaryButtons();
                        }, 
                        true);
        }
        else
        {
            smallButton.SetActive(true);
            bigButton.SetActive(true);
            buttonSpacer.SetActive(false);

            Action action;
            // Setup runs after both buttons are activated, so the default setup can turn the small
            // one back off.
            if (summaryButtonsFactory.TryGetValue(flowType, out action))
            {
                action();
            }
            else
            {
                SetupSummaryButtonsDefault(); // Default: Victory PVE Fight Card
            }

            buttonsShow.Play();
            isButtonsShow = true;
            // While tutorial block "Fight1" is incomplete, the loot tap-to-advance tutorial step
            // is started.
            if (!Singleton<TutorialController>.Instance.IsBlockComplete("Fight1"))
            {
                Singleton<TutorialController>.Instance.StartTutorialIfPrevStateComplete("Loot1_TapAdvance");
            }
        }
    }

    /// <summary>
    /// Shows a lone Skip button and marks the bar as shown, so a later ShowSummaryButtons hides it
    /// before showing the summary layout.
    /// </summary>
    private void ShowSkipAllButton()
    {
        currFlow.showSkipAllButton -= ShowSkipAllButton;
        smallButton.SetActive(true);
        smallButtonLabel.text = LORNETIALocalization.Get("!!BUTTON_SKIP");
        smallButtonHandler = OnClickSkip;
        bigButton.SetActive(false);
        buttonSpacer.SetActive(false);
        buttonsShow.Play();
        isButtonsShow = true;
        isSkipAllButtonShow = true;
    }

    /// <summary>
    /// Bound to the UI buttons; the actual behavior comes from whichever handler was last set up.
    /// </summary>
    public void OnClickSmallButton()
    {
        if (smallButtonHandler != null)
        {
            smallButtonHandler();
        }
    }

    public void OnClickBigButton()
    {
        if (bigButtonHandler != null)
        {
            bigButtonHandler();
        }
    }

    // Handlers

    void OnClickSkip()
    {
        if (currFlow == null)
        {
            return;
        }
        // Jumps the flow to its summary and stops the looping XP sound, which would otherwise keep
        // playing after its reveal is skipped.
        currFlow.SkipToSummary();
        Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
        isSkipAllButtonShow = false;
    }

    void OnClickVSBackToVS()
    {
        OnClickExit();
    }

    void OnClickVSBattleAgain()
    {
        Exit(SceneFlowManager.ReturnLocation.PvpPreMatch);
    }

    void OnClickFactionFeudViewBrawl()
    {
        Exit(SceneFlowManager.ReturnLocation.NotSet);
    }

    void OnClickFactionFeudTryAgain()
    {
        Exit(SceneFlowManager.ReturnLocation.FactionFeudPrep);
    }

    void OnClickFightCardViewBlitz()
    {
        Exit(SceneFlowManager.ReturnLocation.FightCardHub);
    }

    void OnClickFightCardTryAgain()
    {
        Exit(SceneFlowManager.ReturnLocation.PVEPrep);
    }

    void OnClickTheRoadBackToMap()
    {
        Exit(SceneFlowManager.ReturnLocation.NotSet);
    }

    void OnClickTheRoadTryAgain()
    {
        Exit(SceneFlowManager.ReturnLocation.PVEPrep);
    }

    void OnClickExit()
    {
        Exit();
    }

    /// <summary>
    /// Screen tap: advances within the current reveal rather than skipping it, and stops the
    /// looping XP sound.
    /// </summary>
    public void OnTapScreen()
    {
        if (currFlow == null)
        {
            return;
        }
        currFlow.SkipToNextInCurrentReveal();
        Singleton<LORNETIASoundPlayer>.Instance.StopLoopSound(XPSound);
    }
}
