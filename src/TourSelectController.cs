/*
 * Lists the tours of one circuit or book as scroller tiles and lets the player choose a
 * difficulty. PushRoutine reads the book and circuit cell from the screen info and calls
 * MenuShowFunc, which runs Populate. Populate reads per-difficulty progress from
 * CircuitCell.ProgressInfo, keyed by the difficulty index as a string, and writes the chosen
 * difficulty back to save data. It then builds TourTileCell entries for the scroller, which calls
 * PopulateTourTile for each tile view. Unlock animations are queued by the Set...Sequence methods
 * and started on OnFocus, and the difficulty menu's tweens drive DifficultyMenuActive and
 * DifficultyMenuInTransition.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class TourSelectController : UIScreen
{
    [Header("Tour Select Controller")]
    public UITweenController DifficultyMenuShowMainTween;
    public UITweenController DifficultyMenuHideMainTween;

    public GameObject NewLabel;

    public Image TourImage;
    public List<LeagueData> Book;
    public Dictionary<string, int> Progress;

    public CircuitTileCell CircuitCell;

    /// <summary>
    /// Rebuilt by every Populate with only the active leagues, in book order; the scroller's data,
    /// centering and both unlock lookups all search this list.
    /// </summary>
    public List<TourTileCell> TourTileObjects = new List<TourTileCell>();

    public ScrollerController Scroller;

    public ScrollerController ScrollerTest;
    public Button RewardButton;

    public LORNETIAText CircuitName;
    public Image BookTitle;

    public LORNETIAText DifficultyText;
    public LORNETIAText DifficultyStarText;

    public Button DifficultySelectButton;
    public int CurrentDifficulty;
    public Button[] DifficultyButtons;
    public GameObject[] DifficultyNewGroup;
    public LORNETIAText[] DifficultyButtonText;
    public LORNETIAText[] DifficultyButtonStarText;
    public GameObject[] DifficultySelectedBGs;

    public bool TourSelected = false;

    /// <summary>
    /// Indexed by difficulty number; its length is CircuitCell.ProgressInfo.Count from the last
    /// Populate, which is why OnClickDifficultySelected checks the index against Length first.
    /// </summary>
    private bool[] DifficultyUnlocked;

    /// <summary>
    /// Localization keys indexed directly by difficulty in GetDifficultyText, so only difficulties
    /// 0 to 2 have a name.
    /// </summary>
    private string[] DifficultyStrings = { "!!MODE_NORMAL", "!!MODE_HARD", "!!MODE_HELL" };

    /// <summary>
    /// True between a show tween's callback and a hide tween's callback; ProceedToCylinderMap reads
    /// it to decide whether to close the menu.
    /// </summary>
    private bool DifficultyMenuActive = false;
    /// <summary>
    /// Set before a show or hide tween starts and cleared only by its callback; while set,
    /// difficulty clicks are ignored.
    /// </summary>
    private bool DifficultyMenuInTransition = false;
    
    /// <summary>
    /// Queued by SetLeagueUnlockSequence and consumed by StartLeagueUnlockSequence on focus.
    /// </summary>
    private bool mLeagueUnlockSequence;
    /// <summary>
    /// Shared by both unlock sequences, so queuing one replaces the league ID the other would look
    /// for.
    /// </summary>
    private string mUnlockLeagueID = string.Empty;
    
    private bool mDifficultyUnlockSequence;
    private int mUnlockDifficulty = -1;
    /// <summary>
    /// The cell found by StartLeagueUnlockSequence; LeagueUnlockSequence uses its league ID to find
    /// the tile view.
    /// </summary>
    private TourTileCell mTourToUnlock;
    /// <summary>
    /// Set when a tile is clicked and consumed once by MenuShowFunc, so returning to this screen
    /// centers on the last chosen tour.
    /// </summary>
    private string mFocusTour;

    public override void Setup()
    {
        // Called when screen is created.  Use this to define the screen before anything happens.
    }

    public override IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // When Book is null, Populate falls back to showing CircuitCell.League alone.
        Book = info.Get<List<LeagueData>>("Book");
        CircuitCell = info.Get<CircuitTileCell>("Cell");

        // PushRoutine has no yield, so this populate runs as soon as the routine is requested,
        // before the base routine's first step.
        MenuShowFunc();
        return base.PushRoutine(info);
    }

    public override void OnFocus()
    {
        TourSelected = false;
        if (Singleton<TopMenuController>.HasInstance)
        {
            Singleton<TopMenuController>.Instance.UpdateTopIconSprite(MenuType.FightModal);
        }
        // Each start method clears its flag only when it finds the tour among TourTileObjects;
        // otherwise the flag stays set for a later focus.
        if (mLeagueUnlockSequence)
        {
            StartLeagueUnlockSequence();
        }
        if (mDifficultyUnlockSequence)
        {
            StartDifficultyUnlockSequence();
        }
        base.OnFocus();
    }

    public override void Back()
    {
        // TourSelected is set when a tile is clicked and cleared on focus and in Populate; while
        // it is set, back does nothing.
        if (!TourSelected)
        {
            Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
            base.Back();
        }
    }

    /// <summary>
    /// Searches the scroller's created tile views, inactive ones included; returns null when no
    /// view shows the league yet, which LeagueUnlockSequence uses as its signal to keep waiting.
    /// </summary>
    public TourTileScript GetTourTileObject(string _id)
    {
        GameObject go = Scroller.GetContainerRoot;
        TourTileScript[] comps = go.GetComponentsInChildren<TourTileScript>(true);
        foreach (TourTileScript tsc in comps)
        {
            if (tsc.Cell.League.ID == _id)
            {
                return tsc;
            }
        }
        return null;
    }

    public GameObject GetTourObject(string _leagueId)
    {
        TourTileScript tsc = GetTourTileObject(_leagueId);
        if(tsc != null)
        {
            return tsc.gameObject;
        }

        return null;
    }

    public void CenteringPanel(string _id)
    {
        // With four or fewer tiles nothing is scrolled, so LeagueUnlockSequence then relies on the
        // tile view already existing.
        if (TourTileObjects.Count <= 4)
        {
            return;
        }

        TourTileCell tourCell = null;
        foreach(TourTileCell cell in TourTileObjects)
        {
            if(cell.League.ID == _id)
            {
                tourCell = cell;
            }

            if (tourCell != null)
            {
                break;
            }
        }

        if (tourCell != null)
        {
            Scroller.CenteringCell(tourCell);
        }
    }

    private void StartLeagueUnlockSequence()
    {
        bool bFoundTour = false;
        // If several cells share the ID, the last one is kept.
        foreach (TourTileCell cell in TourTileObjects)
        {
            if (cell.League.ID == mUnlockLeagueID)
            {
                bFoundTour = true;
                mTourToUnlock = cell;
            }
        }

        if (bFoundTour)
        {
            mLeagueUnlockSequence = false;
            StartCoroutine(LeagueUnlockSequence());
        }
    }

    /// <summary>
    /// Called from OnFocus, and its flag is reset by Populate.
    /// </summary>
    private void StartDifficultyUnlockSequence()
    {
        bool bFoundTour = false;
        foreach (TourTileCell cell in TourTileObjects)
        {
            if (cell.League.ID == mUnlockLeagueID)
            {
                bFoundTour = true;
            }
        }

        if (bFoundTour)
        {
            mDifficultyUnlockSequence = false;
            StartCoroutine(DifficultyUnlockSequence());
        }
    }

    private IEnumerator LeagueUnlockSequence()
    {
        // Input stays locked for the whole animation and is released only at the end of this
        // coroutine.
        InputLock.Lock();

        TourTileScript allTile = GetTourTileObject(mTourToUnlock.League.ID);
        // Keep checking because we may need to wait for object to get created.
        while(allTile == null)
        {
            // Asks the scroller to center the tour each frame until a view for it exists.
            CenteringPanel(mTourToUnlock.League.ID);
            yield return null;
            allTile = GetTourTileObject(mTourToUnlock.League.ID);
        }

        // The tile's unlock runs as a coroutine on that tile, and Unity cannot start a coroutine
        // on an inactive object, so this waits for it to be active.
        while (!allTile.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        allTile.StartUnlockSequence();

        // UNLOCKING turns false when the tile's TourUnlockSequence ends.
        while (allTile.UNLOCKING)
        {
            yield return null;
        }

        InputLock.Unlock();
    }

    private IEnumerator DifficultyUnlockSequence()
    {
        InputLock.Lock();

        // Populate here also clears both unlock flags, so no second sequence is queued by this
        // refresh.
        UpdateDifficulty();
        Populate(true);

        // Open
        DifficultyMenuShowMainTween.PlayWithCallback(DifficultyMenuShowCallback, true);

        // The one-second waits pace open, mark and close with fixed times rather than tween
        // callbacks.
        yield return new WaitForSeconds(1f);

        // Apply to UI
        WPPVEProgressionData progData = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
        LeagueData leagueData = LeagueDataManager.Instance.GetData(mUnlockLeagueID, true);

        // Book leagues are recorded under their BookID, the same key UpdateDifficultyNEWTag checks
        // for a book circuit.
        string realId = mUnlockLeagueID;
        
        if (leagueData != null && !string.IsNullOrEmpty(leagueData.BookID))
        {
            realId = leagueData.BookID;
        }

        // Writing the "new" key for mUnlockDifficulty makes that difficulty's NEW badge appear in
        // the refresh below.
        progData.AddLeagueToNewListWithKey(mUnlockDifficulty, CircuitCell.League.QuestLine.ToString(), realId, "new", 1);

        UpdateDifficultyNEWTag();
        
        yield return new WaitForSeconds(1f);

        // Close
        DifficultyMenuHideMainTween.PlayWithCallback(DifficultyMenuHideCallback, true);

        yield return new WaitForSeconds(1f);

        InputLock.Unlock();
    }

    public void Populate(bool _keep_position, string _tour = null)
    {
        List<LeagueData> showData = new List<LeagueData>();

        // Reads keys "0" to "Count-1"; a missing key makes the dictionary indexer throw.
        DifficultyUnlocked = new bool[CircuitCell.ProgressInfo.Count];
        for (int i = 0; i < CircuitCell.ProgressInfo.Count; i++)
        {
            DifficultyUnlocked[i] = CircuitCell.ProgressInfo[i.ToString()].Unlocked;
        }

        // A saved difficulty with no entry in this circuit falls back to 0; for example, a saved 2
        // on a circuit with keys "0" and "1" becomes 0 and is written back to save data.
        CurrentDifficulty = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty;

        CircuitProgressInfo progressInfo = null;
        CircuitCell.ProgressInfo.TryGetValue(CurrentDifficulty.ToString(), out progressInfo);

        if (progressInfo == null)
        {
            CurrentDifficulty = 0;
        }

        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(CurrentDifficulty);

        // With one difficulty the selector is disabled, which also switches GetDifficultyText to
        // its star-count form.
        DifficultySelectButton.interactable = CircuitCell.ProgressInfo.Count > 1;

        TourSelected = false;
        RewardButton.gameObject.SetActive(false);
        if (CircuitCell.Book)
        {
            CircuitName.text = LORNETIALocalization.Get(CircuitCell.League.BookName);
        }
        else
        {
            CircuitName.text = LORNETIALocalization.Get(CircuitCell.League.Name);
        }
        if(BookTitle != null)
        {
            BookTitle.color = CircuitCell.League.BookTitleColor;
        }
        
        NewLabel.SetActive(false);
        TourTileObjects.Clear();

        // Collect the leagues of the circuit for the tiles
        if (Book != null)
        {
            foreach (LeagueData league in Book)
            {
                if (league != null)
                    showData.Add(league);
            }
        }
        else if (CircuitCell.League != null)
        {
            showData.Add(CircuitCell.League);
        }

        // The header shows the selected difficulty's book-wide star totals, not the sum of the
        // tile counts.
        CircuitProgressInfo cpi = CircuitCell.ProgressInfo[CurrentDifficulty.ToString()];
        DifficultyText.text = GetDifficultyText(CurrentDifficulty, cpi.BookTotalStars, cpi.BookCurrentStars);
        DifficultyStarText.text = cpi.BookCurrentStars.ToString() + "/" + cpi.BookTotalStars.ToString();
        UpdateSelectedDifficultyButton();

        // Fill the tour tiles from each circuit in the book
        int tourindex = 1;
        // Inactive leagues are skipped and are not counted in Index: with leagues A active, B
        // inactive and C active, A gets 1 and C gets 2.
        foreach (LeagueData tour in showData)
        {
            if (!tour.Active)
            {
                continue;
            }

            TourTileCell tourInfo = new TourTileCell();
            tourInfo.League = tour;
            tourInfo.DataPopulateCallback = PopulateTourTile;
            tourInfo.Index = tourindex++;
            // Without a progress entry, Progress stays null and the tile shows "0 / 0".
            if (cpi.Progress.ContainsKey(tour.ID))
            {
                tourInfo.Progress = new StarProgress();
                tourInfo.Progress.CurrentStars = cpi.Progress[tour.ID].CurrentStars;
                tourInfo.Progress.TotalStars = cpi.Progress[tour.ID].TotalStars;
            }

            TourTileObjects.Add(tourInfo);
        }

        // Send all of the tile objects to the scroller
        Scroller.SetData(TourTileObjects.ToArray());

        // Reset the scroll position...
        if (_tour != null)
        {
            // A focus tour that resolves resets the scroller with false and centers on it; one
            // that doesn't resolve resets with true, the same value a kept position uses.
            LeagueData testData = LeagueDataManager.Instance.GetData(_tour, true);

            if (testData != null)
            {
                Scroller.Reset(false);
                CenteringPanel(testData.ID); // ...evenually centering to a specified league 
            }
            else
            {
                Scroller.Reset(true);
            }
        }
        else
        {
            Scroller.Reset(_keep_position);
        }

        // reset     
        mLeagueUnlockSequence = false;
        // Any unlock sequence queued but not yet started by OnFocus is dropped by a repopulate.
        mDifficultyUnlockSequence = false;

        UpdateDifficultyNEWTag();
    }
    
    /// <summary>
    /// Shows a difficulty's NEW badge when the save's new list holds the "new" key for that
    /// difficulty, the quest line and the book or league ID, and shows NewLabel if any badge is
    /// shown.
    /// </summary>
    private void UpdateDifficultyNEWTag()
    {
        PlayerSaveData saveData = Singleton<PlayerInfoScript>.Instance.SaveData;

        bool bGotANewProgressInfo = false;

        // Iterates over the badge array, so DifficultyButtons must be at least as long; badges
        // beyond ProgressInfo.Count stay hidden.
        for (int i = 0; i < DifficultyNewGroup.Length; i++)
        {
            bool bIsInNewList = false;

            if (i < CircuitCell.ProgressInfo.Count)
            {
                CircuitProgressInfo progressInfo = CircuitCell.ProgressInfo[i.ToString()];

                if (progressInfo != null)
                {
                    if (CircuitCell.Book)
                    {
                        bIsInNewList = saveData.PVEProgressionData.IsKeyExistInNewList(i, CircuitCell.League.QuestLine.ToString(), CircuitCell.League.BookID, "new");
                    }
                    else
                    {
                        bIsInNewList = saveData.PVEProgressionData.IsKeyExistInNewList(i, CircuitCell.League.QuestLine.ToString(), CircuitCell.League.ID, "new");
                    }
                }
            }

            DifficultyNewGroup[i].SetActive(bIsInNewList);

            if (bIsInNewList)
            {
                bGotANewProgressInfo = true;
            }

            // Every button stays clickable; locked difficulties are handled by the popup in
            // OnClickDifficultySelected.
            DifficultyButtons[i].interactable = true;
        }

        NewLabel.SetActive(bGotANewProgressInfo);
    }

    /// <summary>
    /// Activates only the background whose position in the array equals CurrentDifficulty; null
    /// entries are skipped.
    /// </summary>
    private void UpdateSelectedDifficultyButton()
    {
        foreach (GameObject go in DifficultySelectedBGs)
        {
            if (go != null)
            {
                go.SetActive(CurrentDifficulty == DifficultySelectedBGs.IndexOf(go));
            }
        }
    }

    /// <summary>
    /// Parameter order is total then current, but the output is current first: current 7 and total
    /// 12 give "7 / 12".
    /// </summary>
    private string GetDifficultyText(int _difficulty, int _total, int _current)
    {
        if (DifficultySelectButton.interactable)
        {
            return LORNETIALocalization.Get(DifficultyStrings[_difficulty]);
        }
        return string.Format("{0} / {1}", _current, _total);
    }

    /// <summary>
    /// Given to each TourTileCell as DataPopulateCallback; binds a reused tile view to its cell and
    /// skips views without TourTileScript.
    /// </summary>
    public void PopulateTourTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        TourTileCell tourTileCell = _data as TourTileCell;

        if (_go != null)
        {
            TourTileScript _script = _go.GetComponent<TourTileScript>();
            if (_script != null)
            {
                _script.Populate(this, tourTileCell);
            }
        }
    }

    /// <summary>
    /// Fills the three difficulty buttons from keys "0", "1" and "2"; a missing key shows "0/0" and
    /// whatever GetDifficultyText gives for zeros.
    /// </summary>
    private void UpdateDifficulty()
    {
        CircuitProgressInfo easyInfo = null;
        CircuitCell.ProgressInfo.TryGetValue("0", out easyInfo);
        CircuitProgressInfo normInfo = null;
        CircuitCell.ProgressInfo.TryGetValue("1", out normInfo);
        CircuitProgressInfo hardInfo = null;
        CircuitCell.ProgressInfo.TryGetValue("2", out hardInfo);
        if (easyInfo != null)
        {
            DifficultyButtonText[0].text = GetDifficultyText(0, easyInfo.BookTotalStars, easyInfo.BookCurrentStars);
            DifficultyButtonStarText[0].text = easyInfo.BookCurrentStars.ToString() + "/" + easyInfo.BookTotalStars.ToString();
        }
        else
        {
            DifficultyButtonText[0].text = GetDifficultyText(0, 0, 0);
            DifficultyButtonStarText[0].text = "0/0";
        }
        if (normInfo != null)
        {
            DifficultyButtonText[1].text = GetDifficultyText(1, normInfo.BookTotalStars, normInfo.BookCurrentStars);
            DifficultyButtonStarText[1].text = normInfo.BookCurrentStars.ToString() + "/" + normInfo.BookTotalStars.ToString();
        }
        else
        {
            DifficultyButtonText[1].text = GetDifficultyText(1, 0, 0);
            DifficultyButtonStarText[1].text = "0/0";
        }
        if (hardInfo != null)
        {
            DifficultyButtonText[2].text = GetDifficultyText(2, hardInfo.BookTotalStars, hardInfo.BookCurrentStars);
            DifficultyButtonStarText[2].text = hardInfo.BookCurrentStars.ToString() + "/" + hardInfo.BookTotalStars.ToString();
        }
        else
        {
            DifficultyButtonText[2].text = GetDifficultyText(2, 0, 0);
            DifficultyButtonStarText[2].text = "0/0";
        }

        // Stores the selection without calling SetGameDifficulty; the other two places that set it
        // also call SetGameDifficulty.
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;

        CircuitProgressInfo cpi = CircuitCell.ProgressInfo[CurrentDifficulty.ToString()];
        DifficultyText.text = GetDifficultyText(CurrentDifficulty, cpi.BookTotalStars, cpi.BookCurrentStars);
        DifficultyStarText.text = cpi.BookCurrentStars.ToString() + "/" + cpi.BookTotalStars.ToString();
        UpdateSelectedDifficultyButton();
    }

    /// <summary>
    /// Ignored while a menu tween runs. An unlocked choice is saved, toggles the menu, refreshes
    /// the button texts and repopulates only if the difficulty changed; a locked one shows a popup.
    /// </summary>
    public void OnClickDifficultySelected(int _difficulty)
    {
        if (DifficultyMenuInTransition)
        {
            return;
        }

        // "Unlocked" here means within range of ProgressInfo.Count and flagged Unlocked in its
        // progress entry.
        if (_difficulty < DifficultyUnlocked.Length && DifficultyUnlocked[_difficulty])
        {
            bool bNeedRepopulate = false;
            if (CurrentDifficulty != _difficulty)
            {
                bNeedRepopulate = true;
            }

            CurrentDifficulty = _difficulty;

            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty = CurrentDifficulty;
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetGameDifficulty(CurrentDifficulty);

            // This sets DifficultyMenuInTransition, so the Populate below runs while the tween
            // plays.
            OnClickDifficulty();

            UpdateDifficulty();

            if(bNeedRepopulate)
            {
                Populate(true, null);
            }
        }
        else
        {
            // Difficulty 0, or any other index, gets an empty unlock hint.
            string tipText = LORNETIALocalization.Get("!!QUEST_DIFFICULTY_LOCKED");
            string unlockText = string.Empty;

            switch (_difficulty)
            {
                case 1:
                    {
                        unlockText = LORNETIALocalization.Get("!!QUEST_HARDTIP");
                        break;
                    }
                case 2:
                    {
                        unlockText = LORNETIALocalization.Get("!!QUEST_HELLTIP");
                        break;
                    }
            }

            // The popup's callback toggles the difficulty menu, the same as choosing an unlocked
            // difficulty.
            Singleton<SimplePopupController>.Instance.ShowMessage(tipText, unlockText, OnClickDifficulty, SimplePopupController.PopupPriority.Normal, false);
        }
    }

    private void OnClickDifficulty()
    {
        if (DifficultyMenuInTransition)
        {
            return;
        }

        // Cleared only by DifficultyMenuHideCallback or DifficultyMenuShowCallback when the tween
        // finishes.
        DifficultyMenuInTransition = true;

        if (DifficultyMenuActive)
        {
            DifficultyMenuHideMainTween.PlayWithCallback(DifficultyMenuHideCallback, true);
        }
        else
        {
            // Button texts are refreshed just before the menu becomes visible.
            UpdateDifficulty();
            DifficultyMenuShowMainTween.PlayWithCallback(DifficultyMenuShowCallback, true);
        }
    }

    // delegate
    private void DifficultyMenuHideCallback()
    {
        DifficultyMenuInTransition = false;
        DifficultyMenuActive = false;
    }

    // delegate
    private void DifficultyMenuShowCallback()
    {
        DifficultyMenuInTransition = false;
        DifficultyMenuActive = true;
    }

    public void MenuShowFunc()
    {
        TourSelected = false;

        DifficultyMenuActive = false;
        DifficultyMenuInTransition = false;

        // Passes false, so the scroll position is reset unless a focus tour is centered.
        Populate(false, mFocusTour);
        mFocusTour = null;
    }

    public string FocusTour { get { return mFocusTour; } }

    public void SetTourSelected(string _id)
    {
        TourSelected = true;
        mFocusTour = _id;
    }

    public void SetLeagueUnlockSequence(string _id)
    {
        mLeagueUnlockSequence = true;
        mUnlockLeagueID = _id;
    }

    public void SetDifficultyUnlockSequence(string _id, int _difficulty)
    {
        mDifficultyUnlockSequence = true;
        mUnlockLeagueID = _id;
        mUnlockDifficulty = _difficulty;
    }

    /// <summary>
    /// Closes only when no tour is selected, then sets TourSelected, so further back clicks do
    /// nothing until focus or Populate clears it.
    /// </summary>
    public void OnClickBack()
    {
        if (!TourSelected)
        {
            Singleton<BottomMenuController>.Instance.OverrideCurrentFocusedMenuForTopIcon = true;
            CloseScreen();
        }

        TourSelected = true;
    }

    /// <summary>
    /// Static so tiles can call it; if this screen exists with its difficulty menu open, it hides
    /// the menu, then queues the cylinder map with MenuType.PVECylinderMap and the league.
    /// </summary>
    public static void ProceedToCylinderMap(LeagueData _league, MenuType mode)
    {
        TourSelectController webController = Singleton<UIManager>.Instance.TryGetScreen<TourSelectController>();
        if (webController != null && webController.DifficultyMenuActive)
        {
            webController.DifficultyMenuHideMainTween.PlayWithCallback(webController.DifficultyMenuHideCallback, true);
        }

        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("MenuType", MenuType.PVECylinderMap);
        info.Add("League", _league);

        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_cylinder"), info);
    }
}
