/*
 * Shows reward tiers per league for the active tournament and scrolls to the player's own league.
 * PushRoutine calls Populate, which fills the header from the last tournament player data, falling
 * back to "Unranked" and 0 points. It then starts the season countdown and builds one cell per
 * reward entry in reverse order, remembering the player's league cell, then starts DoCenterOnCell.
 * That coroutine waits for the intro tween and a short delay before handing the cells to the
 * scroller and centering them. StartCenteringCell does the same at once for any league id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;


public class PVPLeaderboardRewardController : UIScreen {
	public Button				BackButton;
	public Text				LeagueName;
	public Image				LeagueIcon;
	public Text				RankPointRange;
	public Text				SeasonTimeLeft;
	public Text				SeasonName;
	public ScrollerController 	Scroller;
	public GameObject			LeaderboardRewardRoot;
	
	private PVPLeaderboardRewardTileCell 		mCenterCell;
	private bool 								mSeasonTimerOn;
	
	public bool PVPLeaderboardRewardOpen
	{
		get{ return LeaderboardRewardRoot.activeSelf; }	
	}
	
	private List<PVPLeaderboardRewardTileCell> 	mEntryCellList					= new List<PVPLeaderboardRewardTileCell>();
	
	public override void Setup()
	{
	}
	
	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		Populate();

		if (info != null)
		{
			bool isDeepLinkJump = info.TryGet<bool>("DeepLinkJump");

			if(isDeepLinkJump)
				Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock();
		}
		
		// Having no yield, this method runs Populate as soon as it is called, and the returned
		// base coroutine supplies the push itself.
		return base.PushRoutine(info);
	}
	
	public override IEnumerator PopRoutine()
	{
		// Stopping by name works because every start of DoCenterOnCell also uses the name.
		StopCoroutine("DoCenterOnCell");
		yield return null;
	}
	
	private void Populate()
	{
		var leagueID = (ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.leagueID : "Unranked");
		
		var leagueData = PVPLeaderboardDataManager.Instance.GetData(leagueID, useThreeStars: true);
		
		if(LeagueName)
		{
			LeagueName.text = LORNETIALocalization.Get(leagueData.LeagueName);
		}
		
		if(LeagueIcon)
		{
			LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(leagueData.IconTexture, LeagueIcon, null, null, false, true, null, false);
		}
		
		if(RankPointRange)
		{
			int rankpoint = (ICMultiplayer.lastTournamentPlayerData != null ? ICMultiplayer.lastTournamentPlayerData.rankpoint : 0);
			
			RankPointRange.text = rankpoint.ToString();
		}
		var activeSeasonData = PVPScheduleDataManager.Instance.GetActiveSeasonData();
		string activeSeasonName = (activeSeasonData == null) ? string.Empty : activeSeasonData.SeasonName;
		
		if(SeasonTimeLeft)
		{
			mSeasonTimerOn = true;
			StartCoroutine("UpdateSeasonEndTimer");
		}
		
		// Without player data the header is still filled, but no cells are built and no centering
		// starts.
		if(ICMultiplayer.lastTournamentPlayerData == null)
		{
			return;
		}
		
		
		PVPLeaderboardRewardTileScript lastReward	= null;
		mEntryCellList.Clear();
		var activeTournament = ICMultiplayer.lastActiveTournamentEntry;

        // Walking backwards reverses the order: entries [A, B, C] become cells [C, B, A]. If
        // several entries share the player's league id, the lowest-index one is remembered last
        // and wins.
        for (var pvprewardIndex = activeTournament.LeaderboardReward.LeaderboardEntries.Count - 1; pvprewardIndex >= 0; pvprewardIndex--)
        {
            var entry = activeTournament.LeaderboardReward.LeaderboardEntries[pvprewardIndex];

            PVPLeaderboardRewardTileCell cell = new PVPLeaderboardRewardTileCell();
            cell.Entry = entry;
            cell.DataPopulateCallback = PopulateLeaderboardRewardEntryTile;

            mEntryCellList.Add(cell);

            bool youLeague = (entry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID);

            if (youLeague)
            {
                mCenterCell = cell;
            }

        }
		
		StopCoroutine("DoCenterOnCell");
		StartCoroutine("DoCenterOnCell");
	}

	public void PopulateLeaderboardRewardEntryTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		PVPLeaderboardRewardTileCell cell					= _data as PVPLeaderboardRewardTileCell;
		
		if(_go != null)
		{
			var scpt		= _go.GetComponent<PVPLeagueTileScript>();
			
			if(scpt != null)
			{
				scpt.Populate(cell.Entry.LeaderboardLeague);
				scpt.PopulateRewards(cell.Entry.RewardEntries);
				
				// Marks the tile of the player's current league; this callback reads
				// lastTournamentPlayerData without a null check.
				if(scpt.YouObject) scpt.YouObject.SetActive(cell.Entry.LeaderboardID == ICMultiplayer.lastTournamentPlayerData.leagueID);
			}
			else
			{
				var gvScpt	= _go.GetComponent<PVPLeaderboardRewardTileScript>();
				
				if(gvScpt != null)
				{
					gvScpt.Populate(cell.Entry);
				}
			}
		}
	}

	public bool StartCenteringCell(string _league_id)
	{
		StopCoroutine("DoCenterOnCell");

		if(mEntryCellList != null)
		{
			var cell = mEntryCellList.Find(o => o.Entry.LeaderboardID == _league_id);

			if(cell != null)
			{
				// The scroller centers the cell before the match, clamped at zero: a match at
				// index 3 centers cell 2, and a match at index 0 centers cell 0.
				int idx = mEntryCellList.IndexOf(cell) - 1;

				if(idx < 0) idx = 0;
				
				Scroller.SetData(mEntryCellList.ToArray());
				
				Scroller.Reset();
				
				Scroller.CenteringCell(mEntryCellList[idx]);

				return true;	
			}
		}
		
		// Returns false when no cell has the given league id; any pending DoCenterOnCell has
		// already been stopped.
		return false;	
	}


	IEnumerator DoCenterOnCell()
	{
		if(IntroTween != null)
		{
			// The do-while yields at least one frame before checking the tween, then waits a
			// further 0.3 seconds.
			do
			{
				yield return null;
			}
			while (IntroTween.AnyTweenPlaying());
		}
		
		yield return new WaitForSeconds(0.3f);
		
		Scroller.SetData(mEntryCellList.ToArray());
		
		Scroller.Reset();
		
		if(mCenterCell != null)
		{
			Scroller.CenteringCell(mCenterCell);
		}
	}
	
	private IEnumerator UpdateSeasonEndTimer()
	{
		while(mSeasonTimerOn)
		{
			if(Singleton<PVPHubController>.Instance.ActiveTournament != null)
			{
				int seconds = PVPScheduleDataManager.Instance.SecondsUntilTournamentEnd(Singleton<PVPHubController>.Instance.ActiveTournament);
				string countdown = (seconds <= 0) ? string.Empty : PlayerInfoScript.BuildSeasonDaysString(seconds);
				
				SeasonTimeLeft.text = LORNETIALocalization.Get("!!PVP_SEASON_END_COUNTDOWN") + countdown;
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	void OnDisable()
	{		
		mSeasonTimerOn = false;
	}

	#region "Button Callbacks"
	public void OnClickBack()
	{
		CloseScreen();
	}
	#endregion
}
