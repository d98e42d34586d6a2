using System;
using System.Collections.Generic;
using Multiplayer;
using UnityEngine;

/// <summary>
/// The client's view of the faction feud (the war between factions): the current feud (and the
/// one before it) and where it stands, the player's team and the team it is matched against (and
/// both sides of the last brawl), the player's feud roster, the leaderboards, and which feud
/// animations the player has already seen. The server's feud messages (ICMultiplayer) feed it;
/// UnifiedUpdate asks the server for the whole feud state at once.
/// </summary>
public class FactionFeudManager : Singleton<FactionFeudManager>
{
	/// <summary>
	/// Where the feud stands for the player: no feud known, announced but not started, running,
	/// running with the player's team matched against an opponent, or over with its results
	/// available.
	/// </summary>
	public enum State
	{
		None,
		Upcoming,
		Active,
		Brawling,
		Available
	}

	/// <summary>
	/// The tutorial blocks played on the faction home screen before and once the feud starts.
	/// </summary>
	public const string FEUD_PREP_TUTORIAL_BLOCK = "FactionFeudPrep";
	public const string FEUD_OPEN_TUTORIAL_BLOCK = "FactionFeudOpen";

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

	/// <summary>
	/// The feud's fights are played in the battle scene, so the manager outlives scene loads.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		KeepOnlyFirst();
	}

	/// <summary>
	/// Another name of Instance.
	/// </summary>
	public static FactionFeudManager INST
	{
		get { return Instance; }
	}

	public FactionFeudData curFactionFeud;

	/// <summary>
	/// The feud before the current one (or the one just ended), for its results; null without one.
	/// </summary>
	public FactionFeudData prevFactionFeud;

	/// <summary>
	/// Both sides of the player's last brawl, kept once it has ended.
	/// </summary>
	public FactionFeudMatchup prevAllianceMatchup;
	public FactionFeudMatchup prevOpponentMatchup;

	/// <summary>
	/// The war score the player's faction has earned in the current feud.
	/// </summary>
	public int warScoreFaction;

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
	/// The player's own feud roster: the player as a feud member, with the wrestlers they fight
	/// with slot by slot (the player's own WrestlerItems).
	/// </summary>
	public FactionFeudMember curPlayerRoster;

	/// <summary>
	/// The factions' standings in the current feud, best first, and the standings of the player's
	/// faction's members; null until the server has sent them.
	/// </summary>
	public List<FactionFeudLeaderboardEntryData> curFactionFeudLeaderBoard;
	public List<FactionFeudLeaderboardMemberEntryData> curFactionFeudMemberLeaderBoard;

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

	/// <summary>
	/// Where the feud stands now (see State): Upcoming before the current feud's start, Available
	/// from its end (or when only a previous feud is known), Brawling while the player's team has
	/// an opponent, else Active.
	/// </summary>
	public State curState
	{
		get
		{
			if (curFactionFeud == null)
			{
				return prevFactionFeud != null ? State.Available : State.None;
			}
			DateTime now = TFUtils.ServerTimeUtc;
			if (now < curFactionFeud.startTime)
			{
				return State.Upcoming;
			}
			if (now >= curFactionFeud.endTime)
			{
				return State.Available;
			}
			if (curAllianceMatchup != null && curOpponentMatchup != null)
			{
				return State.Brawling;
			}
			return State.Active;
		}
	}

	/// <summary>
	/// Seconds left to fight in the current feud (until its end); 0 without a feud or once it ended.
	/// </summary>
	public double warTimeLeftInFeud
	{
		get
		{
			if (curFactionFeud == null)
			{
				return 0.0;
			}
			return Math.Max(0.0, (curFactionFeud.endTime - TFUtils.ServerTimeUtc).TotalSeconds);
		}
	}

	/// <summary>
	/// warTimeLeftInFeud as the countdown text the feud screens show.
	/// </summary>
	public string warTimeLeftInFeudInString
	{
		get { return PlayerInfoScript.BuildSeasonDaysString((int)warTimeLeftInFeud); }
	}

	/// <summary>
	/// The leaderboard entry of the player's faction, or null when it is not on the board.
	/// </summary>
	public FactionFeudLeaderboardEntryData curFactionFeudLeaderboardUserEntry
	{
		get
		{
			int index = FindMyFactionEntryIndex();
			return index >= 0 ? curFactionFeudLeaderBoard[index] : null;
		}
	}

	/// <summary>
	/// The player's faction's place on the feud leaderboard (1 is first): the entry's rank, or its
	/// place in the list when the entry has none; -1 when the faction is not on the board.
	/// </summary>
	public int GetMyFactionRank()
	{
		int index = FindMyFactionEntryIndex();
		if (index < 0)
		{
			return -1;
		}
		int rank = curFactionFeudLeaderBoard[index].rank;
		return rank > 0 ? rank : index + 1;
	}

	private int FindMyFactionEntryIndex()
	{
		AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		if (curFactionFeudLeaderBoard == null || alliance == null || !alliance.hasRealAllianceName())
		{
			return -1;
		}
		for (int i = 0; i < curFactionFeudLeaderBoard.Count; i++)
		{
			FactionFeudLeaderboardEntryData entry = curFactionFeudLeaderBoard[i];
			if (entry != null && entry.name == alliance.Name)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// The routing a feud button names ("Routing_FeudHub", "RefreshUI" or "None", in any case); an
	/// empty or unknown name goes to the feud hub.
	/// </summary>
	public UnifiedUpdateCallbackFlag ConvertRoutingStringToFlag(string routing)
	{
		if (!string.IsNullOrEmpty(routing))
		{
			foreach (UnifiedUpdateCallbackFlag flag in Enum.GetValues(typeof(UnifiedUpdateCallbackFlag)))
			{
				if (string.Equals(flag.ToString(), routing.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return flag;
				}
			}
		}
		return UnifiedUpdateCallbackFlag.Routing_FeudHub;
	}

	/// <summary>
	/// Plays the feud preparation tutorial (before the feud starts) unless it is done or another
	/// tutorial is playing.
	/// </summary>
	public void StartFactionFeudPrepTutorial()
	{
		StartTutorialBlock(FEUD_PREP_TUTORIAL_BLOCK);
	}

	/// <summary>
	/// Plays the tutorial for a running feud unless it is done or another tutorial is playing.
	/// </summary>
	public void StartFactionFeudOpenTutorial()
	{
		StartTutorialBlock(FEUD_OPEN_TUTORIAL_BLOCK);
	}

	private static void StartTutorialBlock(string blockId)
	{
		TutorialController tutorial = Singleton<TutorialController>.Instance;
		if (!tutorial.IsBlockComplete(blockId) && !tutorial.IsAnyTutorialActive())
		{
			tutorial.StartTutorialBlock(blockId);
		}
	}

	#region Server requests

	/// <summary>
	/// Asks the server for the whole feud state (FF_GET_FEUD_STATE); flag says what to do with the
	/// screens when it arrives. A trip to the feud hub asked for is kept until a state arrives.
	/// </summary>
	public void UnifiedUpdate(UnifiedUpdateCallbackFlag flag)
	{
		if (menuRoutingToPerform != UnifiedUpdateCallbackFlag.Routing_FeudHub)
		{
			menuRoutingToPerform = flag;
		}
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

	/// <summary>
	/// Asks for the factions' standings in the current feud (GET_FEUD_LEADERBOARD), which then
	/// asks for the members' standings.
	/// </summary>
	public void GetFactionFeudLeaderboard()
	{
		string feudId = curFactionFeud != null ? curFactionFeud.ID : null;
		Multiplayer.Multiplayer.GetFeudLeaderboard(Singleton<SessionManager>.Instance.theSession, feudId, null).Execute();
	}

	/// <summary>
	/// The player's wrestlers a feud team fights with: as many as the feud's slots hold (one at
	/// least), the most talented uninjured first.
	/// </summary>
	public List<WrestlerItem> GetFeudRoster()
	{
		int places = 0;
		if (curFactionFeud != null)
		{
			foreach (FightCardSlotTemplateData slot in curFactionFeud.slots)
			{
				places += slot.SlotCount;
			}
		}
		List<WrestlerItem> roster = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.FindAll(w => w != null && w.Form != null && !w.IsInjured());
		roster.Sort((a, b) => b.Talent.CompareTo(a.Talent));
		return roster.GetRange(0, Math.Min(roster.Count, Math.Max(1, places)));
	}

	/// <summary>
	/// Joins the player's faction's team with the feud roster (JOIN_TEAM); one attempt at a time.
	/// </summary>
	public void JoinTeam()
	{
		if (m_JoinAttemptPending)
		{
			return;
		}
		m_JoinAttemptPending = true;
		string[] wrestlerIds = GetFeudRoster().ConvertAll(w => w.Form.ID).ToArray();
		SendAndRefresh(ICMPMessageType.JOIN_TEAM, Multiplayer.Multiplayer.JoinFeudTeam(Singleton<SessionManager>.Instance.theSession, wrestlerIds));
	}

	/// <summary>
	/// Leaves the team before it searches (LEAVE_TEAM); one attempt at a time.
	/// </summary>
	public void LeaveTeam()
	{
		if (m_UnjoinAttemptPending)
		{
			return;
		}
		m_UnjoinAttemptPending = true;
		SendAndRefresh(ICMPMessageType.LEAVE_TEAM, Multiplayer.Multiplayer.LeaveFeudTeam(Singleton<SessionManager>.Instance.theSession));
	}

	/// <summary>
	/// Sends the player's team to find an opponent (JOIN_FEUD_MATCHMAKER).
	/// </summary>
	public void FindOpponent()
	{
		if (curAllianceMatchup == null)
		{
			return;
		}
		SendAndRefresh(ICMPMessageType.JOIN_FEUD_MATCHMAKER, Multiplayer.Multiplayer.JoinFeudMatchmaker(Singleton<SessionManager>.Instance.theSession));
	}

	/// <summary>
	/// Claims the opponent member (FF_CLAIM_OPPONENT), unless the player holds the claim already;
	/// done gets whether the player holds it, and a refusal is shown.
	/// </summary>
	public void ClaimOpponent(FactionFeudMember member, Action<bool> done)
	{
		string playerId = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
		if (member.claimedByID == playerId)
		{
			done(true);
			return;
		}
		TFServerOp op = Multiplayer.Multiplayer.ClaimFeudOpponent(Singleton<SessionManager>.Instance.theSession, member.ID);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.FF_CLAIM_OPPONENT, delegate(ICMPMessageType type)
		{
			int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(type).errorCode;
			if (errorCode < 0)
			{
				Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!OPPONENT_UNAVAILABLE_TITLE"),
					string.Format(LORNETIALocalization.Get("!!SERVER_RESPONSE"), ICMultiplayer.TranslateErrorCode(errorCode)));
			}
			else
			{
				member.claimedByID = playerId;
			}
			done(errorCode >= 0);
			return true;
		}, op);
		op.Execute();
	}

	/// <summary>
	/// Lets the player's claim go (FF_RELEASE_OPPONENT) and redraws the screens.
	/// </summary>
	public void ReleaseOpponent()
	{
		SendAndRefresh(ICMPMessageType.FF_RELEASE_OPPONENT, Multiplayer.Multiplayer.ReleaseFeudOpponent(Singleton<SessionManager>.Instance.theSession));
	}

	/// <summary>
	/// Sends the op with the screen blocked until its reply; a reply that is not a refusal asks
	/// for the feud state to redraw the screens (the handlers refresh after a refusal).
	/// </summary>
	private void SendAndRefresh(ICMPMessageType type, TFServerOp op)
	{
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(type, delegate(ICMPMessageType message)
		{
			if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode >= 0)
			{
				UnifiedUpdate(UnifiedUpdateCallbackFlag.RefreshUI);
			}
			return true;
		}, op);
		op.Execute();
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
	/// Takes the feud state (FF_GET_FEUD_STATE): "feud" (the feud object), "prev_feud" (the one
	/// before), "team" (the player's team), "opponent_team" (the team it fights), "prev_team" and
	/// "prev_opponent_team" (the sides of the player's last brawl), "faction_war_score" (the
	/// faction's score in the feud) and "leaderboard" (the factions' standings). A missing team
	/// clears that side; a feud or a matched brawl that has gone is kept as the previous one.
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
			if (curFactionFeud != null)
			{
				prevFactionFeud = curFactionFeud;
			}
			curFactionFeud = null;
		}

		Dictionary<string, object> prevFeud = TFUtils.TryLoadDict(feudState, "prev_feud");
		if (prevFeud != null)
		{
			prevFactionFeud = new FactionFeudData();
			prevFactionFeud.LoadFromDict(prevFeud);
		}

		FactionFeudMatchup oldAlliance = curAllianceMatchup;
		FactionFeudMatchup oldOpponent = curOpponentMatchup;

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

		// A brawl the player's team fought that is no longer the current one has ended.
		if (oldAlliance != null && oldOpponent != null &&
			(curAllianceMatchup == null || curAllianceMatchup.brawlID != oldAlliance.brawlID))
		{
			prevAllianceMatchup = oldAlliance;
			prevOpponentMatchup = oldOpponent;
		}

		Dictionary<string, object> prevTeam = TFUtils.TryLoadDict(feudState, "prev_team");
		if (prevTeam != null && prevTeam.Count > 0)
		{
			prevAllianceMatchup = FactionFeudMatchup.FromDict(prevTeam);
		}
		Dictionary<string, object> prevOpponent = TFUtils.TryLoadDict(feudState, "prev_opponent_team");
		if (prevOpponent != null && prevOpponent.Count > 0)
		{
			prevOpponentMatchup = FactionFeudMatchup.FromDict(prevOpponent);
		}

		warScoreFaction = TFUtils.LoadInt(feudState, "faction_war_score", warScoreFaction);

		List<object> leaderboard = TFUtils.LoadList<object>(feudState, "leaderboard");
		if (leaderboard != null)
		{
			UpdateLeaderboard(leaderboard);
		}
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
		prevAllianceMatchup = matchup;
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
	/// Takes the player's own feud roster (FF_GET_INDIVIDUAL_ROSTER): a member object for the
	/// player, whose wrestlers are the player's own.
	/// </summary>
	public void UpdatePlayerRoster(Dictionary<string, object> rosterData)
	{
		Dictionary<string, object> roster = new Dictionary<string, object>(rosterData);
		if (!roster.ContainsKey("user_id"))
		{
			roster["user_id"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
		}
		if (!roster.ContainsKey("name"))
		{
			roster["name"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name;
		}
		curPlayerRoster = FactionFeudMember.FromDict(roster);
	}

	/// <summary>
	/// Gives the player an empty roster (when the server has none for them).
	/// </summary>
	public void CreateEmptyRoster()
	{
		Dictionary<string, object> roster = new Dictionary<string, object>();
		roster["user_id"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
		roster["name"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name;
		curPlayerRoster = FactionFeudMember.FromDict(roster);
	}

	/// <summary>
	/// Takes the factions' standings in the current feud (GET_FEUD_LEADERBOARD): one object per
	/// faction, best first.
	/// </summary>
	public void UpdateLeaderboard(List<object> leaderboard)
	{
		curFactionFeudLeaderBoard = new List<FactionFeudLeaderboardEntryData>();
		if (leaderboard == null)
		{
			return;
		}
		foreach (object entry in leaderboard)
		{
			Dictionary<string, object> entryDict = entry as Dictionary<string, object>;
			if (entryDict != null)
			{
				curFactionFeudLeaderBoard.Add(new FactionFeudLeaderboardEntryData(entryDict));
			}
		}
	}

	/// <summary>
	/// Takes the standings of the player's faction's members in the current feud
	/// (FF_GET_USER_LEADERBOARD): one object per member.
	/// </summary>
	public void UpdateUserLeaderboard(List<object> leaderboard)
	{
		curFactionFeudMemberLeaderBoard = new List<FactionFeudLeaderboardMemberEntryData>();
		if (leaderboard == null)
		{
			return;
		}
		foreach (object entry in leaderboard)
		{
			Dictionary<string, object> entryDict = entry as Dictionary<string, object>;
			if (entryDict != null)
			{
				curFactionFeudMemberLeaderBoard.Add(new FactionFeudLeaderboardMemberEntryData(entryDict));
			}
		}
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
	/// Applies the routing the feud data was fetched for and clears it: Routing_FeudHub opens the
	/// feud hub (or redraws it when it is open), RefreshUI redraws the open feud screens.
	/// </summary>
	public void DisplayFactionFeudScreen(UnifiedUpdateCallbackFlag flag)
	{
		menuRoutingToPerform = UnifiedUpdateCallbackFlag.None;
		if (flag == UnifiedUpdateCallbackFlag.None)
		{
			return;
		}
		DebugRedrawFactionFeudData();

		UIManager ui = Singleton<UIManager>.Instance;
		FactionFeudController hub = ui.TryGetScreen<FactionFeudController>();
		if (flag == UnifiedUpdateCallbackFlag.Routing_FeudHub && hub == null)
		{
			ui.QueuePush(FactionFeudController.prefabName);
		}
		else if (hub != null)
		{
			hub.RedrawFactionFeudData();
		}

		FactionFeudLeaderboardController leaderboard = ui.TryGetScreen<FactionFeudLeaderboardController>();
		if (leaderboard != null)
		{
			leaderboard.RedrawFactionFeudData();
		}

		// The faction home shows its tray once a feud is known (as its own redraw does).
		FactionHomeController home = ui.TryGetScreen<FactionHomeController>();
		if (home != null && home.FactionFeudTray != null)
		{
			home.FactionFeudTray.gameObject.SetActive(curFactionFeud != null || prevFactionFeud != null);
			if (home.FactionFeudTray.gameObject.activeInHierarchy)
			{
				home.FactionFeudTray.Populate(false, false);
			}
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

	/// <summary>
	/// The seen flags by id, under the save keys WPPlayerData.LoadFromDict reads them from.
	/// </summary>
	public Dictionary<string, Dictionary<string, bool>> SeenFlagsBySaveKey()
	{
		Dictionary<string, Dictionary<string, bool>> flags = new Dictionary<string, Dictionary<string, bool>>();
		flags["FactionFeudBrawlAnims"] = m_BrawlMatchMakeAnims;
		flags["FactionFeudBrawlEndAnims"] = m_BrawlEndAnims;
		flags["FactionFeudFeudEndAnims"] = m_FeudEndAnims;
		flags["FactionFeudFeudStartNotification"] = m_FeudStartNotifications;
		return flags;
	}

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

	/// <summary>
	/// Notes that the "opponent found" animation of this brawl has been shown.
	/// </summary>
	public void ShowBrawlMatchMakeAnim(string brawlId)
	{
		m_BrawlMatchMakeAnims[brawlId] = true;
	}

	/// <summary>
	/// Notes that the end animation of this brawl has been shown.
	/// </summary>
	public void ShowEndBrawlAnim(string brawlId)
	{
		m_BrawlEndAnims[brawlId] = true;
	}

	/// <summary>
	/// Notes that the end animation of this feud has been shown.
	/// </summary>
	public void ShowFeudEndAnim(string feudId)
	{
		m_FeudEndAnims[feudId] = true;
	}

	public bool HasSeenBrawlMatchMakeAnim(string brawlId)
	{
		return HasSeen(m_BrawlMatchMakeAnims, brawlId);
	}

	public bool HasSeenEndBrawlAnim(string brawlId)
	{
		return HasSeen(m_BrawlEndAnims, brawlId);
	}

	public bool HasSeenFeudEndAnim(string feudId)
	{
		return HasSeen(m_FeudEndAnims, feudId);
	}

	private static bool HasSeen(Dictionary<string, bool> seen, string id)
	{
		bool value;
		return !string.IsNullOrEmpty(id) && seen.TryGetValue(id, out value) && value;
	}

	#endregion
}
