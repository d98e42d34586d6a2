/*
 * Drives one tour tile in the tour-select scroller; TourSelectController's PopulateTourTile calls
 * Populate to bind the view to a TourTileCell, and views are reused for different cells. While the
 * cell has no boss wrestler, CheckMapLayoutData reads the league's map template into the cell:
 * theme, boss, boss colour, defeat flag and recommended talent. Lock state comes from save-data
 * progression at bind time and from the league's time availability checked every frame.
 * SetUILockState switches text, colours and the portrait material between the two states. A click
 * selects the tour and queues the cylinder map; StartUnlockSequence plays the animation the
 * controller waits on through UNLOCKING.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class TourTileScript : MonoBehaviour
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public TourTileCell Cell;

    public LORNETIAText TourIndexText;
    public LORNETIAText PromptText;
    public LORNETIAText ProgressionText;
    public LORNETIAText TalentText;
    public LORNETIAText TimeLockText;

    public Image PortraitImage;
    public Image SkylineImage;
    public LORNETIAText StatusText;
    public Image StatusFade;

    public Color NewColor;
    public Color LockedColor;
    public Color UnlockedColor;
    public Color ReplayColor;

    public Color LockedThemeColor;
    public Color ContinueThemeColor;
    public Color ReplayThemeColor;
    /// <summary>
    /// Copied from the cell on each bind so that a reused view shows the current cell's boss
    /// colour.
    /// </summary>
    private Color BossGemColor;

    public Material LockedBossMat;

    public Image[] BossColorImages;
    public Image[] ThemeColorImages;
    public Image[] ThemeColorImagesDark;
    /// <summary>
    /// Scale for dark theme images: 0.25 turns (0.8, 0.4, 0.2) into (0.2, 0.1, 0.05), with alpha
    /// set to 1 by the three-argument Color constructor.
    /// </summary>
    private float ThemeColorDarkFrac = 0.25f;

    public GameObject LockedGroup;
    public GameObject FauxGoButton;
    public GameObject ContinueBG;
    public GameObject VFXRootNode;

    public Button SelectButton;

    public GameObject TourUnlockVFX;
    public float VFXSpawnDelay = 1.0f;

    public AudioClip MapLoadSound;

    public GameObject NewStack;

    private const string skylineSourcePath = "UI/Skylines/";

    private TourSelectController tourController;
    private bool mUnlocking;
    /// <summary>
    /// Set at bind time; while true, Update skips the time-lock check, so only the progression lock
    /// applies.
    /// </summary>
    private bool progressionLocked = false;
    /// <summary>
    /// Holds the previous check's result so UpdateTimeLock changes the UI only when the state
    /// flips.
    /// </summary>
    private bool timeLocked = false;
    private bool defeatedBoss;

    /// <summary>
    /// Written to the locked portrait material's "_Saturation" property.
    /// </summary>
    private float LockedBossDesatAmt = 0.35f;

	private void Awake()
	{
        if (Application.isPlaying && LockedBossMat != null
            && LORNETIAResourceManager.HasInstance && LORNETIAResourceManager.Instance.IsUsingAssetBundles())
            LORNETIAResourceManager.FixLoadedResource(LockedBossMat);
    }

    public void Populate(TourSelectController _controller, TourTileCell _cell)
    {
        tourController = _controller;
        Cell = _cell;
        // Runs whenever the cell still has no boss, so a league without a valid boss node is read
        // again on every bind.
        if (Cell.BossWrestler == null)
        {
            CheckMapLayoutData();
        }
        // The boss's colour and defeat are kept in the cell, so a recycled tile shows its own cell's.
        BossGemColor = Cell.BossGemColor;
        defeatedBoss = Cell.BossDefeated;

        // Resets to the unlocked look first because the view may still show another cell's state.
        SetUILockState(false);
        progressionLocked = false;
        timeLocked = false;

        StatusText.text = LORNETIALocalization.Get(_cell.League.Name).ToUpper();

        // A BGTheme of "Orlando" loads "UI/Skylines/Skyline_Orlando".
        string bgTheme = skylineSourcePath + "Skyline_" + _cell.BGTheme;
        LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(bgTheme, SkylineImage, null, null, false, true, null, false);

        PlayerSaveData playerData = Singleton<PlayerInfoScript>.Instance.SaveData;
        int difficulty = playerData.PlayerData.SelectedDifficulty;
        
        // Uses the save's selected difficulty, which TourSelectController writes before it fills
        // the scroller.
        progressionLocked = !playerData.PVEProgressionData.IsLeagueUnlocked(difficulty, Cell.League);
        if (progressionLocked)
        {
            SetUILockState(true);
        }
        else
        {
            // This way we can avoid frame 0 issues where time lock isn't applied yet
            UpdateTimeLock();
        }

        ProgressionText.text = Cell.Progress != null ? string.Format("{0} / {1}", Cell.Progress.CurrentStars, Cell.Progress.TotalStars) : "0 / 0";

        if(Cell.BossWrestler != null)
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Cell.BossWrestler.PortraitTextureBig, PortraitImage, null, null, false, true, null, false);
        }

        foreach (Image img in BossColorImages)
        {
            img.color = BossGemColor;
        }

        TalentText.text = Cell.RecommendedTalentScore.ToString();

        UpdateNewQuestStackCount();
    }

    /// <summary>
    /// Counts never-played quests only for the Recurrent, Daily and Event quest lines; any other
    /// line hides the stack.
    /// </summary>
    public void UpdateNewQuestStackCount()
    {
        int stackCount = 0;
        if (Cell.League.QuestLine == QuestLineEnum.Recurrent ||
            Cell.League.QuestLine == QuestLineEnum.Daily ||
            Cell.League.QuestLine == QuestLineEnum.Event)
        {
            stackCount = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.CountNeverPlayedQuestInLeague(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty, Cell.League);
        }
        
        NewStack.SetActive(stackCount > 0);
    }

    private void Update()
    {
        // Limited-time leagues can open or close while the screen is shown, so time availability
        // is checked every frame.
        if (!progressionLocked)
        {
            UpdateTimeLock();
        }
    }

    private void UpdateTimeLock()
    {
        // Wait until it's been populated
        if (Cell == null)
        {
            return;
        }

        // Compensate for the previous status
        bool prevLocked = timeLocked;

        Cell.League.CheckLeagueAvailability();
        // Only a limited-time league that is inactive after the availability check counts as
        // time-locked.
        timeLocked = Cell.League.LimitedTimeLeague && !Cell.League.Active;

        if (timeLocked)
        {
            // Just became locked - sync
            if (!prevLocked)
            {
                SetUILockState(true);
            }

            int numSeconds = (int)Cell.League.GetTimeUntilStart();
            string replaceKey = PlayerInfoScript.BuildSeasonDaysString(numSeconds);
        }
        else
        {
            // Just became unlocked - sync
            if (prevLocked)
            {
                SetUILockState(false);
            }
        }
    }

    /// <summary>
    /// The locked state gives the portrait a new copy of LockedBossMat with lowered saturation, so
    /// the shared asset keeps its values; each locked call makes another copy. The unlocked look
    /// depends on defeatedBoss: continue or replay prompt, fade colour and continue background.
    /// </summary>
    private void SetUILockState(bool isLocked)
    {
        // Locked
        if (isLocked)
        {
            PromptText.text = LORNETIALocalization.Get("!!LOCKED");
            LockedGroup.SetActive(true);
            StatusFade.color = LockedColor;
            FauxGoButton.SetActive(false);
            ContinueBG.SetActive(false);
            SetColorTheme(LockedThemeColor);

			Material lockedMatInstance = new Material(LockedBossMat);
			lockedMatInstance.SetFloat("_Saturation", LockedBossDesatAmt);
	        PortraitImage.material = lockedMatInstance;
        }

        // Unlocked
        else
        {
            PromptText.text = !defeatedBoss ? LORNETIALocalization.Get("!!CONTINUE") : LORNETIALocalization.Get("!!REPLAY");
            LockedGroup.SetActive(false);
            StatusFade.color = !defeatedBoss ? UnlockedColor : ReplayColor;
            SelectButton.interactable = true;
            FauxGoButton.SetActive(true);
            ContinueBG.SetActive(!defeatedBoss);
            Color themeColor = !defeatedBoss ? ContinueThemeColor : ReplayThemeColor;
            // The theme colour comes from the map theme data for the cell's BGTheme.
            MapThemeData theme = MapThemeDataManager.Instance.GetData(Cell.BGTheme, true);
            themeColor = theme.GetTourTileColor();
            SetColorTheme(themeColor);
        }
    }

    private void SetColorTheme(Color _color)
    {
        foreach(Image img in ThemeColorImages)
        {
            img.color = _color;
        }

        foreach (Image img in ThemeColorImagesDark)
        {
            Color colorDark = new Color(_color.r * ThemeColorDarkFrac, _color.g * ThemeColorDarkFrac, _color.b * ThemeColorDarkFrac);
            img.color = colorDark;
        }

        {
            Color colorDark = new Color(_color.r * ThemeColorDarkFrac, _color.g * ThemeColorDarkFrac, _color.b * ThemeColorDarkFrac);
            StatusText.color = colorDark;
        }
    }

    public void CheckMapLayoutData()
    {
        LeagueData league = Cell.League;
        MapNodeTemplateData templateData = Singleton<LeagueManager>.Instance.GetLeagueMapTemplateData(league.ID, 0);
        if (templateData == null)
        {
            return;
        }

        // Default recommended talent, replaced if the Q1 node's quest is found.
        Cell.RecommendedTalentScore = 300;


        // Set map theme
        string mapThemeRaw = templateData.BGTheme;
        switch (mapThemeRaw)
        {
            // Resolve name incongruity
            case "Orlando_Tut":
                {
                    mapThemeRaw = "Orlando";
                    break;
                }
        }

        // A template without a theme gets "Generic".
        if (mapThemeRaw != null)
        {
            Cell.BGTheme = mapThemeRaw;
        }
        else
        {
            Cell.BGTheme = "Generic";
        }

        // Read the map layout
        var mapnodes = MapNodeTemplateDataManager.GetMapNodeTemplateFromBlueprintsZip(templateData.MapNodeJson);
        // Without a node list, the theme and default talent are set but no boss is assigned, so
        // the next bind reads the template again.
        if (mapnodes == null)
        {
            return;
        }

        int maxFoundChallenge = 0;
        string maxFoundKey = string.Empty;
        
        // Nodes are read in order; the first last-node whose quest resolves sets the boss and
        // returns, so a Q1 node after it never updates the talent score.
        foreach (var node in mapnodes)
        {
            var nodeDict = node as System.Collections.Generic.Dictionary<string, object>;
            bool isLastNode = TFUtils.LoadBool(nodeDict, "b", false);
            // A node without "nid" is treated as Q1.
            string nid = TFUtils.LoadString(nodeDict, "nid", "Q1");

            if (isLastNode)
            {
                // Get the first found last node quest
                MapNodeTemplateData bossTemplateData = MapNodeTemplateDataManager.Instance.GetData(league.ID, true);
                if (bossTemplateData != null)
                {
                    if (GetBossInfo(nid, bossTemplateData))
                    {
                        return; // Found a valid boss
                    }
                }
            }
            else
            {
                // Check if we've found a harder slot
                string nidNumTrim = nid.Remove(0, 1);
                int val = 0;
                int.TryParse(nidNumTrim, out val);

                if (maxFoundChallenge < val)
                {
                    maxFoundChallenge = val;
                    maxFoundKey = nid;
                }
            }

            // Get Recommended Talent if we found one
            if (String.Equals(nid, "Q1"))
            {
                MapNodeTemplateData bossTemplateData = MapNodeTemplateDataManager.Instance.GetData(league.ID, true);
                GetRecommendedTalentInfo(nid, bossTemplateData);
            }
        }
    }

    /// <summary>
    /// Looks up the node's quest at the current game difficulty and stores the boss wrestler, gem
    /// colour and defeated flag on the cell. Returns false when the node or quest is missing, so
    /// the scan continues.
    /// </summary>
    private bool GetBossInfo(string _id, MapNodeTemplateData _temp)
    {
        if (_temp.MapNodesAssignDict.ContainsKey(_id))
        {
            MapNodeClass node = _temp.MapNodesAssignDict[_id];

            QuestData qdata = QuestDataManager.Instance.GetDataWithDifficulty(node.qid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
            if(qdata != null)
            {
                Cell.BossWrestler = WrestlerDataManager.Instance.GetData(qdata.SetLoadout.WrestlerID, true);
                WrestlerItem boss = new WrestlerItem(qdata.SetLoadout);
                GemType type = boss.GetMainGemType();
                Cell.BossGemColor = GetColorFromGem(type);
                int starCount = 0;
                // The boss counts as defeated when its quest has at least one star.
                Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty(), qdata, out starCount);
                Cell.BossDefeated = starCount > 0 ? true : false;
                return true;
            }
        }
        return false;
    }

    private Color GetColorFromGem(GemType gem)
    {
       // Gem types not listed below keep this dark default colour.
       Color col = new Color(0.21f, 0.18f, 0.21f);

        switch (gem)
        {
            case GemType.Red: { col = new Color(0.91f, 0.0f, 0.15f); break; }
            case GemType.Blue: { col = new Color(0.12f, 0.63f, 0.93f); break; }
            case GemType.Green: { col = new Color(0.0f, 0.74f, 0.0f); break; }
            case GemType.Yellow: { col = new Color(0.94f, 0.95f, 0.05f); break; }
            case GemType.Purple: { col = new Color(0.53f, 0.06f, 0.74f); break; }
            default: break;
        }

        return col;
    }

    private bool GetRecommendedTalentInfo(string _id, MapNodeTemplateData _temp)
    {
        if (_temp.MapNodesAssignDict.ContainsKey(_id))
        {
            MapNodeClass node = _temp.MapNodesAssignDict[_id];

            QuestData qdata = QuestDataManager.Instance.GetDataWithDifficulty(node.qid, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
            if (qdata != null)
            {
                Cell.RecommendedTalentScore = qdata.GetRecommendedTalentScore(true);
                return true;
            }
        }
        return false;
    }

    public bool UNLOCKING 
    { 
        get {return mUnlocking;}
    }

    public void StartUnlockSequence()
    {
        // UNLOCKING stays true until TourUnlockSequence finishes; LeagueUnlockSequence polls it.
        mUnlocking = true;
        StartCoroutine(TourUnlockSequence());
    }

    private IEnumerator TourUnlockSequence()
    {
        // Shows the locked look, waits VFXSpawnDelay, spawns the unlock effect, then 0.1 seconds
        // later switches to NewColor and hides the lock group.
        StatusFade.color = LockedColor;
        LockedGroup.SetActive(true);

        yield return new WaitForSeconds(VFXSpawnDelay);
        Singleton<ParticleCanvasController>.Instance.SpawnVFX(TourUnlockVFX, VFXRootNode.transform);

        yield return new WaitForSeconds(0.1f);
        StatusFade.color = NewColor;
        LockedGroup.SetActive(false);

        mUnlocking = false;
    }

    public void OnClick()
    {
        // Once any tile is selected, further clicks are ignored until the controller clears
        // TourSelected on focus or in Populate.
        if (tourController.TourSelected)
        {
            return;
        }

        if (Cell.League != null)
        {
            // Availability is checked again at click time; an inactive league starts the circuit
            // screen's not-active sequence and selects nothing.
            Cell.League.CheckLeagueAvailability();
            if (!LeagueDataManager.IsLeagueActive(Cell.League))
            {
                // This league isn't active right now - return and show a message
                PVECircuitSelectController circuitCont = Singleton<UIManager>.Instance.GetScreen<PVECircuitSelectController> ();
                if (circuitCont != null)
                {
                    circuitCont.StartLeagueNotActiveSequence();
                }

                return;
            }
        }

        tourController.SetTourSelected(Cell.League.ID);
        TourSelectController.ProceedToCylinderMap(Cell.League, MenuType.PVETourSelect);
        Singleton<MapCylinderController>.Instance.PlayMapSound(MapLoadSound);
    }
}
