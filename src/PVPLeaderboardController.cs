/*
 * Drives a leaderboard screen that asks the multiplayer layer for leaderboard data and rebuilds
 * its scroller whenever a result comes back. PostPush and the tab and button handlers each send a
 * blocking request. The reply arrives through OnProcessLeaderboard, which PushRoutine subscribes
 * and PopRoutine and OnDestroy unsubscribe. It picks which header and footer panels show for that
 * leaderboard type, stores the data and the type, then calls Populate and BoardShow. Populate
 * fills the league tile and labels from the league of the player's own row, starts a season
 * countdown, and turns each entry into a scroller cell whose callback fills the visible tile.
 * Scroll animation runs in one tracked coroutine, which a new scroll, a drag start or a tab change
 * stops first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class PVPLeaderboardController : UIScreen {
	public UITweenController topShowTween;
	public UITweenController topHideTween;
	public UITweenController bottomShowTween;
	public UITweenController bottomHideTween;
	public UITweenController boardShowTween;
	public UITweenController boardHideTween;
	public UITweenController tabShowPlayersTween;
	public UITweenController tabShowFactionsTween;
	public GameObject findMeButtonRoot;
	public GameObject topButtonRoot;
	public GameObject LeagueTitleObject;
	public GameObject BottomMenuObject;

	// inspector assign
	public GameObject LeagueTitlePrefab;
	public Text	val_LeftTab;
	public Text	val_RightTab;
	public Text	LeagueName;
	public Image	LeagueIcon;
	public Image	LeagueNameBG;
	public Text	RankPointRange;
	public Text	SeasonTimeLeft;
	public Text	SeasonName;
	public GameObject	UnrankedGroup;
	public AnimationCurve	scrollMoveCurve;
	public AudioClip		clickSound;
	
	private PVPTournamentEntry 				mActiveTournament;
	public ScrollerController 				Scrollers;
	private const bool mLeaguePlayFromLeft		= true;
    public float scrollMoveSpeed = 650;


	// =============
	// private member
	// =============
	private List<PVPLeaderboardTileCell> 	mEntryCellList				= new List<PVPLeaderboardTileCell>();
	private WPLeaderboard 					mLeaderboard;
	/// <summary>
	/// Type of the last processed leaderboard. The click handlers compare against it so they skip
	/// requesting the board already shown, and OnFocus and the tile callback use it to pick tweens
	/// and tile modes.
	/// </summary>
	private ICMultiplayer.LeaderboardType 	mLeaderboardCurType;
	private Coroutine						mMoveScrollToRout;
	private PVPLeagueTileScript				mLeagueTileInst;
	/// <summary>
	/// These flags make show and hide play their tweens only on a real change of state, so repeated
	/// calls don't restart the animations.
	/// </summary>
	private bool							mIsTopShown;
	private bool							mIsBottomShown;
	private bool							isFactionFeudLeaderboard;
	private PVPLeaderboardTileScript		mCenterTile;
	/// <summary>
	/// Loop condition for UpdateSeasonEndTimer; clearing it in OnDisable ends the loop at its next
	/// one-second check.
	/// </summary>
	private bool 							mSeasonTimerOn;

	public override void Setup()
	{
		// Hooks the scroller's drag start so a user drag cancels any automatic scroll; nothing is
		// hooked if the component is absent.
		AuxBeginDrag beginDrag	= Scrollers.myScroller.GetComponent<AuxBeginDrag>();
		if (beginDrag)
		{
			beginDrag.onBeginDrag	+= OnBeginDrag;
		}
	}
	
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if(LeagueTitleObject) LeagueTitleObject.SetActive(false);
		if(BottomMenuObject)                 BottomMenuObject.SetActive(false);
		
		// Rewinding the show tweens here lets them play from the start when the first leaderboard
		// result arrives.
		if(topShowTween) 						topShowTween.ResetToBeginning();
		if(bottomShowTween) 					bottomShowTween.ResetToBeginning();
		if(boardShowTween)					boardShowTween.ResetToBeginning();
		
		if(info != null)
		{
			bool isDeepLinkJump = info.TryGet<bool>("DeepLinkJump");
			
			if(isDeepLinkJump)
				Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
            ///////////Determine if Faction Feud is the mode. In the future, this will have to be extended to hard-switch whether to show faction feud or pvp or any other tournament type
            isFactionFeudLeaderboard = info.TryGet<bool>("isFactionFeudLeaderboard");
        }


        // ConfigurePrefab reads isFactionFeudLeaderboard, so it must follow the read above; when
        // info is null the field keeps its value from an earlier push.
        ConfigurePrefab();
		
		// Subscribed before PostPush sends its request, so the first reply is not missed;
		// PopRoutine removes it so each push adds only one handler.
		ICMultiplayer.Instance.onProcessLeaderboard	+= OnProcessLeaderboard;
		
		// This must come last since this can push out another screen, causing both to launch at the same time
		// Hopefully we don't need to wait for the leaderboard :\
		yield return null;
	}
	
	// It would be nice to have this shit in the push routine, but there are situations where it would need to be re-gotten.
	public override void PostPush()
	{
		base.PostPush();

		// Each push opens on the global board; BlockTillMessage is registered for
		// GLOBAL_LEADERBOARD before Execute sends the request, and the result comes back through
		// OnProcessLeaderboard.
		var op = Multiplayer.Multiplayer.GetGlobalLeaderboard(Singleton<SessionManager>.Instance.theSession);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GLOBAL_LEADERBOARD, null, op);
		op.Execute();
	}
	
	public override IEnumerator PopRoutine()
	{
		// Unsubscribing first keeps late replies from rebuilding a screen that is closing; the
		// join prompt closed below is the one OnClickFaction can open.
		ICMultiplayer.Instance.onProcessLeaderboard -= OnProcessLeaderboard;	
		
		StopMoveScrollTo();

		AllianceJoinPromptController.Close();
		
		yield return null;
	}

	public override void OnFocus()
	{
		base.OnFocus();
		
		// Replays the tab tween for the current board: Global, User and FeudFaction use the
		// players tween, while Faction and FeudMember use the factions tween.
		switch(mLeaderboardCurType)
		{
		case ICMultiplayer.LeaderboardType.Global:
		case ICMultiplayer.LeaderboardType.User:
			if(tabShowPlayersTween)
				tabShowPlayersTween.Play();
			break;
		
		case ICMultiplayer.LeaderboardType.Faction:
			if(tabShowFactionsTween)
				tabShowFactionsTween.Play();	
			break;

		case ICMultiplayer.LeaderboardType.FeudFaction:
			if(tabShowPlayersTween)
				tabShowPlayersTween.Play();
			break;

		case ICMultiplayer.LeaderboardType.FeudMember:
			if(tabShowFactionsTween)
				tabShowFactionsTween.Play();	
			break;

		}
	}
	
	void ConfigurePrefab()
	{
		//if we enter from a faction feud deep link, label the tabs for factions
		if (isFactionFeudLeaderboard)
		{
			val_LeftTab.text = LORNETIALocalization.Get("!!BUTTON_ALLIANCES");
			val_RightTab.text = LORNETIALocalization.Get("!!FF_MEMBERS");
		}
		else
		{
			val_LeftTab.text = LORNETIALocalization.Get("!!BUTTON_PLAYERS");
			val_RightTab.text = LORNETIALocalization.Get("!!BUTTON_ALLIANCE");
		}
	}
	
	void OnDestroy()
	{
		if (Singleton<ICMultiplayer>.HasInstance)
		{
			ICMultiplayer.Instance.onProcessLeaderboard -= OnProcessLeaderboard;
		}
	}
	
	/// <summary>
	/// Returns false only when the last tournament league id is the literal "Unranked"; any other
	/// id, including an empty one, gives true.
	/// </summary>
	public bool TryGetLeaderboard(Action callback = null)
	{
		if(ICMultiplayer.lastTournamentPlayerData.leagueID == "Unranked")
		{
			return false;
		}
		
		return true;
	}
	
	public void TopShow()
	{
		if(!mIsTopShown)
		{
			mIsTopShown = true;
			if(LeagueTitleObject) LeagueTitleObject.SetActive(true);
			if(topShowTween) 			topShowTween.Play();
		}
		// The league tile is shown on every call, even when the header was already shown.
		if(mLeagueTileInst)
		{
			mLeagueTileInst.Show(true);
		}
	}
	
	public void TopHide() {
		if(mIsTopShown) {
			mIsTopShown = false;
			if(topHideTween) 					topHideTween.PlayWithCallback(
				delegate()								{
					// The title is deactivated only in the tween's completion callback, so it
					// stays visible while the hide animation plays.
					if(LeagueTitleObject)	LeagueTitleObject.SetActive(false);
				}, true);
		}
		if(mLeagueTileInst)
		{
			mLeagueTileInst.Hide(true);
		}
	}
	
	public void BottomShow() 
	{
		if(!mIsBottomShown) 
		{
			mIsBottomShown = true;
			// The menu is activated before its tween plays, so the animation runs on a visible
			// object.
			if(BottomMenuObject) 	BottomMenuObject.SetActive(true);
			if(bottomShowTween) 		bottomShowTween.Play();
		}
	}
	
	public void BottomHide() {
		if(mIsBottomShown) {
			mIsBottomShown = false;
			if(bottomHideTween) 					bottomHideTween.PlayWithCallback(
				delegate()								{
					if(BottomMenuObject)                 BottomMenuObject.SetActive(false);
				}, true);
		}
	}
	
	public void BoardShow(bool moveToPlayerAfter) 
	{
		if(boardShowTween) 			
		{
			// The scroll to the player starts only after the show tween completes, or at once when
			// no show tween is assigned.
			if(moveToPlayerAfter)
			{			
				boardShowTween.PlayWithCallback(MoveScrollToPlayer, true);
			}
			else
			{
				boardShowTween.Play();
			}
		}
		else if(moveToPlayerAfter)
		{
			MoveScrollToPlayer();
		}
	}
	
	public void BoardHide(EventDelegate.Callback callback) 
	{
		// The callback runs after the hide tween, or at once without one. The click handlers send
		// their next request from inside it, so new data lands on a hidden board.
		if(boardHideTween) 
		{
			boardHideTween.PlayWithCallback(callback, true);
		}
		else if(null != callback)
		{
			callback();
		}
	}

	private void OnProcessLeaderboard(ICMultiplayer.LeaderboardType type, WPLeaderboard leaderboard)
	{
		switch(mLeaderboardCurType)
		{
		case ICMultiplayer.LeaderboardType.Global: break;
		case ICMultiplayer.LeaderboardType.Faction: break;
		case ICMultiplayer.LeaderboardType.FeudMember: break;

		}

		// Only User and FeudFaction set this, so only those boards scroll to the player's row once
		// shown. Global shows the find-me button, while User and FeudFaction show the top button
		// instead.
		bool doBottomShowTween = false;
		switch(type)
		{
		case ICMultiplayer.LeaderboardType.Global:
			//preps the UI for leaderboards and builds the full list based on the leaderboard returned
			TopHide();
			BottomShow();
			if(findMeButtonRoot) findMeButtonRoot.SetActive(true);
			if(topButtonRoot) topButtonRoot.SetActive(false);
			break;
			
		case ICMultiplayer.LeaderboardType.User:
			// prepare for showing updated rank
			TopShow();
			BottomShow();
			if(findMeButtonRoot) findMeButtonRoot.SetActive(false);
			if(topButtonRoot) topButtonRoot.SetActive(true);
			doBottomShowTween = true;
			break;
			
		case ICMultiplayer.LeaderboardType.Faction:
			TopHide();
			BottomHide();
			break;

		case ICMultiplayer.LeaderboardType.FeudFaction:
			TopShow();
			BottomShow();
			if(findMeButtonRoot) findMeButtonRoot.SetActive(false);
			if(topButtonRoot) topButtonRoot.SetActive(true);
			doBottomShowTween = true;
			break;

		case ICMultiplayer.LeaderboardType.FeudMember:
			TopHide();
			BottomHide();
			break;
		}
			
		// The type must be stored before Populate, because the tile callback reads
		// mLeaderboardCurType to choose each tile's mode.
		mLeaderboard = leaderboard;
		mLeaderboardCurType = type;
		Populate();
		BoardShow(doBottomShowTween);
	}
	
	private void Populate()
	{
		string leagueID = "Unranked";
		
		// myrank is treated as a 1-based row position: myrank 5 reads leaderboard[4]. A zero or
		// negative rank, or no data, keeps "Unranked".
		if(mLeaderboard != null && mLeaderboard.myrank > 0)
		{
			leagueID = mLeaderboard.leaderboard[mLeaderboard.myrank-1].currentleague;
		}
		
		var leagueData = PVPLeaderboardDataManager.Instance.GetData(leagueID, useThreeStars: true);
		
		// The league tile is created under LeagueTitleObject on the first Populate only, with its
		// leaderboard and prizes buttons turned off; later calls just repopulate the same
		// instance.
		if(mLeagueTileInst == null)
		{
			if(LeagueTitlePrefab && LeagueTitleObject)
			{
				GameObject goInst		= LeagueTitleObject.InstantiateAsChild( LeagueTitlePrefab );
				mLeagueTileInst = goInst.GetComponent<PVPLeagueTileScript>();
				
				mLeagueTileInst.Populate(leagueData);
				mLeagueTileInst.LeaderboardButtonSetVisible(false);
				mLeagueTileInst.PrizesButtonSetEnabled(false);
			}
		}
		else
		{
			mLeagueTileInst.Populate(leagueData);
		}
		
		if(LeagueName)
		{
			LeagueName.text = LORNETIALocalization.Get(leagueData.LeagueName);
		}
		
		if(LeagueIcon)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(leagueData.IconTexture, LeagueIcon, null, null, false, true, null, false);
		}
		
		if(LeagueNameBG)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(leagueData.GemTexture, LeagueNameBG, null, null, false, true, null, false);
		}
		
		if(RankPointRange)
		{
			// For a league spanning 1000 to 1499 points, the label reads "1000 - 1499".
			RankPointRange.text = leagueData.RankPointRangeStart + " - " + leagueData.RankPointRangeEnd;
		}
		var activeSeasonData = PVPScheduleDataManager.Instance.GetActiveSeasonData();
		string activeSeasonName = (activeSeasonData == null) ? string.Empty : activeSeasonData.SeasonName;
		
		if(SeasonTimeLeft)
		{
			mSeasonTimerOn = true;
			// Started by name, so it can only be stopped by name; the loop runs until
			// mSeasonTimerOn is cleared.
			StartCoroutine("UpdateSeasonEndTimer");
		}
		
		PopulateLeaderboardEntryList();
		// Reset follows SetData so the scroller rebuilds its views from the new cell array.
		Scrollers.SetData(mEntryCellList.ToArray());
		Scrollers.Reset();
	}
	
	private IEnumerator OpenPVPLeaderboardMenu()
	{
		// Polls every 0.05 seconds until the input lock releases, then opens the bottom menu.
		while(InputLock.IsLocked())
		{
			yield return new WaitForSeconds(0.05f);
		}
		
		Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.PVPLeaderboard);

		RectTransform rectTr = (mCenterTile == null) ? null : mCenterTile.GetComponent<RectTransform>();
	}
	
	private IEnumerator UpdateSeasonEndTimer()
	{
		while(mSeasonTimerOn)
		{
			if(Singleton<PVPHubController>.Instance.ActiveTournament != null)
			{
				int seconds = PVPScheduleDataManager.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
				// A zero or negative remaining time gives an empty countdown, so only the
				// localized prefix shows. With no active tournament the text is left unchanged for
				// that tick.
				string countdown = (seconds <= 0) ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(seconds);
				
				SeasonTimeLeft.text = LORNETIALocalization.Get("!!PVP_SEASON_END_COUNTDOWN") + countdown;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}
	
	void StopMoveScrollTo()
	{
		// Clearing the handle lets later calls tell that no scroll is running.
		if(mMoveScrollToRout != null)
		{
			StopCoroutine(mMoveScrollToRout);
			mMoveScrollToRout = null;
		}
	}
	
	void MoveScrollToPlayer()				// Player is always the center
	{
		// Targets 3.5 cell heights before the player's row, using one cell's height for every row.
		// For myrank 10 and a height of 100, the target is (10 - 3.5) * 100 = 650.
		float destY = (mLeaderboard.myrank-3.5f)*Scrollers.GetCellViewHeight(Scrollers.myScroller, mLeaderboard.myrank);
		MoveScrollTo(destY);
	}
	
	void MoveScrollTo(float destY)
	{
		// Stopping the previous coroutine keeps two scroll animations from fighting over the
		// position.
		if(mMoveScrollToRout != null)
		{
			StopCoroutine(mMoveScrollToRout);
		}
		
		mMoveScrollToRout = StartCoroutine(DoMoveScrollTo(destY));
	}
	
	IEnumerator DoMoveScrollTo(float destY)
	{
		float startY = Scrollers.GetScrollerPos();
		if(scrollMoveCurve != null && scrollMoveSpeed > 0f)
		{
			float dist = Mathf.Abs(destY - startY);
			// Duration is distance divided by speed: moving from 0 to 650 at 650 per second takes
			// 1 second. A distance of zero skips the loop.
			float delay = dist / scrollMoveSpeed;

			float t = 0.0f;
			while(t < delay)
			{
                var dt = Time.deltaTime;
				t += dt;
				// The curve reshapes progress t/delay, which runs from 0 to 1 over the duration,
				// before the position is interpolated.
				Scrollers.SetScrollerPos(Mathf.Lerp(startY, destY, scrollMoveCurve.Evaluate(t/delay)));
				yield return null;
			}
		}
		
		// The final set snaps exactly to the target, since the last frame's t/delay can pass 1.
		// This is also the only move when there is no curve or the speed is not positive.
		Scrollers.SetScrollerPos(destY);
		
		mMoveScrollToRout = null;
	}

	void OnDisable()
	{		
		mSeasonTimerOn = false;
	}

	void OnBeginDrag(PointerEventData eventData)
	{
		StopMoveScrollTo();
	}
	
	public void OnClickBack()
	{
		CloseScreen();
	}
	
	public void OnClickGlobal()
	{
		// Ignored while a Global or FeudFaction board is showing. Otherwise the tab tween restarts
		// and the board hides before the global request is sent.
		if(mLeaderboardCurType != ICMultiplayer.LeaderboardType.Global && mLeaderboardCurType != ICMultiplayer.LeaderboardType.FeudFaction)
		{
			if(tabShowPlayersTween)
			{
				tabShowPlayersTween.ResetToBeginning();
				tabShowPlayersTween.Play();
			}
			
			StopMoveScrollTo();
			
			Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);
			
			BoardHide ( delegate() 
			{
				var op = Multiplayer.Multiplayer.GetGlobalLeaderboard(Singleton<SessionManager>.Instance.theSession);
				ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GLOBAL_LEADERBOARD, null, op);
				op.Execute();
			});
		}
	}
	
	public void OnClickFaction()
	{
		if(mLeaderboardCurType != ICMultiplayer.LeaderboardType.Faction && mLeaderboardCurType != ICMultiplayer.LeaderboardType.FeudMember)
		{
			// A player without a real alliance name gets the join prompt instead, and no request
			// is sent.
			if(!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
			{
				AllianceJoinPromptController.Open();
			}
			else
			{
				if(tabShowFactionsTween)
				{
					tabShowFactionsTween.ResetToBeginning();
					tabShowFactionsTween.Play();
				}
				
				Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);
				StopMoveScrollTo();
            
				BoardHide ( delegate() 
				{
					var op = Multiplayer.Multiplayer.GetFactionLeaderboard(Singleton<SessionManager>.Instance.theSession);
					ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.FACTION_LEADERBOARD, null, op);
					op.Execute();
				});
        	}
		}
	}
	
	public void OnClickFindMe()
	{
		StopMoveScrollTo();
		
		// The scroll is stopped even when the User board is already showing and nothing is
		// requested.
		if(mLeaderboardCurType != ICMultiplayer.LeaderboardType.User)
		{
			BoardHide ( delegate() 
			{
				var op = Multiplayer.Multiplayer.GetUserLeaderboard(Singleton<SessionManager>.Instance.theSession);
				ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.USER_LEADERBOARD, null, op);
				op.Execute();
			});
		}
	}
	
	public void OnClickTop()
	{
		StopMoveScrollTo();
		
		// Unlike OnClickGlobal, this also requests from a FeudFaction board; only a Global board
		// is skipped.
		if(mLeaderboardCurType != ICMultiplayer.LeaderboardType.Global)
		{
			BoardHide ( delegate() 
			{
				var op = Multiplayer.Multiplayer.GetGlobalLeaderboard(Singleton<SessionManager>.Instance.theSession);
				ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GLOBAL_LEADERBOARD, null, op);
				op.Execute();
			});
		}			
	}
	
	public void OnClickPrizes()
	{
		//fetch the PVP data, then show the leaderboard reward screen
		Multiplayer.Multiplayer.ExecuteBlockingGetPVPData(Singleton<SessionManager>.Instance.theSession, OnGetPVPDataForLeaderboard);
	}
	
	void OnGetPVPDataForLeaderboard(bool success, Dictionary<string, object> dict)
	{
		if (!success)
		{
			// The same localized string is used as both title and message.
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"), LORNETIALocalization.Get("!!ERR_FAILED_GET_PVPDATA"));
			LORNETIADebug.LogCriticalError("GetPVP Fail - Get PVPdata failed");            		
		}
		else
		{
			UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
			// The rewards screen is queued with an empty ScreenInfo, so it sees no DeepLinkJump
			// flag.
			Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_leaderboard_rewards", info);
		}	
	}

	private void PopulateLeaderboardEntryList()
	{
		mEntryCellList.Clear();

		// One cell per entry, in the leaderboard's order. Tiles are not filled here; the scroller
		// calls PopulateLeaderboardEntryTile when a cell view needs content.
		for(int i=0; i < mLeaderboard.leaderboard.Count; ++i)
		{
			WPLeaderboardEntry entry					= mLeaderboard.leaderboard[i];
			PVPLeaderboardTileCell cell					= new PVPLeaderboardTileCell();
			cell.Entry									= entry;
			cell.DataPopulateCallback					= PopulateLeaderboardEntryTile;
			
			mEntryCellList.Add(cell);
		}
	}

	public void PopulateLeaderboardEntryTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		PVPLeaderboardTileCell cell                 = _data as PVPLeaderboardTileCell;
		if(_go != null)
		{
			PVPLeaderboardTileScript scpt				= _go.GetComponent<PVPLeaderboardTileScript>();
			
			if(scpt!=null)
			{
				// The tile is marked as the player's own when its rank equals myrank. Global, User
				// and Faction boards all fall through to the plain Leaderboard mode below.
				scpt.Populate(cell.Entry, cell.Entry.rank == mLeaderboard.myrank);
				
				if(mLeaderboardCurType == ICMultiplayer.LeaderboardType.FeudFaction)
				{
					scpt.TileMode = LeaderboardTileMode.FeudFaction;
				}
				else if(mLeaderboardCurType == ICMultiplayer.LeaderboardType.FeudMember)
				{
					scpt.TileMode = LeaderboardTileMode.FeudMember;
				}
				else
				{
					scpt.TileMode = LeaderboardTileMode.Leaderboard;
				}
			}
		}
	}
}
