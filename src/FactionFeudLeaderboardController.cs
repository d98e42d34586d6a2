/*
 * Runs the faction feud leaderboard screen. On push it clears its labels, starts a countdown that
 * ticks once a second, and builds the top-100 tab. PopulateMainFinish is the shared redraw path,
 * reached from the push, from tab switches after the hide tween, from focus, and from the timer
 * when the feud manager's state differs from lastKnownState. It fills the scroller for the active
 * tab, colors and retitles the screen from the current feud or else the previous one, loads header
 * and trophy art, and may queue an end-of-feud animation screen. Cell data objects carry a
 * callback that the scroller invokes to fill each tile it shows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class FactionFeudLeaderboardController : UIScreen 
{
#region Definitions
	
    public const string prefabName = "frontEnd_factionfeud_leaderboard";
	public const string infoFactionFeudData = "data";
	
	private enum TabState 
	{
		TOP_100 = 0,
		FACTION_MEMBERS
	}
	
	[Header("Trophy Screen")]
	public Text					val_FeudTitle;

	public Text					val_TimerInfo;
	public Text					val_Timer;

	public Image 				Background1ODL;
    public Image 				Trophy0ODL;

	public Text					val_LeaderboardInfo;

    public Text					val_CenterDisplay;
    public GameObject			button_prizes;

	[Header("Tile Templates")]
	public GameObject           FactionTileTemplate;
	public GameObject           MemberTileTemplate;

	[Header("Scroll Views")]
	public AudioClip			clickSound; 
    public AudioClip			clickSound2;
    public AudioClip			showSound;
	public AudioClip			hideSound;

	public ScrollerController 	FactionScroller;
	
	public float 				scrollMoveSpeed = 650f;
	public AnimationCurve		scrollMoveCurve;
	
	private Coroutine			mMoveScrollToRout = null;
	
	[Header("Feud Colorize")]
	public GameObject[] ColorizePrimary1;
	public GameObject[] ColorizePrimary2;
	public GameObject[] ColorizeSecondary1;
	public GameObject[] ColorizeSecondary2;
	
	[Header("Tweens")]
	public UITweenController 				ShowMiddleTween;
	public UITweenController 				HideMiddleTween;
		
	/// <summary>
	/// Starts on the top-100 tab, and Populate resets it there on each push.
	/// </summary>
	private TabState tabState = TabState.TOP_100;
	/// <summary>
	/// Stays -1 until the faction list is first built; it is compared against the row count to
	/// decide whether the player's own row is appended.
	/// </summary>
	private int myRank = -1;
	private int myRankPrizeIndex = -1;
	
	/// <summary>
	/// Snapshot of the manager's state; the timer compares against it every second and asks for a
	/// redraw when it changes.
	/// </summary>
	private FactionFeudManager.State lastKnownState;
	
	private Coroutine timerCo = null;
	
	/// <summary>
	/// Rebuilt on each populate, and its order also gives each tile its index through IndexOf.
	/// </summary>
	private List<FactionFeudLeaderboardFactionTileCell> mEntryFactionCellList = new List<FactionFeudLeaderboardFactionTileCell>();
	private List<FactionFeudLeaderboardMemberTileCell> mEntryMemberCellList = new List<FactionFeudLeaderboardMemberTileCell>();
		
	private bool hadWarAnimBeenShown_EndFeud = false;
		
	/// <summary>
	/// Carries the playIntro choice from PopulateMain into PopulateMainFinish, which focus and the
	/// timer can also reach without setting it.
	/// </summary>
	private bool mIntroFlag = false;
	
	#endregion
	
#region UIScreen

    public override void Setup()
	{
		// The templates stay inactive in the scene; the scroller receives them as cell prefabs.
		FactionTileTemplate.SetActive(false);
		MemberTileTemplate.SetActive(false);
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		Populate();
		
		yield return null;
	}
	
	public override IEnumerator PopRoutine()
	{
		yield return null;
	}

	public override void PostPush()
    {
		base.PostPush();
	}
	
	public override void OnFocus()
    {
		base.OnFocus();	
		
		// we need to make sure that a fresh screen pops when we hit back
		mIntroFlag = false;
		RedrawFactionFeudData();
		PreventTweens = false;
	}
	
	
	/// <summary>
	/// Clears the labels before the timer's first tick fills them, then builds the top-100 tab
	/// without the show tween.
	/// </summary>
	private void Populate()
	{
		val_FeudTitle.text = string.Empty;
		val_TimerInfo.text = string.Empty;
		val_Timer.text = string.Empty;
		val_CenterDisplay.text = string.Empty;
				
		lastKnownState = Singleton<FactionFeudManager>.Instance.curState;
		
		// The prizes button shows only when a current or previous feud exists.
		button_prizes.SetActive(Singleton<FactionFeudManager>.Instance.curFactionFeud != null || 
							   	Singleton<FactionFeudManager>.Instance.prevFactionFeud != null);
		
		StartTimer();
		tabState = TabState.TOP_100;
		PopulateMain(false);
	}
	
	public override void Back() 
    {
		CloseScreen();
	}
	
	public void OnClickBack()
	{	
		Back();
	}
	
    public void OnClickHelp()
    {
		ScreenInfo info = new ScreenInfo();
		info.Add("modalMode", FactionFeudModalsScript.modalModes.feudRules);		
		Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_modals", info);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound2);
    }
	
	public void OnClickTabTop100()
	{
		SwitchTab(TabState.TOP_100);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
	}

	public void OnClickTabFactionMembers()
	{
		SwitchTab(TabState.FACTION_MEMBERS);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound);
	}
	
	
	private void SwitchTab(TabState newTabState)
	{
		// don't switch tabs if just tapping current tab
		if(tabState == newTabState)
		{
			return;
		}
		
		tabState = newTabState;
		
		// The list is rebuilt only after the hide tween finishes, through HideMiddleComplete, so
		// the old content animates out first and the rebuild then plays the show tween.
		HideMiddleTween.PlayWithCallback(new EventDelegate.Callback(HideMiddleComplete));
	}
	
	private void HideMiddleComplete()
	{
		PopulateMain(true);
	}
	
#endregion
	
#region Populate
	private void PopulateMain(bool playIntro)
	{
		mIntroFlag = playIntro;
		PopulateMainFinish();
	}

	/// <summary>
	/// Redraws the whole screen for the active tab. It reads the intro flag but does not reset it,
	/// which is why OnFocus clears the flag first so the show tween does not replay.
	/// </summary>
	public void PopulateMainFinish()
	{
		lastKnownState = Singleton<FactionFeudManager>.Instance.curState;
		bool playIntro = mIntroFlag;
		val_CenterDisplay.text = string.Empty;

		if (tabState == TabState.TOP_100)
		{
			PopulateFactionEntryList();
		}
		else if (tabState == TabState.FACTION_MEMBERS)
		{
			PopulateMemberEntryList();
		}
		
		feudColorize();

        if (button_prizes != null)
        {
			button_prizes.SetActive(Singleton<FactionFeudManager>.Instance.curFactionFeud != null ||
						   	   		Singleton<FactionFeudManager>.Instance.prevFactionFeud != null);
        }

		if(Background1ODL != null)
		{
			if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null && 
				!string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.curFactionFeud.headerOTAArt))
			{
				// Reloads only when the loaded texture's name does not match the requested art, so
				// a redraw does not start a fresh load each time.
				if(CheckIfTextureNamesDifferent(Background1ODL.sprite.texture.name,Singleton<FactionFeudManager>.Instance.curFactionFeud.headerOTAArt))
				{
					LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Singleton<FactionFeudManager>.Instance.curFactionFeud.headerOTAArt, Background1ODL);
				}	
			}
			else if(Singleton<FactionFeudManager>.Instance.prevFactionFeud != null && !string.IsNullOrEmpty(Singleton<FactionFeudManager>.Instance.prevFactionFeud.headerOTAArt))
			{
				if(CheckIfTextureNamesDifferent(Background1ODL.sprite.texture.name,Singleton<FactionFeudManager>.Instance.prevFactionFeud.headerOTAArt))
				{
					LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(Singleton<FactionFeudManager>.Instance.prevFactionFeud.headerOTAArt, Background1ODL);
				}
				
			}
			Background1ODL.gameObject.SetActive(true);
		}

		// Fallback trophy art, replaced if the matching leaderboard's first tier names a trophy
		// that has data.
		string trophyArt = ODLMiscDataManager.Instance.GetODLPath("GenericFactionFeudTrophy");
		
		List<FactionFeudLeaderboardData> leaderboardDatabase = FactionFeudLeaderboardDataManager.Instance.GetDatabase();
		
		if (leaderboardDatabase != null && leaderboardDatabase.Count > 0)
		{
			var currentLeaderboardIndex = 0;
			// Scans every leaderboard, and the last index matching either the current or the
			// previous feud's leaderboard ID wins; if none matches, index 0 is used.
			for (var index = 0; index < leaderboardDatabase.Count; index++)
			{
				// check leaderboard
				if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null &&
					Singleton<FactionFeudManager>.Instance.curFactionFeud.leaderboard != null &&
					Singleton<FactionFeudManager>.Instance.curFactionFeud.ID != null &&
					leaderboardDatabase[index].ID == Singleton<FactionFeudManager>.Instance.curFactionFeud.leaderboard.ID)
				{
					currentLeaderboardIndex = index;
				}
				else if(Singleton<FactionFeudManager>.Instance.prevFactionFeud != null &&
				Singleton<FactionFeudManager>.Instance.prevFactionFeud.leaderboard != null &&
				Singleton<FactionFeudManager>.Instance.prevFactionFeud.ID != null &&
				leaderboardDatabase[index].ID == Singleton<FactionFeudManager>.Instance.prevFactionFeud.leaderboard.ID)
				{
					currentLeaderboardIndex = index;
				}
			}

			if (leaderboardDatabase[currentLeaderboardIndex] != null)
			{
				List<FactionFeudLeaderboardTierData> leaderboardTierDatabase = leaderboardDatabase[currentLeaderboardIndex].tiers;

				if (leaderboardTierDatabase.Count > 0)
				{
					List<FactionFeudTrophyData> trophyDataBase = FactionFeudTrophyDataManager.Instance.GetDatabase();
					// The first tier's trophy reward decides which art is shown.
					FactionFeudTrophyData trophyData = FactionFeudTrophyDataManager.Instance.GetData(leaderboardTierDatabase[0].trophyReward);
					if (trophyData != null)
					{
						trophyArt = trophyData.trophyArt;
					}
				}
			}
		}
		
		if (Trophy0ODL != null && !string.IsNullOrEmpty(trophyArt) && CheckIfTextureNamesDifferent(Trophy0ODL.sprite.texture.name,trophyArt))
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(trophyArt, Trophy0ODL);			
		}
		
		
		// The title falls back from the current feud's name to the previous feud's name, then to a
		// generic previous-leaderboard label.
		if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null && val_FeudTitle != null)
		{
			val_FeudTitle.text = LORNETIALocalization.Get(Singleton<FactionFeudManager>.Instance.curFactionFeud.Name);
		}
		else if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null && val_FeudTitle != null)
		{
			val_FeudTitle.text = LORNETIALocalization.Get(Singleton<FactionFeudManager>.Instance.prevFactionFeud.Name);
		}
		else
		{
			val_FeudTitle.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_PREVIOUS");
		}
		
		
		if (playIntro)
		{			
			// only for intro, no farther
			ShowMiddleTween.Play();
		}

		// The end-of-feud animation is queued only when the manager is in the Available state with
		// leaderboard data, the player's faction has a rank, and the manager reports the animation
		// unseen for that feud ID.
		if(Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Available && Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard != null)
		{
			//  show post completion dialog if the player needed to
			if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null || Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
			{
				string feudID = string.Empty;
				if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
				{
					feudID = Singleton<FactionFeudManager>.Instance.curFactionFeud.ID;
				}
				else if(Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
				{
					feudID = Singleton<FactionFeudManager>.Instance.prevFactionFeud.ID;
				}
				
				// This local shadows the myRank field; -1 here means the player's faction has no
				// rank.
				int myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
				if(myRank != -1)
				{
					hadWarAnimBeenShown_EndFeud = Singleton<FactionFeudManager>.Instance.HasSeenFeudEndAnim(feudID);
					if(!hadWarAnimBeenShown_EndFeud)
					{
						UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
						info.Add("warAnimMode", FactionFeudWarAnimsScript.WarAnimModes.END_OF_FEUD);		
						info.Add("feudID", feudID);		
						Singleton<UIManager>.Instance.QueuePush("frontEnd_factionFeud_warAnims", info);
					}	
				}
			}
		}
		
	}
	
	private void PopulateFactionEntryList()
	{
		val_CenterDisplay.text = string.Empty;
		if(Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard != null)
		{
			myRank = Singleton<FactionFeudManager>.Instance.GetMyFactionRank();
			// Caps the list at 100 rows: 250 entries give 100 rows, and 40 entries give 40.
			var entryCount = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard.Count <= 100 ? Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard.Count : 100;
			
			if(entryCount < 1)
			{
				val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_FACTIONS");
			}
			FactionFeudLeaderboardFactionTileCell cell;
			
			AllianceData allianceData = new AllianceData(string.Empty, " ", 0);
			allianceData = Singleton<AllianceManager>.Instance.PlayerAlliance;
			
			mEntryFactionCellList.Clear();
			for (var i = 0; i < entryCount; i++)
			{
				cell = new FactionFeudLeaderboardFactionTileCell();
				cell.FF_Entry = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard[i];
				// Each entry is stamped with the player's rank so that its tile can show the
				// own-faction flag.
				cell.FF_Entry.playerRank = myRank;
				cell.DataPopulateCallback = PopulateFactionEntryTile;
				mEntryFactionCellList.Add(cell);
			}
			
			// do i need to populate the user
			if(myRank > entryCount)
			{				
				cell = new FactionFeudLeaderboardFactionTileCell();
				cell.FF_Entry = Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderboardUserEntry;
				cell.FF_Entry.playerRank = myRank;
				cell.DataPopulateCallback = PopulateFactionEntryTile;
				mEntryFactionCellList.Add(cell);
				val_CenterDisplay.text = string.Empty;
			}		
			
			// Both tabs share one scroller, so the cell prefab is swapped before the new data is
			// set.
			FactionScroller.SetCellViewPrefab(FactionTileTemplate);
			FactionScroller.SetData(mEntryFactionCellList.ToArray());
			FactionScroller.Reset();
		}
		else
		{
			val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_DATA");
		}
	}
	
	/// <summary>
	/// Scroller callback: the cell's position in the list becomes the tile index, while the rank
	/// shown comes from the entry itself.
	/// </summary>
	private void PopulateFactionEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		var data = _data as FactionFeudLeaderboardFactionTileCell;
		
		FactionFeudFactionTileScript tileScript = null;
    	if (_go != null)
    	{
        	tileScript = _go.GetComponent<FactionFeudFactionTileScript>();
    	}
		
		if(tileScript != null && data != null)
		{
			tileScript.PopulateLeaderboard(data.FF_Entry,mEntryFactionCellList.IndexOf(data));
		}
	} 
	
	private void PopulateMemberEntryList()
	{
		val_CenterDisplay.text = string.Empty;
		if(Singleton<FactionFeudManager>.Instance.curFactionFeudLeaderBoard != null)
		{			
			mEntryMemberCellList.Clear();
			
			// Member rows appear only when member data exists and the player's faction has a rank
			// above zero. Otherwise the empty message shows, and the scroller receives an empty
			// array.
			if(Singleton<FactionFeudManager>.Instance.curFactionFeudMemberLeaderBoard != null &&
				Singleton<FactionFeudManager>.Instance.GetMyFactionRank() > 0)
			{
				FactionFeudLeaderboardMemberTileCell cell;
				for (var i = 0; i < Singleton<FactionFeudManager>.Instance.curFactionFeudMemberLeaderBoard.Count; i++)
		        {
					cell = new FactionFeudLeaderboardMemberTileCell();
			        cell.FF_Entry = Singleton<FactionFeudManager>.Instance.curFactionFeudMemberLeaderBoard[i];
			        cell.DataPopulateCallback = PopulateMemberEntryTile;
					mEntryMemberCellList.Add(cell);
		        }
				
				
				if(Singleton<FactionFeudManager>.Instance.curFactionFeudMemberLeaderBoard.Count < 1)
				{
					val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_MEMBERS");
				}
			}
			else
			{
				val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_MEMBERS");
			}
	        
			FactionScroller.SetCellViewPrefab(MemberTileTemplate);
			FactionScroller.SetData(mEntryMemberCellList.ToArray());
			FactionScroller.Reset();
		}
		else
		{
			val_CenterDisplay.text = LORNETIALocalization.Get("!!FF_LEADERBOARD_NO_DATA");
		}
	}
	
	private void PopulateMemberEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		var data = _data as FactionFeudLeaderboardMemberTileCell;

		var tileScript = _go.GetComponent<FactionFeudMemberTileScript>();
		if(tileScript != null)
		{
			tileScript.PopulateLeaderboard(data.FF_Entry,mEntryMemberCellList.IndexOf(data));
		}
	} 

	public void OnClickPrizes()
	{
		ScreenInfo info = new ScreenInfo();
		Singleton<UIManager>.Instance.QueuePush("frontEnd_factionfeud_prizepopup", info);
	}
	
	/// <summary>
	/// Compares only the trailing characters that fit in the shorter name. For "ui/art_a" and
	/// "art_a", lengths 9 and 5, the last 5 characters of each are compared and match, so the names
	/// count as the same. An empty name makes both trimmed strings empty, so they also count as the
	/// same.
	/// </summary>
	private bool CheckIfTextureNamesDifferent(string texName1,string texName2)
	{
		int minLen = Mathf.Min(texName1.Length,texName2.Length);
		
		int sub1 = texName1.Length - minLen;
		int sub2 = texName2.Length - minLen;
		
		string trimTexName1 = texName1.Substring(sub1,minLen);
		string trimTexName2 = texName2.Substring(sub2,minLen);
		
		if(trimTexName1 == trimTexName2)
		{
			return false;
		}
		return true;
	}
#endregion
	
#region Timer
		
	/// <summary>
	/// Stops any running timer first, so a second push does not leave two loops updating the
	/// labels.
	/// </summary>
	private void StartTimer() 
	{
		StopTimer();
		timerCo = StartCoroutine(UpdateTimerCo());
	}

	private void StopTimer() 
	{
		if (timerCo != null) 
		{
			StopCoroutine(timerCo);
			timerCo = null;
		}
	}

	/// <summary>
	/// Ticks once a second while a current or previous feud exists, taking its times from the
	/// current feud first.
	/// </summary>
	private IEnumerator UpdateTimerCo() 
	{
		while (Singleton<FactionFeudManager>.Instance.curFactionFeud != null || 
				Singleton<FactionFeudManager>.Instance.prevFactionFeud != null) 
		{
			System.DateTime currentTime = TFUtils.ServerTimeUtc;
			double secondsTillPrior = 0.0;
			double secondsTillStart = 0.0;
			double secondsTillEnd = 0.0;

			if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null) 
			{
				secondsTillPrior = (Singleton<FactionFeudManager>.Instance.curFactionFeud.priorTime - currentTime).TotalSeconds;
				secondsTillStart = (Singleton<FactionFeudManager>.Instance.curFactionFeud.startTime - currentTime).TotalSeconds;
				secondsTillEnd = (Singleton<FactionFeudManager>.Instance.curFactionFeud.endTime - currentTime).TotalSeconds;
			} 
			else if (Singleton<FactionFeudManager>.Instance.prevFactionFeud != null) 
			{
				secondsTillPrior = (Singleton<FactionFeudManager>.Instance.prevFactionFeud.priorTime - currentTime).TotalSeconds;
				secondsTillStart = (Singleton<FactionFeudManager>.Instance.prevFactionFeud.startTime - currentTime).TotalSeconds;
				secondsTillEnd = (Singleton<FactionFeudManager>.Instance.prevFactionFeud.endTime - currentTime).TotalSeconds;
			}

			double timerSeconds = 0.0;
			// Before the start time the label counts down to the start, and after it to the end.
			// For example, a start 3600 seconds away shows the starts-in label with one hour. Once
			// both times have passed, the info label is cleared and the timer reads ended.
			if (secondsTillPrior > 0.0 && secondsTillStart > 0.0) 
			{
				val_TimerInfo.text = LORNETIALocalization.Get("!!STARTS_IN");
				timerSeconds = secondsTillStart;
			} 
			else if (secondsTillStart > 0.0) 
			{
				val_TimerInfo.text = LORNETIALocalization.Get("!!STARTS_IN");
				timerSeconds = secondsTillStart;
			} 
			else if (secondsTillEnd > 0.0) 
			{
				val_TimerInfo.text = LORNETIALocalization.Get("!!ENDS");
				timerSeconds = secondsTillEnd;
			} 
			else 
			{
				val_TimerInfo.text = string.Empty;
			}

			if (timerSeconds > 0.0) 
			{
				val_Timer.text = PlayerInfoScript.BuildSeasonDaysString((int)timerSeconds);
			} 
			else 
			{
				val_Timer.text = LORNETIALocalization.Get("!!ENDED");
			}

			// A state change seen here triggers a full redraw, which happens only while this
			// screen is on top.
			if (Singleton<FactionFeudManager>.Instance.curState != lastKnownState) 
			{
				RedrawFactionFeudData();
			}

			yield return new WaitForSeconds(1.0f);
		}

		// Reached once neither a current nor a previous feud remains.
		val_TimerInfo.text = string.Empty;
		val_Timer.text = LORNETIALocalization.Get("!!ENDED");
	}
	
	public void RedrawFactionFeudData()
	{
		// Skips the redraw while another screen is on top.
		if(Singleton<UIManager>.Instance.TopScreen() is FactionFeudLeaderboardController)
		{
			lastKnownState = Singleton<FactionFeudManager>.Instance.curState;
			PopulateMainFinish();	
		}
	}
#endregion

#region Feud Coloring

	/// <summary>
	/// Colors come from the current feud, or from the previous one if there is no current feud;
	/// with neither, the colors stay as they were.
	/// </summary>
	private void feudColorize()
    {
        if(Singleton<FactionFeudManager>.Instance.curFactionFeud != null)
        {
           	feudColorizeArray(ColorizePrimary1,Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor1);
			feudColorizeArray(ColorizePrimary2,Singleton<FactionFeudManager>.Instance.curFactionFeud.primaryColor2);
			feudColorizeArray(ColorizeSecondary1,Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor1);
			feudColorizeArray(ColorizeSecondary2,Singleton<FactionFeudManager>.Instance.curFactionFeud.secondaryColor2);
        }
        else if(Singleton<FactionFeudManager>.Instance.prevFactionFeud != null)
        {
			feudColorizeArray(ColorizePrimary1,Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor1);
			feudColorizeArray(ColorizePrimary2,Singleton<FactionFeudManager>.Instance.prevFactionFeud.primaryColor2);
			feudColorizeArray(ColorizeSecondary1,Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor1);
			feudColorizeArray(ColorizeSecondary2,Singleton<FactionFeudManager>.Instance.prevFactionFeud.secondaryColor2);
        }
    }
	
	private void feudColorizeArray(GameObject[] array, Color newColor)
	{
		for (int i = 0; i < array.Length; i++) 
		{
			if(array[i] == null)
			{
				continue;
			}
			
			// An object with both a Text and an Image has both recolored.
			if(array[i].GetComponent<Text>() != null)
			{
				array[i].GetComponent<Text>().color = newColor;
			}
			if (array[i].GetComponent<Image>() != null)
			{
				array[i].GetComponent<Image>().color = newColor;
			}
		}
	}
#endregion
}
