using System.Collections.Generic;
using Multiplayer;
using UnityEngine;

/// <summary>
/// The client's view of the faction feud (the war between factions): the current feud, the
/// player's team and the team it is matched against, the leaderboards, and which feud
/// animations the player has already seen. The server's feud messages (ICMultiplayer) feed it;
/// UnifiedUpdate asks the server for the whole feud state at once.
/// </summary>
public class FactionFeudManager : Singleton<FactionFeudManager>
{
	/// <summary>
	/// What to do once a unified update has arrived.
	/// </summary>
	public enum UnifiedUpdateCallbackFlag
	{
		None,
		Routing_FeudHub,
		RefreshUI
	}

	/// <summary>
	/// Brawl IDs (and feud IDs) whose animations or notices the player has seen: true once seen.
	/// </summary>
	private Dictionary<string, bool> m_BrawlMatchMakeAnims = new Dictionary<string, bool>();
	private Dictionary<string, bool> m_BrawlEndAnims = new Dictionary<string, bool>();
	private Dictionary<string, bool> m_FeudEndAnims = new Dictionary<string, bool>();
	private Dictionary<string, bool> m_FeudStartNotifications = new Dictionary<string, bool>();

	private bool m_JoinAttemptPending;
	private bool m_UnjoinAttemptPending;
	private bool m_Searching;

	public FactionFeudData curFactionFeud;

	/// <summary>
	/// The player's team in the current brawl; null without one.
	/// </summary>
	public FactionFeudMatchup curAllianceMatchup;

	/// <summary>
	/// The team the player's team is matched against; null until matched.
	/// </summary>
	public FactionFeudMatchup curOpponentMatchup;

	/// <summary>
	/// Earlier teams of the player's, newest last (from the team data the server marks inactive).
	/// </summary>
	public List<FactionFeudMatchup> previousMatchups = new List<FactionFeudMatchup>();

	/// <summary>
	/// The player's team that is waiting to be matched; null without one.
	/// </summary>
	public FactionFeudMatchup curPendingMatchup;

	/// <summary>
	/// The player's own feud roster (the wrestlers they fight with), as the server sent it.
	/// </summary>
	public Dictionary<string, object> curPlayerRoster;

	/// <summary>
	/// The factions' standings in the current feud and the members' standings, as sent.
	/// </summary>
	public List<object> curFactionFeudLeaderBoard = new List<object>();
	public List<object> curFactionFeudMemberLeaderBoard = new List<object>();

	/// <summary>
	/// The ID of the team the player has just asked to search with; a searching team with this
	/// ID is shown as searching.
	/// </summary>
	public string tempTeamID;

	/// <summary>
	/// True while the player is on a team.
	/// </summary>
	public bool isPlayerTeamSet;

	/// <summary>
	/// What the next arrival of feud data should do to the screens.
	/// </summary>
	public UnifiedUpdateCallbackFlag menuRoutingToPerform = UnifiedUpdateCallbackFlag.None;

	#region Server requests

	/// <summary>
	/// Asks the server for the whole feud state (FF_GET_FEUD_STATE); flag says what to do with the
	/// screens when it arrives.
	/// </summary>
	public void UnifiedUpdate(UnifiedUpdateCallbackFlag flag)
	{
		menuRoutingToPerform = flag;
		Multiplayer.Multiplayer.GetFeudState(Singleton<SessionManager>.Instance.theSession, null).Execute();
	}

	/// <summary>
	/// Asks the server for the player's team waiting to be matched (FF_GET_PENDING_TEAM_DATA).
	/// </summary>
	public void GetPendingTeamFromServer()
	{
		Multiplayer.Multiplayer.GetFeudPendingTeamData(Singleton<SessionManager>.Instance.theSession, null).Execute();
	}

	/// <summary>
	/// Asks the server for the members' standings in the current feud (FF_GET_USER_LEADERBOARD).
	/// </summary>
	public void GetFactionFeudUserLeaderboard()
	{
		string feudId = curFactionFeud != null ? curFactionFeud.ID : null;
		Multiplayer.Multiplayer.GetFeudUserLeaderboard(Singleton<SessionManager>.Instance.theSession, feudId, null).Execute();
	}

	public void JoinAttemptComplete()
	{
		m_JoinAttemptPending = false;
	}

	public void UnjoinAttemptComplete()
	{
		m_UnjoinAttemptPending = false;
	}

	#endregion

	#region Server data

	/// <summary>
	/// Takes the feud state (FF_GET_FEUD_STATE): "feud" (the feud object), "team" (the player's
	/// team) and "opponent_team" (the team it fights). A missing team clears that side.
	/// </summary>
	public void ParseUnifiedUpdate(Dictionary<string, object> feudState)
	{
		if (feudState == null)
		{
			return;
		}
		Dictionary<string, object> feud = TFUtils.TryLoadDict(feudState, "feud");
		if (feud != null)
		{
			if (curFactionFeud == null)
			{
				curFactionFeud = new FactionFeudData();
			}
			curFactionFeud.LoadFromDict(feud);
		}
		else
		{
			curFactionFeud = null;
		}

		Dictionary<string, object> team = TFUtils.TryLoadDict(feudState, "team");
		if (team != null && team.Count > 0)
		{
			HandleTeamData(team);
		}
		else
		{
			ClearAllianceMatchup();
		}

		Dictionary<string, object> opponent = TFUtils.TryLoadDict(feudState, "opponent_team");
		curOpponentMatchup = (opponent != null && opponent.Count > 0) ? FactionFeudMatchup.FromDict(opponent) : null;
	}

	/// <summary>
	/// Does what the last UnifiedUpdate asked for once its state has been parsed.
	/// </summary>
	public void UnifiedUpdateCallback()
	{
		DisplayFactionFeudScreen(menuRoutingToPerform);
	}

	/// <summary>
	/// Takes the player's current team (a team object) as the alliance matchup. A team that has
	/// been matched is no longer searching.
	/// </summary>
	public void HandleTeamData(Dictionary<string, object> teamData)
	{
		if (teamData == null)
		{
			return;
		}
		curAllianceMatchup = FactionFeudMatchup.FromDict(teamData);
		isPlayerTeamSet = true;
		if (!string.IsNullOrEmpty(TFUtils.LoadString(teamData, "opponent_id", string.Empty)))
		{
			m_Searching = false;
		}
		if (curPendingMatchup != null && curPendingMatchup.teamID == curAllianceMatchup.teamID)
		{
			curPendingMatchup = null;
		}
	}

	/// <summary>
	/// Keeps a finished team of the player's (a team object) among the previous matchups, once.
	/// </summary>
	public void SetPreviousTeams(Dictionary<string, object> teamData)
	{
		if (teamData == null)
		{
			return;
		}
		FactionFeudMatchup matchup = FactionFeudMatchup.FromDict(teamData);
		previousMatchups.RemoveAll(m => m.teamID == matchup.teamID);
		previousMatchups.Add(matchup);
	}

	/// <summary>
	/// Takes the player's teams waiting to be matched (FF_GET_PENDING_TEAM_DATA: team objects under
	/// their IDs); the first of teamIDs with an object is the pending matchup, none clears it.
	/// </summary>
	public void GetPendingTeam(List<string> teamIDs, Dictionary<string, object> responseData)
	{
		curPendingMatchup = null;
		if (teamIDs == null || responseData == null)
		{
			return;
		}
		foreach (string teamID in teamIDs)
		{
			Dictionary<string, object> team = TFUtils.TryLoadDict(responseData, teamID);
			if (team != null)
			{
				curPendingMatchup = FactionFeudMatchup.FromDict(team);
				if (string.IsNullOrEmpty(curPendingMatchup.teamID))
				{
					curPendingMatchup.teamID = teamID;
				}
				return;
			}
		}
	}

	/// <summary>
	/// Takes the player's own feud roster (FF_GET_INDIVIDUAL_ROSTER).
	/// </summary>
	public void UpdatePlayerRoster(Dictionary<string, object> rosterData)
	{
		curPlayerRoster = rosterData;
	}

	/// <summary>
	/// Gives the player an empty roster (when the server has none for them).
	/// </summary>
	public void CreateEmptyRoster()
	{
		curPlayerRoster = new Dictionary<string, object>();
	}

	/// <summary>
	/// Takes the factions' standings in the current feud (GET_FEUD_LEADERBOARD).
	/// </summary>
	public void UpdateLeaderboard(List<object> leaderboard)
	{
		curFactionFeudLeaderBoard = leaderboard ?? new List<object>();
	}

	/// <summary>
	/// Takes the members' standings in the current feud (FF_GET_USER_LEADERBOARD).
	/// </summary>
	public void UpdateUserLeaderboard(List<object> leaderboard)
	{
		curFactionFeudMemberLeaderBoard = leaderboard ?? new List<object>();
	}

	/// <summary>
	/// Shows the members' standings on the feud screens once they have arrived.
	/// </summary>
	public void FactionFeudUserLeaderboardPopulate()
	{
		DisplayFactionFeudScreen(UnifiedUpdateCallbackFlag.RefreshUI);
	}

	public void SetSearching(bool searching)
	{
		m_Searching = searching;
	}

	/// <summary>
	/// Forgets the player's team (and so whether it is searching).
	/// </summary>
	public void ClearAllianceMatchup()
	{
		curAllianceMatchup = null;
		m_Searching = false;
	}

	/// <summary>
	/// Forgets both sides of the current brawl.
	/// </summary>
	public void ClearMatchups()
	{
		ClearAllianceMatchup();
		curOpponentMatchup = null;
	}

	#endregion

	#region Screens

	/// <summary>
	/// Applies the routing the feud data was fetched for (RefreshUI or Routing_FeudHub redraw the
	/// feud screens with the new data) and clears it.
	/// </summary>
	public void DisplayFactionFeudScreen(UnifiedUpdateCallbackFlag flag)
	{
		menuRoutingToPerform = UnifiedUpdateCallbackFlag.None;
		if (flag != UnifiedUpdateCallbackFlag.None)
		{
			DebugRedrawFactionFeudData();
		}
	}

	/// <summary>
	/// Writes the feud data the client holds to the log (for checking what the screens show).
	/// </summary>
	public void DebugRedrawFactionFeudData()
	{
		Debug.Log(string.Format("FactionFeud: feud={0} team={1} opponent={2} pending={3} searching={4}",
			curFactionFeud != null ? curFactionFeud.ID : "none",
			curAllianceMatchup != null ? curAllianceMatchup.teamID : "none",
			curOpponentMatchup != null ? curOpponentMatchup.teamID : "none",
			curPendingMatchup != null ? curPendingMatchup.teamID : "none",
			m_Searching));
	}

	#endregion

	#region Seen animations (kept in the player's save)

	public void LoadBrawlMatchMakeAnim(string brawlId, bool seen)
	{
		m_BrawlMatchMakeAnims[brawlId] = seen;
	}

	public void LoadBrawlEndBrawlAnim(string brawlId, bool seen)
	{
		m_BrawlEndAnims[brawlId] = seen;
	}

	public void LoadFeudEndAnim(string feudId, bool seen)
	{
		m_FeudEndAnims[feudId] = seen;
	}

	public void LoadFeudStartNotification(string feudId, bool seen)
	{
		m_FeudStartNotifications[feudId] = seen;
	}

	#endregion
}
