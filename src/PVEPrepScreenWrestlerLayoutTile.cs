/*
 * Sets up a pre-match tile's special-rule display when it starts. It hides the stipulation button
 * and every gem icon. Then, outside faction feuds, it turns them back on for each active mode it
 * finds: survival, gem mod spawn and alternate gem rate. One PlayerPrefs flag per mode records
 * that the mode has been seen, so the rules popup is queued only on a mode's first appearance, and
 * at most once per Start. The click handlers pass button presses to the top screen, but only when
 * that screen is a PVEPrepScreenController.
 */
using UnityEngine;

public class PVEPrepScreenWrestlerLayoutTile : MonoBehaviour
{
	#region Field
	/// <summary>
	/// Player and opponent talent labels and their boost roots; no code in this class reads or
	/// writes them.
	/// </summary>
	[SerializeField]
	public KFFText mTalentPlayer;	
	[SerializeField]
	public KFFText mTalentPlayerBoost;
	[SerializeField]
	public GameObject mTalentPlayerBoostRoots;
	
	[SerializeField]
	public KFFText mTalentOpp;
	[SerializeField]
	public KFFText mTalentOppBoost;
	[SerializeField]
	public GameObject mTalentOppBoostRoots;

    /// <summary>
    /// Start hides this button, then shows it again if any special mode is active.
    /// </summary>
    public GameObject ButtonStipulationPopup;

    /// <summary>
    /// Start only ever activates these: SurvivalGraphic in survival matches, VSGraphic otherwise.
    /// </summary>
    public GameObject VSGraphic;
    public GameObject SurvivalGraphic;
    #endregion Field

    #region IsFirstTimePlayMod
    /// <summary>
    /// Stored as an int under its key, with 1 meaning true; a missing key reads as 0, which is
    /// false. True means this mode's rules popup has already been queued once.
    /// </summary>
    public bool IsFirstTimeGemMod { get
        {
            int value = PlayerPrefs.GetInt("FIRST_TIME_GEM_MOD", 0);
            if (value == 1)
                return true;
            else
                return false;
        }
        set
        {
            if (value)
                PlayerPrefs.SetInt("FIRST_TIME_GEM_MOD", 1);
            else
                PlayerPrefs.SetInt("FIRST_TIME_GEM_MOD", 0);

            // Saves at once, so the flag is not lost if the app closes before PlayerPrefs would
            // otherwise be written.
            PlayerPrefs.Save();
        }
    }

    public bool IsFirstTimeAlternateWeight
    {
        get
        {
            int value = PlayerPrefs.GetInt("FIRST_TIME_ALTERNATE_WEIGHT", 0);
            if (value == 1)
                return true;
            else
                return false;
        }
        set
        {
            if (value)
                PlayerPrefs.SetInt("FIRST_TIME_ALTERNATE_WEIGHT", 1);
            else
                PlayerPrefs.SetInt("FIRST_TIME_ALTERNATE_WEIGHT", 0);

            PlayerPrefs.Save();
        }
    }

    public bool IsFirstTimeSurvivalMatch
    {
        get
        {
            int value = PlayerPrefs.GetInt("FIRST_TIME_SURVIVAL_MATCH", 0);
            if (value == 1)
                return true;
            else
                return false;
        }
        set
        {
            if (value)
                PlayerPrefs.SetInt("FIRST_TIME_SURVIVAL_MATCH", 1);
            else
                PlayerPrefs.SetInt("FIRST_TIME_SURVIVAL_MATCH", 0);

            PlayerPrefs.Save();
        }
    }
    #endregion

    #region Unity Method
    /// <summary>
    /// The flag checks and updates below run only here, so each tile instance evaluates the modes
    /// once.
    /// </summary>
    void Start()
	{
        // Collecting the result across all three modes means one popup is queued, even when two
        // modes are seen for the first time in the same match.
        bool showStipulation = false, showSurvival = false;

        // Title bar gem state is reset first, so a previous screen's settings don't carry over
        // when no mode applies.
        Singleton<TopMenuTitleBarController>.Instance.isShowGemInfoRoot = false;
        Singleton<TopMenuTitleBarController>.Instance.ActiveTitleBarSpecialRulesTrigger(false);

        // Rule data must be loaded before the IsSurvivalMatch and other mode queries below.
        KFFSingleton<StipulationRuleController>.Instance.LoadData();

        for (int i = 0; i < Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo.Length; i++)
        {
            if (Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo[i] != null)
                Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo[i].SetActive(false);
        }

        ButtonStipulationPopup.SetActive(false);


        // Every mode branch is skipped during a faction feud, so that match type shows none of
        // this.
        if (KFFSingleton<StipulationRuleController>.Instance.IsSurvivalMatch() && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            ButtonStipulationPopup.SetActive(true);
            showSurvival = true;
            SurvivalGraphic.SetActive(true);
            // Example: in the first survival match the flag reads 0, so it is set to 1 and the
            // popup is queued; later survival matches find 1 and skip.
            if (!IsFirstTimeSurvivalMatch)
            {
                IsFirstTimeSurvivalMatch = true;
                showStipulation = true;
            }
        }

        if (KFFSingleton<StipulationRuleController>.Instance.IsGemModSpawnMode() && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            ButtonStipulationPopup.SetActive(true);

            Singleton<TopMenuTitleBarController>.Instance.isShowGemInfoRoot = true;
            // If both gem modes are active, the first branch activates the root and the second
            // skips this call, but both ShowGemInfoData calls still run.
            if (!Singleton<TopMenuTitleBarController>.Instance.GemInfoRoot.activeSelf)
            {
                ShowGemInfoRoot(Singleton<TopMenuTitleBarController>.Instance.GemInfoRoot, Singleton<TopMenuTitleBarController>.Instance.difficultDisplayCanvas);
            }
            KFFSingleton<StipulationRuleController>.Instance.ShowGemInfoData(Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo, SpecialSubMatchType.GemModSpawn);

            if (!IsFirstTimeGemMod)
            {
                IsFirstTimeGemMod = true;
                showStipulation = true;
            }
        }

        if (KFFSingleton<StipulationRuleController>.Instance.IsAlternateGemRateMode() && !Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
        {
            ButtonStipulationPopup.SetActive(true);

            Singleton<TopMenuTitleBarController>.Instance.isShowGemInfoRoot = true;
            if (!Singleton<TopMenuTitleBarController>.Instance.GemInfoRoot.activeSelf)
            {
                ShowGemInfoRoot(Singleton<TopMenuTitleBarController>.Instance.GemInfoRoot, Singleton<TopMenuTitleBarController>.Instance.difficultDisplayCanvas);
            }
            KFFSingleton<StipulationRuleController>.Instance.ShowGemInfoData(Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo, SpecialSubMatchType.AlternateGemRate);


            if (!IsFirstTimeAlternateWeight)
            {
                IsFirstTimeAlternateWeight = true;
                showStipulation = true;
            }
        }



        // The popup is pushed through the UI manager's queue by name.
        if (showStipulation)
        {
            Singleton<UIManager>.Instance.QueuePush("frontEnd_popup_stipulation_rules", null);
        }

        if (showSurvival==false)
        { 
            VSGraphic.SetActive(true);
        }
    }

    void Update()
    {

    }
    #endregion Unity Method

    #region Function
    /// <summary>
    /// Does nothing if another screen is on top.
    /// </summary>
    public void OnClickPRSInfo()
    {
        PVEPrepScreenController screenC = null;
        if (Singleton<UIManager>.Instance.TopScreen() is PVEPrepScreenController)
        {
            screenC = Singleton<UIManager>.Instance.TopScreen() as PVEPrepScreenController;
            screenC.OnRPSInfoPressed();
        }
    }

    public void OnClickBookButton()
    {
        PVEPrepScreenController screenC = null;
        if (Singleton<UIManager>.Instance.TopScreen() is PVEPrepScreenController)
        {
            screenC = Singleton<UIManager>.Instance.TopScreen() as PVEPrepScreenController;
            screenC.OnBookButtonPressed(1);
        }
    }
    /// <summary>
    /// Shows the rules popup whenever it is clicked, whatever the first-time flags say.
    /// </summary>
    public void OnClickStipulationRulePopup()
    {
        Singleton<UIManager>.Instance.QueuePush("frontEnd_popup_stipulation_rules", null);
    }

    public void ShowGemInfoRoot(GameObject root, CanvasGroup difficultDisplayCanvas)
    {
        root.SetActive(true);

        Singleton<TopMenuTitleBarController>.Instance.ActiveTitleBarSpecialRulesTrigger(true);

        difficultDisplayCanvas.interactable = true;

        // Removing the handler before adding it keeps it registered only once, even when
        // ShowGemInfoRoot is called again.
        Singleton<BackButtonManager>.Instance.RemoveBackCall(Singleton<TopMenuTitleBarController>.Instance.OnClickBack);
        Singleton<BackButtonManager>.Instance.AddBackCall(Singleton<TopMenuTitleBarController>.Instance.OnClickBack);
    }

    #endregion Function
}
