/*
 * Runs the loading and connect screen. On enable it restores the saved SFX and music volumes and
 * subscribes to login failure. Once the logo tween flag is set, Update refreshes the loading label
 * from the session state and computes load progress. When asset bundles are in use, it then waits
 * for a character bundle download. After that it routes the player into the right tutorial step.
 * Each route goes through AddDefaultWrestlers, which makes sure both tutorial wrestlers exist and
 * then runs a stored StartTutorial_* callback once. That callback seeds currencies, quests and
 * wrestlers, then loads the front-end or battle scene. Connection loss shows a single retry popup.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;

public class ConnectScreenController : MonoBehaviour
{
    /// <summary>
    /// Label that SetupVersionInfo clears on the first Update after the logo tween.
    /// </summary>
    [SerializeField]
    private Text mBuildVersion;
    /// <summary>
    /// Mixer that receives the SFX volume; OnEnable replaces it with the downloader's mixer when
    /// asset bundles are in use.
    /// </summary>
    [SerializeField]
    private AudioMixer masterMixer;
    public Text LoadingText;
    public GameObject spinningIcon;
    /// <summary>
    /// Seconds of accumulated unreachable network time, counted in mConnectionWaitTime, before
    /// OnConnectionError is raised.
    /// </summary>
    public const float SESSION_TIMEOUT_TIME = 5f;
    public bool DebugClearPref = false;


    /// <summary>
    /// Reset in OnEnable, in OnClickRetry and once loading completes; it only grows while the
    /// network is unreachable.
    /// </summary>
    private float mConnectionWaitTime;
    /// <summary>
    /// Makes sure LoadCharacterAssetBundles is requested only once per instance; later frames poll
    /// its progress instead.
    /// </summary>
    private bool startedAssetBundleDownload;
    /// <summary>
    /// Captured in Awake so Update can put the label back when the session is in neither LOAD_DATA
    /// nor WAITING_FOR_USERID.
    /// </summary>
    private string origLoadingText = null;

    /// <summary>
    /// Progress pair read by GetProgressCallback; totalLoadProgress can be doubled to reserve room
    /// for the bundle download.
    /// </summary>
    public int currentLoadProgress { get; private set; }
    public int totalLoadProgress { get; private set; }
    /// <summary>
    /// Static, so once the character bundles finish, later instances skip the download and the
    /// doubled total.
    /// </summary>
    static bool assetBundlesDownloaded;
	
    /// <summary>
    /// Found in Start; when present it shows progress through GetProgressCallback and this screen's
    /// own label and spinner are destroyed.
    /// </summary>
    private WPAssetBundleDownloaderUI assetBundleDownloaderUI;
    private int loadingManagerTotalProgress;

    /// <summary>
    /// Highest progress reported so far; GetProgressCallback clamps to it so the bar never moves
    /// backwards.
    /// </summary>
    private float maxProgress = 0f;
    /// <summary>
    /// Set when a tutorial resume route is picked, so Update does not start a second
    /// AddDefaultWrestlers chain on later frames.
    /// </summary>
    private bool tutorialRestartProcessed;
    /// <summary>
    /// Public flag polled by WaitForReloadGameRoutine; other code must set it to true before the
    /// reload proceeds.
    /// </summary>
    public bool isReload = false;

    /// <summary>
    /// Update returns immediately until this is set to true from outside this class.
    /// </summary>
    public bool IsLogoTweenCompleted = false;

    void Awake()
    {
        isReload = false;
        // Stored before Update starts overwriting the label's text.
        origLoadingText = LoadingText.text;
    }

    void OnEnable()
    {
        // A re-enabled screen starts its unreachable-time count from zero.
        mConnectionWaitTime = 0;

        // When asset bundles are in use, the downloader's mixer replaces the serialized one, so
        // the SFX volume below goes to that mixer.
        if (Application.isPlaying && LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            masterMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
        }

        // Each key is handled on its own: a missing one is reset to full, a saved one is loaded.
        if (!PlayerPrefs.HasKey("SFX_Volume"))
        {
            SetSfxVolume(1f);
        }
        else
        {
            float savedSFXSetting = PlayerPrefs.GetFloat("SFX_Volume");
            SetSfxVolume(savedSFXSetting);
        }
        if (!PlayerPrefs.HasKey("Music_Volume"))
        {
            SetMusicVolume(1f);
        }
        else 
        {
            float savedMusicSetting = PlayerPrefs.GetFloat("Music_Volume");
            SetMusicVolume(savedMusicSetting);
        }
        // Paired with the unsubscribe in OnDisable, so a disabled screen stops reacting to login
        // failures.
        if (SessionManager.Instance != null)
        {
            SessionManager.Instance.OnUserLoginFail += OnConnectionError;
        }
    }

    /// <summary>
    /// Converts a linear level to decibels with LinearToDecibel and writes it to the mixer's
    /// exposed "sfxVol" parameter.
    /// </summary>
    void SetSfxVolume(float sfxLvl)
    {
        float dBLvl = LORNETIAMusicController.LinearToDecibel(sfxLvl);
        masterMixer.SetFloat("sfxVol", dBLvl);
        
    }

    /// <summary>
    /// Music volume is handed to the music controller as the raw linear level, with no conversion
    /// done here.
    /// </summary>
    void SetMusicVolume(float musicLvl)
    {
        LORNETIAMusicController.Instance.SetMusicVolume(musicLvl);
    }

    void OnDisable()
    {
        if (SessionManager.HasInstance)
        {
            SessionManager.Instance.OnUserLoginFail -= OnConnectionError;
        }
    }

    /// <summary>
    /// Makes SetupVersionInfo run once, on the first Update after the logo tween completes.
    /// </summary>
    bool mInitializedVersionInfo = false;
    /// <summary>
    /// Limits OnConnectionError to one popup until OnClickRetry clears it.
    /// </summary>
    bool mShowingErrorMessage = false;


    /// <summary>
    /// Clears the build label and stores the wait indicator's default background colour in
    /// savedColor before making it transparent. Update puts savedColor back once loading finishes.
    /// This call must happen before that restore, which holds because Update calls it before any
    /// loading checks.
    /// </summary>
    void SetupVersionInfo()
    {
        string manifestVersionName = LORNETIAAndroidPlugin.GetManifestVersionName();
        string manifestVersionCode = LORNETIAAndroidPlugin.GetManifestVersionCode().ToString();

        if (mBuildVersion != null)
            mBuildVersion.text = string.Empty;

        savedColor = ICWaitIndicator.Instance.defaultBGColor;
        ICWaitIndicator.Instance.defaultBGColor = Color.clear;
    }

    void Start()
    {
        // When the downloader UI exists, it takes over progress display. It is forced busy and
        // pulls values through GetProgressCallback. The local label and spinner are destroyed, and
        // Unity's null comparison then makes SetLoadingText skip writes.
        assetBundleDownloaderUI = FindObjectOfType(typeof(WPAssetBundleDownloaderUI)) as WPAssetBundleDownloaderUI; 

        if (assetBundleDownloaderUI != null)
        {
            assetBundleDownloaderUI.forceBusy = true;

            if (LoadingText != null)
            {
                Destroy(LoadingText.gameObject);
            }

            if (spinningIcon != null)
            {
                Destroy(spinningIcon.gameObject);
            }

            // Cleared again by the SetGetProgressCallback coroutine after loading finishes.
            assetBundleDownloaderUI.getProgressCallback = GetProgressCallback;

            if (ICWaitIndicator.HasInstance)
            {
                //show our own wait indicator
                ICWaitIndicator.Instance.disabled = true;
            }
        }

        // A login failure raised before OnEnable subscribed would be missed, so the stored flag is
        // checked here as well.
        if (SessionManager.Instance.UserLoginFailed)
        {
            OnConnectionError();
        }

        currentLoadProgress = 0;
        totalLoadProgress = 0;
        maxProgress = 0f;
    }

    /// <summary>
    /// Wait indicator background colour saved by SetupVersionInfo and restored once loading
    /// completes.
    /// </summary>
    Color savedColor;

    void Update()
    {
        if(!IsLogoTweenCompleted)
            return;

        if (!mInitializedVersionInfo)
        {
            SetupVersionInfo();
            mInitializedVersionInfo = true;
        }

        // Unreachable time adds up across frames. At 60 fps about 300 unreachable frames pass 5
        // seconds. After that OnConnectionError is called every frame, but mShowingErrorMessage
        // keeps it to one popup.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {	
            mConnectionWaitTime += Time.deltaTime;
            if (mConnectionWaitTime > SESSION_TIMEOUT_TIME)
            {
                OnConnectionError();
            }
        }

        // The label uses only the first two characters of the current loading JSON string plus the
        // dot count. For example, a string beginning "ab" with a count of 3 shows "Loading ab 3".
        if (SessionManager.Instance.State == SessionManager.States.LOAD_DATA)
        {
            if (string.IsNullOrEmpty (LoadingManager.Instance.CurrentLoadingJson))
                return;

            char i, j;
            string userIDString;
            i = LoadingManager.Instance.CurrentLoadingJson [0];
            userIDString = i.ToString ();
            j = LoadingManager.Instance.CurrentLoadingJson [1];
            userIDString += j.ToString ();
            SetLoadingText("Loading " + userIDString + " " + LoadingManager.Instance.CurrentJsonProgressDotCount);
        }
        else if (SessionManager.Instance.State == SessionManager.States.WAITING_FOR_USERID)
        {
			SetLoadingText(string.Empty);	
        }
        else
        {
            SetLoadingText(origLoadingText);
        }

        // Mirrors the loading manager's counters; the current value may be raised below by bundle
        // download progress.
        currentLoadProgress = LoadingManager.Instance.currentLoadProgress;
        loadingManagerTotalProgress = LoadingManager.Instance.totalLoadProgress;

        // While bundles are still pending, the total is doubled and the second half is reserved
        // for the download. For example, a loading manager total of 10 gives 20 here, and 10 once
        // assetBundlesDownloaded is true.
        totalLoadProgress = loadingManagerTotalProgress + ((LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles() && !assetBundlesDownloaded) ? loadingManagerTotalProgress : 0);

        // Nothing below runs until the session reports ready; progress and label updates above
        // still run each frame.
        if (!SessionManager.Instance.IsReady())
            return;

        // The first ready frame starts the download and returns. Later frames add download
        // progress scaled to the loading manager total. For example, current 10, total 10 and
        // bundle progress 0.4 give 14 out of 20.
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles() && !assetBundlesDownloaded)
        {
            //download characters asset bundles
            if (!startedAssetBundleDownload)
            {
                startedAssetBundleDownload = true; 
                LORNETIASingleton<WPAssetBundleDownloader>.Instance.LoadCharacterAssetBundles();
                return;
            }
            else
            {
                currentLoadProgress += (int) (LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetCharacterAssetBundleProgress() * loadingManagerTotalProgress);

                if (!LORNETIASingleton<WPAssetBundleDownloader>.Instance.IsDone())
                {
                    SetLoadingText(LORNETIALocalization.Get("!!LOADING_ASSETS"));
                    return;
                }

                // Static, so the download is not repeated by a later instance.
                assetBundlesDownloaded = true;
            }
        }

        // Fail safe in case the wait gets stuck.
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles() && LORNETIASingleton<WPAssetBundleDownloader>.Instance.IsBusyDownloadingCharacterAssetBundles())
            return;

        // Forces the reported ratio to exactly 1 now that loading is done.
        currentLoadProgress = totalLoadProgress;

        ICWaitIndicator.Instance.defaultBGColor = savedColor;

        // Any background downloader object is destroyed once the foreground load is finished.
        WPAssetBundleDownloaderBackground bgDownloader = FindObjectOfType(typeof(WPAssetBundleDownloaderBackground)) as WPAssetBundleDownloaderBackground; 
        if (bgDownloader != null)
        {
            Destroy(bgDownloader.gameObject);
        }

        // Hands the downloader UI back: it is no longer forced busy, its busy icon is hidden and
        // re-enabled after 5 real seconds, and the progress callback is removed two frames later.
        // The coroutines run on the UI object, so they follow its lifetime rather than this
        // screen's.
        if (assetBundleDownloaderUI != null)
        {
            assetBundleDownloaderUI.forceBusy = false;
            assetBundleDownloaderUI.EnableBusyIcon(false);
            assetBundleDownloaderUI.StartCoroutine(EnableBusyIconCoroutine(5));
            assetBundleDownloaderUI.StartCoroutine(SetGetProgressCallback(assetBundleDownloaderUI));
            if (ICWaitIndicator.HasInstance)
            {
                //allow other wait indicator messages again..
                ICWaitIndicator.Instance.disabled = false;
            }
        }

        // Clears the unreachable timer so a connection error is not raised after loading
        // completes.
        mConnectionWaitTime = 0;

        //Check if Player has a completed "User data reset" tutorial and force Tutorial Restart.
        Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_FTUE");
       
        // Tutorial routing. This runs on every Update that reaches this point, until a scene
        // change removes the screen.
        if (TutorialController.Instance != null)
        {
            // A completed Backstage4 whose end message was never seen is reopened. The check below
            // then sends the player down the restart path instead of straight to the front end.
            if (TutorialController.Instance.IsBlockComplete("Backstage4")
                && !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.IsExperienced("TutorialEndMessage"))
            {
                TutorialDataManager.Instance.GetBlock("Backstage4").Completed = false;
            }


            // Finished tutorial: the downloader is told to run its post-tutorial download without
            // the slideshow, then the front end loads.
            if (TutorialController.Instance.IsBlockComplete("Backstage4"))
            {
                if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
                {
                    LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
                    LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = false;
                }

                LoadFrontEndScene();
            }
            else if (!tutorialRestartProcessed)
            { 
                // Beta path: every block except "Trainer_Set" is marked complete and the end
                // message is marked as seen before the skip callback runs.
                if (Singleton<UIManager>.Instance.DevR15_BETA_Active)
                {
                    List<string> preComplete = new List<string>();

                    preComplete.Add("Trainer_Set");

                    TutorialDataManager.Instance.DebugCompleteAllBlocksExcept(preComplete);
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetExperience("TutorialEndMessage");

                    AddDefaultWrestlers(StartSkipAllTutorial_ForR15Beta);
                }
                else
                {
                    WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                    QuestData questData = null;
                    // Checks go from the most advanced block downward, and the first match wins.
                    // For example, a player with Fight1 and Fight2 complete matches Fight2 and
                    // resumes at BackStage2. Both Fight3 and Backstage2 resume at Fight4.
                    if (TutorialController.Instance.IsBlockComplete("Backstage3_r6"))
                    {
                        tutorialRestartProcessed = true;

                        // Only the two latest resume points request the post-tutorial download
                        // with the slideshow.
                        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
                        {
                            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
                            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
                        }

                        AddDefaultWrestlers(StartTutorial_BackStage4);

                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight4"))
                    {
                        tutorialRestartProcessed = true;

                        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
                        {
                            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerAfterFTUEDownload = true;
                            LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShouldTriggerSlideShow = true;
                        }

                        AddDefaultWrestlers(StartTutorial_BackStage3);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight3"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_Fight4);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Backstage2"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_Fight4);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight2"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_BackStage2);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Backstage1_2"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_Fight2);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Backstage1"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_BackStage1_2);
                    }
                    else if (TutorialController.Instance.IsBlockComplete("Fight1"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_BackStage1);
                    }
                    //User has a default tutorial Complete
                    else if (TutorialDataManager.Instance.GetBlock("Backstage3") != null
                         && TutorialController.Instance.IsBlockComplete("Backstage3"))
                    {
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_Fight4);
                    }
                    //Start the Tutorial Process, someone opened the game for the first time
                    else
                    {
                        // Second guard beside tutorialRestartProcessed, so first-time setup starts
                        // only once.
                        if (mNewUserInitStarted)
                            return;

                        mNewUserInitStarted = true;
                        tutorialRestartProcessed = true;

                        AddDefaultWrestlers(StartTutorial_Fight1);

                        // Starting quantities are tracked only for a player the session marks as
                        // new.
                        if (SessionManager.Instance.theSession.ThePlayer.isNew)
                        {
                            WPAnalyticsManager.Instance.TrackStartingQuantities();//track starting quantites for new step user
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Seeds the same state as StartTutorial_BackStage4. It then sends a server reset request
    /// instead of loading directly; the front end loads from R15Beta_ResetUser_Callback.
    /// </summary>
    void StartSkipAllTutorial_ForR15Beta(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        //cheat the Wrestler PVE levels..
        WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
        // Currency amounts are written locally with analytics ignored; no server call is made
        // here.
        resourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 200, noAnalytics);
        resourcesData.SetCurrencyToInventoryLocal("HardCurrency", 90, noAnalytics);

        // Dictionary indexer assignment, so the "Red" entry is added or overwritten with 1.
        resourcesData.Color_TP_Pools["Red"] = 1;

        WrestlerItem WI = null;
        // The first tutorial wrestler gets 1600 Xp. Its current HP is then set from the HP read
        // after that change, and it becomes the current wrestler.
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        
        if (WI != null)
        {
            WI.Xp = 1600;
            int HP_Temp = WI.HP;
            WI.SetCurrentHP(HP_Temp);
            resourcesData.SetCurrentWrestler(WI);
        }

        // A second wrestler form is added here without the Find check used for the others.
        WI = new WrestlerItem("SS_RReigns_Current_1Star_Silver");
        resourcesData.Wrestlers.Add(WI);

        progressionData.AddUnlockedLeague(0, "League_NXT");
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4);


        //Reset User Data Call -> Clear all data except Inventory (This is the Client Call)
        TFServerOp resetUserRequest = Multiplayer.Multiplayer.ResetUserFromTutorial(SessionManager.Instance.theSession, R15Beta_ResetUser_Callback);
        // The blocking wait is registered before Execute, so it is in place when the request is
        // sent.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.RESET_USER, null, resetUserRequest);
        resetUserRequest.Execute();
    }

    /// <summary>
    /// Ignores success and the response data and always tries to load the front end.
    /// </summary>
    private void R15Beta_ResetUser_Callback(bool success, Dictionary<string, object> dict)
    {
        LoadFrontEndScene();
    }

    /// <summary>
    /// Seeds currencies, the red pool, the levelled first wrestler, an extra wrestler and the NXT
    /// league, then returns the player to the Backstage4 map spot.
    /// </summary>
    void StartTutorial_BackStage4(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        //cheat the Wrestler PVE levels..
        WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
        resourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 200, noAnalytics);
        resourcesData.SetCurrencyToInventoryLocal("HardCurrency", 90, noAnalytics);

        resourcesData.Color_TP_Pools["Red"] = 1;

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        if (WI != null)
        {
            WI.Xp = 1600;
            int HP_Temp = WI.HP;
            WI.SetCurrentHP(HP_Temp);
            resourcesData.SetCurrentWrestler(WI);
        }

        WI = new WrestlerItem("SS_RReigns_Current_1Star_Silver");
        resourcesData.Wrestlers.Add(WI);

        progressionData.AddUnlockedLeague(0, "League_NXT");
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage4);

        LoadFrontEndScene();
    }

    /// <summary>
    /// Like BackStage4, but it also grants 400 premium shards, adds no extra wrestler and marks
    /// quest Q_FTUE_003 complete before returning to the Backstage3 map spot.
    /// </summary>
    void StartTutorial_BackStage3(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        //cheat the Wrestler PVE levels..
        WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
        resourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 200, noAnalytics);
        resourcesData.SetCurrencyToInventoryLocal("HardCurrency", 90, noAnalytics);
        resourcesData.SetCurrencyToInventoryLocal("GachaShard_Premium", 400, noAnalytics);

        resourcesData.Color_TP_Pools["Red"] = 1;

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        if (WI != null)
        {
            WI.Xp = 1600;
            int HP_Temp = WI.HP;
            WI.SetCurrentHP(HP_Temp);
            resourcesData.SetCurrentWrestler(WI);
        }


        progressionData.AddUnlockedLeague(0, "League_NXT");
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage3);

        progressionData.AddQuestToCompList(0, "Q_FTUE_003");

        LoadFrontEndScene();
    }

    /// <summary>
    /// Leaves currencies and wrestlers alone except for topping shards up. For example, a balance
    /// of 250 becomes 400, while 600 stays as it is.
    /// </summary>
    void StartTutorial_BackStage3_RemoveSSCallback(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        progressionData.AddUnlockedLeague(0, "League_NXT");
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map_FTUE_Backstage3);

        progressionData.AddQuestToCompList(0, "Q_FTUE_003");

        int shardCount = resourcesData.GetCurrencyAmount("GachaShard_Premium");

        //Add Shards, if not enough (enforce this for tutorial re-buy flow)
        if (shardCount < 400)
        {
            WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
            resourcesData.SetCurrencyToInventoryLocal("GachaShard_Premium", 400, noAnalytics);
        }

        LoadFrontEndScene();
    }

    /// <summary>
    /// Rebuilds the state after the first quest. Q_FTUE_001 goes into the new list and the
    /// completed list (with an extra argument 3) and becomes the last active quest. Q_FTUE_003 is
    /// also marked complete, and the player returns to the plain map.
    /// </summary>
    void StartTutorial_BackStage2(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        string questStrID = "Q_FTUE_001";

        WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
        resourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 1800, noAnalytics);

        // Difficulty 0 is used for every tutorial quest lookup in this class.
        QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        progressionData.AddQuestToNewList(0, questData, "clearfirsttime", 1);

        progressionData.LastActiveQuest = questStrID;

        progressionData.AddQuestToCompList(0, "Q_FTUE_001", 3);

        progressionData.AddQuestToCompList(0, "Q_FTUE_003");

        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

        //Add Shards, if not enough (enforce this for tutorial re-buy flow)
        int shardCount = resourcesData.GetCurrencyAmount("GachaShard_Premium");
        if (shardCount < 400)
        {
            resourcesData.SetCurrencyToInventoryLocal("GachaShard_Premium", 400, noAnalytics);
        }

        // The first tutorial wrestler's Xp is reset to 0, and the other tutorial wrestler becomes
        // the current one.
        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));

        if (WI != null)
        {
            WI.Xp = 0;
        }

        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
        if (WI != null)
        {
            resourcesData.SetCurrentWrestler(WI);
        }

        LoadFrontEndScene();
    }

    /// <summary>
    /// Prepares the Q_FTUE_003 battle: currencies, the levelled first wrestler, the opponent and
    /// the active quest, then loads the battle scene. The opponent and quest must be set before
    /// LoadBattleScene.
    /// </summary>
    void StartTutorial_Fight4(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;

        resourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 200, noAnalytics);
        resourcesData.SetCurrencyToInventoryLocal("HardCurrency", 190, noAnalytics);

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        if (WI != null)
        {
            WI.Xp = 1600;
            int HP_Temp = WI.HP;
            WI.SetCurrentHP(HP_Temp);
            resourcesData.SetCurrentWrestler(WI);
        }

        string questStrID = "Q_FTUE_003";
        SetOpponentWrestlerForTut(questStrID);
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

        progressionData.LastActiveQuest = questStrID;

        QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        // questData.League is read directly, so the lookup must return a quest for this ID.
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);
        LoadBattleScene();
    }

    /// <summary>
    /// Same battle setup as StartTutorial_Fight4, without the Xp change or soft currency. Hard
    /// currency is only topped up to 190, so 100 becomes 190 and 250 stays.
    /// </summary>
    void StartTutorial_Fight4_RemoveSSCallback(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        string questStrID = "Q_FTUE_003";
        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

        progressionData.LastActiveQuest = questStrID;

        QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);

        //Add Hard Currency, if not enough (enforce this for tutorial re-buy flow)
        int hardCurrCount = resourcesData.GetCurrencyAmount("HardCurrency");
        if (hardCurrCount < 190)
        {
            WPAnalyticsTransaction noAnalytics = WPAnalyticsTransaction.IGNORE;
            resourcesData.SetCurrencyToInventoryLocal("HardCurrency", 190, noAnalytics);
        }

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        if (WI != null)
        {
            resourcesData.SetCurrentWrestler(WI);
        }

        SetOpponentWrestlerForTut(questStrID);
        LoadBattleScene();
    }

    /// <summary>
    /// Sets Q_FTUE_001 as the active battle with the second tutorial wrestler, and queues
    /// Q_FTUE_003 as the next quest.
    /// </summary>
    void StartTutorial_Fight2(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        string questStrID = "Q_FTUE_001";

        LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.Map);

        QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);
        progressionData.LastActiveQuest = questStrID;

        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 1800, WPAnalyticsTransaction.IGNORE);

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
        if (WI != null)
        {
            resourcesData.SetCurrentWrestler(WI);
        }

        SetOpponentWrestlerForTut(questStrID);

        questStrID = "Q_FTUE_003";
        questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        // A fresh list replaces any queued quests, so Q_FTUE_003 is the only follow-up.
        Singleton<PlayerInfoScript>.Instance.StateData.NextQuests = new List<QuestData>();
        Singleton<PlayerInfoScript>.Instance.StateData.NextQuests.Add(questData);
        LoadBattleScene();
    }

    /// <summary>
    /// Marks Q_FTUE_001 complete and active, selects the second tutorial wrestler, writes soft
    /// currency and returns to the front end.
    /// </summary>
    void StartTutorial_BackStage1_2(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        string questStrID = "Q_FTUE_001";

        progressionData.AddQuestToCompList(0, questStrID);
        progressionData.LastActiveQuest = questStrID;

        QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty(questStrID, 0);
        Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
        if (WI != null)
        {
            resourcesData.SetCurrentWrestler(WI);
        }
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 1800, WPAnalyticsTransaction.IGNORE);
        LoadFrontEndScene();
    }

    /// <summary>
    /// Like BackStage1_2, but without setting an active or last active quest.
    /// </summary>
    void StartTutorial_BackStage1(bool success, Dictionary<string, object> dict)
    {
        WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

        progressionData.AddQuestToCompList(0, "Q_FTUE_001");

        WrestlerItem WI = null;
        WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
        if (WI != null)
        {
            resourcesData.SetCurrentWrestler(WI);
        }
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 1800, WPAnalyticsTransaction.IGNORE);
        LoadFrontEndScene();
    }

    /// <summary>
    /// The whole setup runs only when BlockOnlyIfPermaBanned returns true. AddDefaultWrestlers runs
    /// first and adds the wrestler if missing, so Find returns it here. This route starts the
    /// Fight1 tutorial block instead of loading a scene itself.
    /// </summary>
    void StartTutorial_Fight1(bool success, Dictionary<string, object> dict)
    {
        if (Singleton<UserSuspensionManager>.Instance.BlockOnlyIfPermaBanned())
        {
            WPPVEProgressionData progressionData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
            WPResourceData resourcesData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;

            WrestlerItem WI = null;
            WI = resourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
            resourcesData.SetCurrentWrestler(WI);

            string questStrID = "Q_FTUE_000";
            SetOpponentWrestlerForTut(questStrID);

            QuestData questData = QuestDataManager.Instance.GetDataWithDifficulty("Q_FTUE_000", 0);
            Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(questData, questData.League);

            TutorialController.Instance.StartTutorialBlock("Fight1");
        }
    }

    /// <summary>
    /// The quest's main loadout becomes the single opponent. Each non-null entry of SetLoadouts is
    /// copied into the same index of OpponentWrestlers, so that list needs at least as many slots.
    /// Null entries leave the existing slot unchanged.
    /// </summary>
    void SetOpponentWrestlerForTut(string qid)
    {
        QuestData questData = QuestDataManager.Instance.GetData(qid, true);

        WrestlerItem WI = new WrestlerItem(questData.SetLoadout);
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestler = WI;

        for (int i = 0; i < questData.SetLoadouts.Count; i++)
		{
			if (questData.SetLoadouts [i] != null)
			{
				WrestlerItem Opponent_WI = new WrestlerItem (questData.SetLoadouts [i]);
				Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers [i] = Opponent_WI;
			}
        }

    }

    #region Tutorial Wrestlers Save
    /// <summary>
    /// Uses realtime, so the 5-second wait is not affected by time scale. It yields once per frame,
    /// then re-enables the icon through the static UI instance.
    /// </summary>
    static IEnumerator EnableBusyIconCoroutine(int delay)
    {
        float time = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - time < delay)
        {
            yield return null;
        }

        WPAssetBundleDownloaderUI.Instance.EnableBusyIcon(true);
        yield break;
    }

    /// <summary>
    /// Refreshes the UI message on two consecutive frames, then hides the label and clears the
    /// progress callback on the third. The null check runs every time because the UI can be
    /// destroyed between frames.
    /// </summary>
    static IEnumerator SetGetProgressCallback(WPAssetBundleDownloaderUI assetBundleDownloaderUI)
    {
        if (assetBundleDownloaderUI != null)
            assetBundleDownloaderUI.UpdateMessage();

        //keep message for a bit
        yield return null;
        if (assetBundleDownloaderUI != null)
            assetBundleDownloaderUI.UpdateMessage();

        yield return null;
        if (assetBundleDownloaderUI != null)
        {
            assetBundleDownloaderUI.HideMessageLabel(true);
            assetBundleDownloaderUI.getProgressCallback = null;
        }
    }
    #endregion

    /// <summary>
    /// The front end loads whatever the stored response or its error code is, and the method always
    /// returns true.
    /// </summary>
    private bool WrestlersLevelUpdateCallBack(ICMPMessageType message)
    { 
        ICMessageResponse mr = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
        if (mr == null || mr.errorCode < 0)
        {
            //Load next scene or quest selection
        }
        LoadFrontEndScene();

        return true;
    }

    /// <summary>
    /// Set only on the first-time tutorial path.
    /// </summary>
    bool mNewUserInitStarted = false;
    /// <summary>
    /// Stores the callback first because StartTutorialCallback reads it. Then either tutorial
    /// wrestler form that is missing is added as player owned. The final call is synchronous, so
    /// the chosen StartTutorial_* method runs inside the same Update.
    /// </summary>
    void AddDefaultWrestlers(MessageCallback _callback)
    {
        mCallback = _callback;
        
        //Tutorial Wrestlers
        WrestlerItem foundSaveData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_TheRock_Tattoo_1Star_Bronze"));
        if (foundSaveData == null)
        {
            foundSaveData = new WrestlerItem("SS_TheRock_Tattoo_1Star_Bronze");
            foundSaveData.IsPlayerOwned = true;
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(foundSaveData);
        }

        WrestlerItem twSaveData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find((m) => (m.Form.ID == "SS_JohnCena_Tshirt_1Star_Bronze"));
        if (twSaveData == null)
        {
            twSaveData = new WrestlerItem("SS_JohnCena_Tshirt_1Star_Bronze");
            twSaveData.IsPlayerOwned = true;
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(twSaveData);
        }

        StartTutorialCallback(true, null);
    }

    /// <summary>
    /// Recruit chain: with posters for the first tutorial wrestler it recruits that one, and
    /// AddRockCallback then checks the other. With none, it checks the other directly. Every path
    /// ends in WrestlerDataLoadStart, including a failed result.
    /// </summary>
    void AddDefaultWrestlersCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            // From Client-Defaults save data. Add Tutorial Wrestlers without going to server. FTUE Tutorial already complete, data migration
            //Tutorial Wrestlers
            PosterData tutorialPosterData = PosterDataManager.Instance.GetData("Poster_TheRock_Tattoo_1Star_Bronze", true);
            int posterCount = 0;
            posterCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterCount(tutorialPosterData);

            if (posterCount > 0)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RecruitWrestler("Poster_TheRock_Tattoo_1Star_Bronze", AddRockCallback);
                return;
            }
            else
            {
                tutorialPosterData = PosterDataManager.Instance.GetData("Poster_JohnCena_Tshirt_1Star_Bronze", true);
                posterCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterCount(tutorialPosterData);
                if (posterCount > 0)
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RecruitWrestler("Poster_JohnCena_Tshirt_1Star_Bronze", WrestlerDataLoadStart);
                    return;
                }
            }
        }
        WrestlerDataLoadStart(true, null);
    }

    /// <summary>
    /// After the first recruit, recruits the second wrestler when its poster count is above zero;
    /// otherwise it goes straight to loading wrestler data.
    /// </summary>
    void AddRockCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            PosterData tutorialPosterData = PosterDataManager.Instance.GetData("Poster_JohnCena_Tshirt_1Star_Bronze", true);
            int posterCount = 0;
            posterCount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetPosterCount(tutorialPosterData);
            if (posterCount > 0)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RecruitWrestler("Poster_JohnCena_Tshirt_1Star_Bronze", WrestlerDataLoadStart);
                return;
            }
        }
        WrestlerDataLoadStart(true, null);
    }

    /// <summary>
    /// Fetches all wrestlers from the server under a blocking wait. The response goes to
    /// StartTutorialCallback, which runs the stored callback.
    /// </summary>
    void WrestlerDataLoadStart(bool success, Dictionary<string, object> dict)
    {
        TFServerOp request = Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, StartTutorialCallback);
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, request);
        request.Execute();
    }

    /// <summary>
    /// Single pending continuation set by AddDefaultWrestlers; a later call replaces it.
    /// </summary>
    MessageCallback mCallback;


    /// <summary>
    /// Runs the stored callback only on success and clears it afterwards, so a repeat call does
    /// nothing. On failure the callback stays stored.
    /// </summary>
    void StartTutorialCallback(bool success, Dictionary<string, object> dict)
    {
        if (success && mCallback != null)
        {
            mCallback(success, dict);
            mCallback = null;
        }
    }

    /// <summary>
    /// Clears the timer and popup flag first so a new failure can show the popup again. Without a
    /// session it waits for isReload. Otherwise it deactivates this screen, which unsubscribes in
    /// OnDisable, unlocks input and reloads the game.
    /// </summary>
    public void OnClickRetry()
    {
        mConnectionWaitTime = 0;
        mShowingErrorMessage = false;

        if (SessionManager.Instance == null || SessionManager.Instance.theSession == null)
        {
            isReload = false;
            // Started by name, so renaming WaitForReloadGameRoutine stops this call from finding
            // it.
            StartCoroutine("WaitForReloadGameRoutine");
            return;
        }
        gameObject.SetActive(false);

        InputLock.ForceUnlock();

        if (SessionManager.Instance != null && SessionManager.Instance.theSession != null)
        {
            SessionManager.Instance.theSession.ReloadGame();
        }
    }

    /// <summary>
    /// WaitUntil polls every frame. isReload is cleared before reloading so the next wait starts
    /// from false.
    /// </summary>
    IEnumerator WaitForReloadGameRoutine()
    {
        yield return new WaitUntil(() =>
        {
            bool expectedValue = true;
            return isReload == expectedValue;
        });

        isReload = false;
        SessionManager.Instance.theSession.ReloadGame();
    }

    /// <summary>
    /// Shows at most one popup until retry. Each shown popup is also tracked in analytics and
    /// logged as a critical error, and its retry button calls OnClickRetry.
    /// </summary>
    void OnConnectionError()
    {
        if (!mShowingErrorMessage)
        {
            mShowingErrorMessage = true;
            string title = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR");
            string description = LORNETIALocalization.Get("!!WARNING_CONNECTIONERROR_DESC");


            WPAnalyticsManager.Instance.TrackErrorNotification("no_connection",null,title,description);
            SimplePopupController.Instance.ShowMessage(title, description, OnClickRetry, LORNETIALocalization.Get("!!BUTTON_RETRY"));
            LORNETIADebug.LogCriticalError(title + " - " + description);
        }
    }

    /// <summary>
    /// The scene loads only when BlockOnlyIfPermaBanned returns true; otherwise nothing happens.
    /// </summary>
    void LoadFrontEndScene()
    {
        if (Singleton<UserSuspensionManager>.Instance.BlockOnlyIfPermaBanned())
        	LORNETIASingleton<SceneFlowManager>.Instance.LoadFrontEndScene();
    }

    /// <summary>
    /// Same gate as LoadFrontEndScene; the battle scene is loaded with false as its argument.
    /// </summary>
    void LoadBattleScene()
    {
        if (Singleton<UserSuspensionManager>.Instance.BlockOnlyIfPermaBanned())
        	LORNETIASingleton<SceneFlowManager>.Instance.LoadBattleScene(false);
    }

    #region Loading

    /// <summary>
    /// The null check also covers the label destroyed in Start, using Unity's null comparison.
    /// </summary>
    public void SetLoadingText(string txt)
    {
        if (LoadingText != null)
        {
            LoadingText.text = txt;
        }
    }

    /// <summary>
    /// Reports the ratio of current to total progress. Below 0.5 it adds loading manager progress
    /// scaled by the total. For example, 8/20 = 0.4 plus a load progress of 0.5 / 20 gives 0.425.
    /// With a total of 0 it reports 0 and leaves maxProgress unchanged.
    /// </summary>
    bool GetProgressCallback(out string msg, out float progress)
    {
        progress = 0f;

        if (totalLoadProgress > 0)
        {
            progress = (float)currentLoadProgress / (float)totalLoadProgress;

            // Upper half: a busy smart bundle batch replaces the value with its own percent.
            // Otherwise a busy asset bundle manager adds its progress scaled by the total. For
            // example, 14/20 = 0.7 plus 0.6/20 gives 0.73.
            if (progress >= 0.5f && progress < 1f)
            {
                float percent = 0f;
                //split progress - first half is for getting downloads...

                if (LORNETIASmartBundle.Instance != null && LORNETIASmartBundle.Instance.IsBusyLoadingBatch(out percent)) //Load progress, show smart bundled previews..
                {
                    progress = percent;
                }
                else if (LORNETIASingleton<LORNETIAAssetBundleManager>.Instance != null && LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.IsBusy)
                {
                    progress += (LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetLoadProgress(false, false)) * (1f / totalLoadProgress);
                    if (progress > 1f)
                        progress = 1f;
                }
            }
            else if (progress < 0.5f && LoadingManager.Instance != null && LoadingManager.Instance.isBusy) 
            {
                progress += (LoadingManager.Instance.GetLoadProgress()) * (1f / totalLoadProgress);
                if (progress > 1f)
                    progress = 1f;
            }

            // High-water clamp: a lower reading, such as a smart bundle percent below an earlier
            // value, is raised back to maxProgress.
            if (progress > maxProgress)
                maxProgress = progress;

            if (progress < maxProgress)
                progress = maxProgress;
        }

        // Always returns true with the localized loading message, whatever the progress is.
        msg = LORNETIALocalization.Get("!!LOADING");
        return true;
    }
    #endregion
}
