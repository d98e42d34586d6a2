/*
 * Shows one PvE league in a scrolling list and expands it into a map view. Populate sets the lock
 * state from the unlocked list and limited-time activity, works out a daily event's status, and
 * loads background sprites and completion rates. Clicking toggles the tile. Opening spawns or
 * reuses the map, closes any other open tile via PVEMainController.CurrentlyOpenedTile, grows the
 * tile's preferred height, and swaps list scrolling for touch camera control; closing reverses
 * these. While CenterRectUpdate is set, FixedUpdate keeps the tile centred in the scroll view; it
 * also refreshes the countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PVELeagueTileScript : MonoBehaviour {

	/// <summary>
	/// Only Event_Complete and Event_Lost change the tile beyond its lock state: they show a label
	/// and disable the buttons.
	/// </summary>
	public enum DailyPvEEventStatus
	{
		Event_Active = 0,
		Event_Lost,
		Event_Complete,
        Event_Preview,
        Regular_League,
	}

	/// <summary>
	/// Reset to Regular_League on every Populate; only daily leagues move it off that value.
	/// </summary>
	public DailyPvEEventStatus mEventStatus = DailyPvEEventStatus.Regular_League;

    [SerializeField] GameObject mLockGroup;
    [SerializeField] Button[] mOpenButtons;
    [SerializeField] LORNETIAText mTimeLimit;
    [SerializeField] LORNETIAText mStatusLabel;

    [SerializeField] Image mBackgroundLeft;
    [SerializeField] Image mBackgroundRight;
    
    public GameObject MaskGroup;
    
    public LeagueData League { get; set; }

    public UITweenController HideTween;
    public UITweenController ShowTween;

    public string PrintLeagueName;

    public Text QuestCompletionRate;
    public Text RewardCompletionRate;

    public Text LeagueName;
    public Image SuperStarIcon;
    public Image EraAndStableIcon;

    public RectTransform MapSpawnNode;

    GameObject mMapObj;
    public PVEMapScript MapController;
    public Button OpenLeagueButton;

    bool mOpened = false;

    public bool CenterRectUpdate = false;

    /// <summary>
    /// These are the closed and open heights; TweenPreferedHeight animates the LayoutElement
    /// between them.
    /// </summary>
    public float LeagueTileMinHeight = 105f;
    public float LeagueTileMaxHeight = 705f;

    public float PreferredTweenDelay = 0.2f;
    public float PreferredTweenTime = 0.2f;

    void Start () {

    }

    public Button GetOpenButton()
    {
        return mOpenButtons[0];
    }

    void EnableButton(bool _enable)
    {
        for (int i=0; i<mOpenButtons.Length; i++)
            mOpenButtons[i].interactable = _enable;
    }

    public void Populate(LeagueData league)
    {

        // A null argument keeps the League already assigned, so Populate(null) refreshes the
        // current league.
        if (league != null)
        {
            League = league;
        }

        if (LeagueName)
        {
            LeagueName.text = League.Name;
        }
        
        bool isLocked = false;

        if (!PlayerInfoScript.Instance.SaveData.PVEProgressionData.UnlockedLeagueList.Contains(League.ID))
        {
            isLocked = true;
        }

        // An active limited-time league is opened even if it is not in the unlocked list.
        if (League.LimitedTimeLeague && League.Active)
        {
            isLocked = false;
        }

        mLockGroup.SetActive(isLocked);
        // The mask is shown exactly when the lock group is hidden.
        MaskGroup.SetActive(!isLocked);

        EnableButton(!isLocked);

		mEventStatus = DailyPvEEventStatus.Regular_League;

        mStatusLabel.gameObject.SetActive(false);

		if (League.DailyLeague)
		{
			// Aged progress starts a new daily event before the status checks run, so the status
			// below describes the new event.
			if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.IsSavedDailyPvEEventProgressAged(League))
			{
				PlayerInfoScript.Instance.SaveData.PVEProgressionData.StartNewDailyPvEEvent(League.ID);
			}
            
			if (League.PreviewActive)   // New event will start soon. Show the preview of the event.
			{
				mEventStatus = DailyPvEEventStatus.Event_Preview;
			}
			else if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.IsDailyPvEEventComplete())
			{
                mEventStatus = DailyPvEEventStatus.Event_Preview;

                // A finished event counts as Complete only if all league quests are done;
                // otherwise it counts as Lost.
                if (PlayerInfoScript.Instance.SaveData.PVEProgressionData.IsLeagueQuestsComplete(League))
                {
                    mEventStatus = DailyPvEEventStatus.Event_Complete;
                }
                else
                {
                    mEventStatus = DailyPvEEventStatus.Event_Lost;
                }
            }
            else
            {
				mEventStatus = DailyPvEEventStatus.Event_Active;
			}

			// Complete and Lost disable the buttons even for an unlocked league. Preview and
			// Active keep the hidden label and the button state set by the lock check.
			switch (mEventStatus)
			{
                case DailyPvEEventStatus.Event_Complete:
                    mStatusLabel.text = LORNETIALocalization.Get("!!PVE_Event_Complete");
                    mStatusLabel.gameObject.SetActive(true);
                    EnableButton(false);

                    break;

				case DailyPvEEventStatus.Event_Lost:
                    mStatusLabel.text = LORNETIALocalization.Get("!!PVE_Event_Lost");
                    mStatusLabel.gameObject.SetActive(true);
                    EnableButton(false);
                    break;
			}
		}

		// An empty texture name keeps whatever sprite the image already has.
		if (!string.IsNullOrEmpty (League.BackgroundTextureL)) {
			Sprite TextureL = (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource (League.BackgroundTextureL, typeof(Sprite))) as Sprite;
			mBackgroundLeft.sprite = TextureL;
		}
		if (!string.IsNullOrEmpty (League.BackgroundTextureR)) {
			Sprite TextureR = (LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource (League.BackgroundTextureR, typeof(Sprite))) as Sprite;
			mBackgroundRight.sprite = TextureR;
		}

		UpdateLeagueCompletionRate();

        mTimeLimit.gameObject.SetActive(League.LimitedTimeLeague);

        UpdateTimeCount();
    }

    void UpdateTimeCount()
    {
        if (!League.LimitedTimeLeague) return;

        int timeLeft = (int) League.CheckLeagueAvailability();

        mTimeLimit.gameObject.SetActive(League.LimitedTimeLeague);

        if (mTimeLimit.gameObject.activeSelf)
        {
            string timerString = PlayerInfoScript.BuildTimerString(timeLeft);

            // During a preview the timer counts down to the opening; otherwise it counts down to
            // the end.
            if (League.PreviewActive)
            {
                mTimeLimit.text = string.Format("Open in\n{0} - {1}", timerString, League.Name);
            }
            else
            {
                mTimeLimit.text = string.Format("End in\n{0} - {1}", timerString, League.Name);
            }
        }
    }

    public void ClearMapObj()
    {
        if (mMapObj != null)
        {
            Destroy(mMapObj);
        }

        // The field is cleared even when there was nothing to destroy, so the next SpawnMap loads
        // and instantiates a new map.
        mMapObj = null;
    }

    public void SpawnMap()
    {
        if (mMapObj == null)
        {
            GameObject mapPrefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(League.MapPrefab, typeof(GameObject)) as GameObject;

            mMapObj = FrontEndMapController.Instance.SpawnPoint.InstantiateAsChild(mapPrefab);
        }

        // The tile is registered with the map controller each time, including when the existing
        // map is reused.
        FrontEndMapController.Instance.SetMapObject(this);

        mMapObj.SetActive(true);
    }

    public void PopulateMapPath()
    {
        // mMapObj must already exist, so SpawnMap has to run first.
        MapController = mMapObj.GetComponent<PVEMapScript>();

        if (MapController != null)
        {
            MapController.PopulateMap(League);
        }

        // Stops the league list from receiving pointer raycasts while the map is shown.
        PVEMainController.Instance.LeagueTileParentScrollRect.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnLeagueTileClicked()
    {

        // The flag flips after the call. ClosePreviousOpenedLeagueTile calls this on the other
        // tile, so that tile's flag stays in step too.
        if (mOpened) OnLeagueTileCloseClicked();
        else OnLeagueTileOpenClicked();

        mOpened = !mOpened;
    }

    public void OnLeagueTileOpenClicked()
    {
        SpawnMap(); //show render texture here

        PopulateMapPath();

        TweenPreferedHeight(true);

        // This runs before CurrentlyOpenedTile is reassigned, so it still points at the previously
        // open tile.
        ClosePreviousOpenedLeagueTile();

        PVEMainController.Instance.CurrentlyOpenedTile = PVEMainController.LastOpenedTile = this;

        PVEMainController.Instance.LeagueTileParentScrollRect.enabled = false;

        TouchCameraControl.Instance.UseTouchControl = true;

        // At most one tutorial start is attempted per opening: the first Backstage block in order
        // that is not complete.
        if (!TutorialController.Instance.IsBlockComplete("Backstage2"))
        {
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Backstage2_intro");

        }
        else if (!TutorialController.Instance.IsBlockComplete("Backstage3"))
        {
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Backstage3_intro");
        }
        else if (!TutorialController.Instance.IsBlockComplete("Backstage4") && !TutorialController.Instance.IsBlockActive("Backstage4"))
        {
            TutorialController.Instance.StartTutorialIfPrevStateComplete("Backstage4_StartWait");
        }

    }

    public void OnLeagueTileCloseClicked()
    {
        PVEQuestInfoTileScript.Instance.CloseEventInfo();
        PVERewardInfoController.Instance.CloseEventInfo();

        PVEMainController.Instance.CurrentlyOpenedTile = null;

        TweenPreferedHeight(false);

        HideMap();

        PVEMainController.Instance.LeagueTileParentScrollRect.enabled = true;

        TouchCameraControl.Instance.UseTouchControl = false;
    }
    
    public void TweenPreferedHeight(bool widen)
    {

        if (widen)
        {
            CenterRectUpdate = true;
        }

        // With the default values, widening tweens 105 → 705 over 0.2 s, and shrinking tweens 705
        // → 105.
        float tweenFrom = widen ? LeagueTileMinHeight : LeagueTileMaxHeight;
        float tweenTo = widen ? LeagueTileMaxHeight : LeagueTileMinHeight;

        iTween.ValueTo(gameObject,
        iTween.Hash(
        "from", tweenFrom,
        "to", tweenTo,
        "time", PreferredTweenTime,
        "onupdate", "TweenedFloatValue",
        "easeType", iTween.EaseType.linear
        ));

        // Centring stops 0.5 s later. With the default 0.2 s tween this covers the whole
        // animation, but a PreferredTweenTime above 0.5 would outlast it.
        Invoke("DelayDisableRectUpdate", 0.5f);
    }

    void ClosePreviousOpenedLeagueTile()
    {
        if (PVEMainController.Instance.CurrentlyOpenedTile != null)
        {
            if (PVEMainController.Instance.CurrentlyOpenedTile != this)
            {
                PVEMainController.Instance.CurrentlyOpenedTile.OnLeagueTileClicked();
            }
        }
    }

    void DelayDisableRectUpdate()
    {
        CenterRectUpdate = false;
    }

    void TestSnapAfterTween()
    {
        var sr = PVEMainController.Instance.LeagueTileParentScrollRect.GetComponent<ScrollRectEnsureVisible>();
        if (sr != null)
        {
            RectTransform rt = this.GetComponent<RectTransform>();
            sr.CenterOnItem(rt);
        }
    }

    /// <summary>
    /// iTween calls this by name through "onupdate" with each tweened value, so renaming it breaks
    /// the height tween.
    /// </summary>
    public void TweenedFloatValue(float val)
    {
        LayoutElement e = this.GetComponent<LayoutElement>();

        e.preferredHeight = val;

    }

    ScrollRectEnsureVisible mEnsureScript;
    RectTransform mRectTr;

    void FixedUpdate()
    {
        if (CenterRectUpdate)
        {
            // Both components are looked up once and then cached.
            if (mEnsureScript == null) mEnsureScript = PVEMainController.Instance.LeagueTileParentScrollRect.GetComponent<ScrollRectEnsureVisible>();
            if (mRectTr == null) mRectTr = this.GetComponent<RectTransform>();

            if (mEnsureScript != null)
            {
                mEnsureScript.CenterOnItem(mRectTr);
            }
        }

        if (League != null) PrintLeagueName = League.ID;

        UpdateTimeCount();
    }

    public void HideMap()
    {
        if (mMapObj != null)
        {
            mMapObj.SetActive(false);
        }
    }
    
    public void UpdateLeagueCompletionRate()
    {
        // Rates are scaled by 100 and truncated, so 0.876 becomes 87.
        int questRate = (int)(PlayerInfoScript.Instance.SaveData.PVEProgressionData.LeagueQuestCompRate(League) * 100);

        int rewardRate = (int)(PlayerInfoScript.Instance.SaveData.PVEProgressionData.LeagueRewardCompRate(League) * 100);

        string localKey = string.Empty;

        localKey = LORNETIALocalization.Get("!!QUEST_COMP_DESC");
        // The localized text is used as a format string, and its {0} receives the percentage.
        QuestCompletionRate.text = string.Format(localKey, questRate);

        localKey = LORNETIALocalization.Get("!!QUEST_REWARD_COMP_DESC");
        RewardCompletionRate.text = string.Format(localKey, rewardRate);
    }
}
