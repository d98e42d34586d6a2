/*
 * Handles the faction feud replies and broadcasts that reach the multiplayer singleton. Each
 * CommMessageHandler method gets a message type and an enumerator already on the first payload
 * item, gives up when the response error code is negative, then reads payload fields in order by
 * moving the enumerator forward. Most handlers either update FactionFeudManager or start
 * QueueUnifiedUpdateAndRefresh, which waits until IsBlocked() is false and then asks the manager
 * for a unified update. Broadcast handlers compare IDs against the manager's curAllianceMatchup,
 * so only the player's own matchup triggers a refresh; several handlers also unsubscribe from the
 * faction feud chat channel.
 */
using UnityEngine;
using System.Collections;
using System; 
using System.Collections.Generic; 
using System.Linq; 

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// On success this only consumes the team id field and changes no state.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.JOIN_FEUD_MATCHMAKER))]
	protected void ProcessJoinFeudMatchmaker(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		// Every handler in this file treats a negative errorCode as failure, and zero or positive
		// codes go on to payload parsing.
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		// Current is read before MoveNext, so the enumerator must arrive on the first payload
		// item; Convert.ToString turns a null item into an empty string instead of throwing.
		string team_id = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();	// team_id
	}

	/// <summary>
	/// Payload order is team id, opponent id, brawl key, then opponent roster info; only the team
	/// id decides what happens next.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FEUD_MATCH_FOUND))]
	protected void ProcessJoinFeudMatchFound(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		string team_id = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();	// team_id
		string opponent_ID = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();	// opponent_id
		string brawl_key = Convert.ToString(dataEnumerator.Current); dataEnumerator.MoveNext();	// brawl_key
		// This is the last field, so the enumerator is not moved past it.
		string opponent_roster_info = Convert.ToString(dataEnumerator.Current);
		// The check against the current alliance team and the toast and refresh run in
		// QueueFeudMatchFound, which waits until IsBlocked() is false before acting.
		StartCoroutine(QueueFeudMatchFound(team_id));
	}

	[CommMessageHandler((ICMPMessageType.NO_FEUD_MATCH_FOUND))]
	protected void ProcessNoFeudMatchFound(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
		
		// If they're cancelling from the feud, don't schedule an update which will pull them back into the feud
		string team_id = Convert.ToString(dataEnumerator.Current); // team_id
		// Acts only when the reported team is the player's current alliance team; a reply for any
		// other team id, or with no matchup loaded, does nothing.
		if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null &&
			Singleton<FactionFeudManager>.Instance.curAllianceMatchup.teamID == team_id)
		{
			// Leaving the feud chat channel happens before the refresh is queued, and a toast then
			// tells the player they are not in a feud.
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
			// Stopping by name first cancels any waiting QueueUnifiedUpdateAndRefresh that was
			// started by name on this behaviour, so this path leaves a single pending refresh
			// instead of adding another.
			StopCoroutine("QueueUnifiedUpdateAndRefresh");
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
			ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_SEARCHING_NOT_IN_FEUD"), null);
		}

	}

	[CommMessageHandler((ICMPMessageType.JOIN_TEAM))]
	protected void ProcessJoinTeam(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		// The join attempt is closed on the manager before the error check, so it is completed on
		// both success and failure.
		Singleton<FactionFeudManager>.Instance.JoinAttemptComplete();
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			// On failure a refresh is queued to resynchronise, and the error code goes to
			// ProcessPVPMatchStartError with a null second argument.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
			ProcessPVPMatchStartError(response.errorCode, null);
			LogErrorToConsole(response, message);
            return;
		} 
		// The team flag is set only after a successful reply.
		Singleton<FactionFeudManager>.Instance.isPlayerTeamSet = true;
	}

	[CommMessageHandler((ICMPMessageType.LEAVE_TEAM))]
	protected void ProcessLeaveTeam(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		// As with joining, the unjoin attempt completes before the error check; unlike the join
		// path, a failure here does not queue a refresh.
		Singleton<FactionFeudManager>.Instance.UnjoinAttemptComplete();
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			ProcessPVPMatchStartError(response.errorCode, null);
			LogErrorToConsole(response, message);
            return;
		} 
		// Cleared only on success, so a failed leave keeps isPlayerTeamSet as it was.
		Singleton<FactionFeudManager>.Instance.isPlayerTeamSet = false;
	}

	[CommMessageHandler((ICMPMessageType.UPDATE_TEAM))]
	protected void ProcessUpdateTeam(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			return;
		}

		// A refresh is requested only while no alliance matchup is loaded; with a matchup present
		// the reply causes no update.
		if (Singleton<FactionFeudManager>.Instance.curAllianceMatchup == null)
		{
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
		} 
	}

	[CommMessageHandler((ICMPMessageType.GET_CURRENT_TEAM))]
	protected void ProcessGetCurrentTeam(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
	}

	/// <summary>
	/// A successful claim does nothing here; a failed claim queues a refresh so the client's view
	/// of claims is rebuilt from the server.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_CLAIM_OPPONENT))]
	protected void ProcessClaimOpponent(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
            return;
		}
	}

	[CommMessageHandler((ICMPMessageType.FF_CLAIM_OPPONENT_BROADCAST))]
	protected void ProcessClaimOpponentBroadcast(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		// These fields use a direct cast, so a null item gives null and a non-string item throws
		// InvalidCastException.
		string claimed_team_id = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// team_id
		string matchup_id = (string)dataEnumerator.Current;

		// If we have an alliance matchup already for this match, a roster update will follow
		if(Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null &&
			Singleton<FactionFeudManager>.Instance.curAllianceMatchup.brawlID == matchup_id)
		{
			// The broadcast's matchup id is compared with brawlID, not teamID, so claims in any
			// team's view of the same brawl trigger the refresh.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
		}
	}

	/// <summary>
	/// Mirrors ProcessClaimOpponent: success does nothing, and failure logs and queues a refresh.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_RELEASE_OPPONENT))]
	protected void ProcessReleaseOpponent(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
            return;
		}
	}

	/// <summary>
	/// Same payload layout and brawlID match as the claim broadcast.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_RELEASE_OPPONENT_BROADCAST))]
	protected void ProcessReleaseOpponentBroadcast(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		string claimed_team_id = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// team_id
		string matchup_id = (string)dataEnumerator.Current;

		// If we have an alliance matchup already for this match, a roster update will follow
		if(Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null &&
			Singleton<FactionFeudManager>.Instance.curAllianceMatchup.brawlID == matchup_id)
		{
			// Refresh only for the brawl of the current alliance matchup.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
		}
	}

	/// <summary>
	/// Payload order is team id, brawl id, result token, then a scoreboard list.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_MATCH_RESULT_BROADCAST))]
	protected void ProcessFFMatchResultBroadcast(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		string team_id = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// team_id
		string brawl_id = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// brawl_id
		string resutl_token = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// resutl_token
		List<object> scoreboard = (List<object>)dataEnumerator.Current;
		// Each scoreboard entry goes through Convert.ToBoolean: a null entry becomes false, "true"
		// or "false" strings are parsed, and any other string throws FormatException.
		List<bool> team_is_result = scoreboard.ConvertAll(new Converter<object, bool>(Convert.ToBoolean));

		// If we have an alliance matchup already for this match, a roster update will follow
		if(Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null &&
			Singleton<FactionFeudManager>.Instance.curAllianceMatchup.brawlID == brawl_id)
		{
			// Only the brawl id is compared here; the team id from the payload plays no part in
			// the decision.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
		}
	}

	/// <summary>
	/// Sorts the returned team record into active, previous or pending cases by its opponent_id,
	/// team_id and is_active fields.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_GET_TEAM_DATA))]
	protected void ProcessGetFFTeamData(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			// On an error reply the handler falls back to asking for a pending team.
			LogErrorToConsole(response, message);
			if(Singleton<FactionFeudManager>.Instance != null)
			{
				//no active team
				Singleton<FactionFeudManager>.Instance.GetPendingTeamFromServer();
			}
            return;
		}

		Dictionary<string, object > teamDataDict = (Dictionary<string, object >)dataEnumerator.Current;
		// A null or empty dictionary means no active team: the matchup is cleared first, then a
		// pending team is requested.
		if (teamDataDict == null || teamDataDict.Count <= 0)
		{
			if(Singleton<FactionFeudManager>.Instance != null)
			{
				//no active team
				Singleton<FactionFeudManager>.Instance.ClearAllianceMatchup();
				Singleton<FactionFeudManager>.Instance.GetPendingTeamFromServer();
			}
			return;
		}

		// TFUtils defaults give empty strings and false for missing keys, which the branches below
		// treat the same as explicit empty values.
		string opponentID = TFUtils.LoadString(teamDataDict, "opponent_id", string.Empty);
		string teamID = TFUtils.LoadString(teamDataDict, "team_id", string.Empty);
		bool team_is_active = TFUtils.LoadBool(teamDataDict, "is_active", false);

		// The dictionary is non-null by this point, so this test depends on the manager instance.
		if(Singleton<FactionFeudManager>.Instance != null && teamDataDict != null)
		{
			//No Valid Active/Pending
			if((opponentID == null || (opponentID == string.Empty && team_is_active == true)))
			{
				// Example: opponent_id "", is_active true, team_id equal to tempTeamID gives
				// SetSearching(true), HandleTeamData and a chat unsubscribe; this branch does not
				// return, so control continues to the HandleTeamData call at the end and the
				// manager receives the dictionary a second time.
				if (teamID != null && teamID != string.Empty && teamID == Singleton<FactionFeudManager>.Instance.tempTeamID)
				{
					Singleton<FactionFeudManager>.Instance.SetSearching(true);
					Singleton<FactionFeudManager>.Instance.HandleTeamData(teamDataDict);
					// Yoink them out of the chat channel for the war
					Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
				}
			}
			else if(!String.IsNullOrEmpty(opponentID) && !String.IsNullOrEmpty(teamID) && team_is_active == false)
			{
				//Previous Team
				Singleton<FactionFeudManager>.Instance.SetPreviousTeams(teamDataDict);
				// An inactive team that had an opponent is stored as a previous team and is never
				// passed to HandleTeamData.
				return;
			}
			else if(String.IsNullOrEmpty(opponentID) && !String.IsNullOrEmpty(teamID) && team_is_active == false)
			{
				//Pending Team
				FactionFeudController home = Singleton<UIManager>.Instance.TryGetScreen<FactionFeudController>();
				// TryGetScreen can return null when the feud screen is not open, in which case the
				// pending case simply returns.
				if(home != null)
					home.FlagPreviousTeamsComplete();
				// Active teams with an opponent, and cases with an empty team_id while inactive,
				// skip all three branches and reach HandleTeamData below.
				return;
			}
			
			//Current Team Data
			Singleton<FactionFeudManager>.Instance.HandleTeamData(teamDataDict);
		}
		else 
		{
			// Reached only when the manager instance is null, so neither call below runs.
			if(Singleton<FactionFeudManager>.Instance != null)
			{
				//no active team
				Singleton<FactionFeudManager>.Instance.GetPendingTeamFromServer();
				Singleton<FactionFeudManager>.Instance.ClearAllianceMatchup();
			}
			return;
		}
	}

	/// <summary>
	/// Turns the brawl progress dictionary into updates on both current matchups, then shows the
	/// feud screen.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.GET_BRAWL_PROGRESS))]
	protected void ProcessGetBrawlProgress(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		} 
				
		// The payload must be a dictionary; enumerating Keys on null throws
		// NullReferenceException.
		Dictionary<string, object > progressDict = (Dictionary<string, object >)dataEnumerator.Current;

		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Append("SCS: BRAWL PROGRESS");
		// Builds a text dump of every entry: nested dictionaries list their keys on separate
		// lines, other values use ToString, and null entries print null.
		foreach(string modeKey in progressDict.Keys)
		{
			sb.Append("\n\"").Append(modeKey).Append("\" :  ");
			if(progressDict[modeKey] != null)
			{
				// The exact type test means only a plain Dictionary<string, object> is expanded;
				// any other value type goes to ToString.
				if(progressDict[modeKey].GetType() == typeof(Dictionary<string, object>))
				{
					Dictionary<string, object > singleProgress = TFUtils.LoadDict(progressDict, modeKey);
					foreach (string trackKey in singleProgress.Keys)
					{
						sb.Append("\n>> \"").Append(trackKey).Append("\" : ").Append(singleProgress[trackKey]);
					}
				}
				else
				{
					sb.Append(progressDict[modeKey].ToString());
				}
			}
			else
			{
				sb.Append("null");
			}
		}
		
		// -1 marks a missing start time.
		long start_ts = -1;
		if (progressDict.ContainsKey("start_ts"))
		{
			start_ts = TFUtils.LoadLong(progressDict, "start_ts");
		}

		// Without a start_ts the handler returns before updating any matchup or showing the
		// screen.
		if (start_ts <= -1)
			return;

		

		if(Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
		{
			// The second argument is false for the player's alliance and true for the opponent, so
			// the two sides read the same dictionary differently.
			Singleton<FactionFeudManager>.Instance.curAllianceMatchup.UpdateMatchupProgress(progressDict, false);
			if (start_ts != -1) 
			{
				Singleton<FactionFeudManager>.Instance.curAllianceMatchup.SetBrawlStartTime(start_ts);
			}
		}
		
		// The opponent matchup is updated independently, so either side can be missing without
		// stopping the other.
		if(Singleton<FactionFeudManager>.Instance.curOpponentMatchup != null)
		{
			Singleton<FactionFeudManager>.Instance.curOpponentMatchup.UpdateMatchupProgress(progressDict, true);
			if (start_ts != -1)
			{
				Singleton<FactionFeudManager>.Instance.curOpponentMatchup.SetBrawlStartTime(start_ts);
			}
		}

		// The screen is shown with whatever routing the manager has stored in
		// menuRoutingToPerform.
		Singleton<FactionFeudManager>.Instance.DisplayFactionFeudScreen(Singleton<FactionFeudManager>.Instance.menuRoutingToPerform);
		Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
	}

	/// <summary>
	/// Any end-match broadcast causes a refresh while an alliance matchup exists; the team id is
	/// read but not compared.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_END_MATCH_BROADCAST))]
	protected void ProcessEndFeudMatch(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		} 
		string team_id = (string)dataEnumerator.Current;	// team_id
				
		if(Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null)
		{
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
		}
	}

	/// <summary>
	/// A successful end-brawl reply needs no handling here, and a failure is only logged.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_END_BRAWL))]
	protected void ProcessEndBrawl(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
	}

	/// <summary>
	/// Payload order is team id, then match id.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_END_BRAWL_BROADCAST))]
	protected void ProcessEndBrawlBroadcast(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
		
		string teamID = (string)dataEnumerator.Current; dataEnumerator.MoveNext();	// team_id
		string matchupID = (string)dataEnumerator.Current; // match_id
				
		FactionFeudMatchup matchup = Singleton<FactionFeudManager>.Instance.curAllianceMatchup;
		
		//Make sure that I'm in the team, toast message it
		if(matchup != null)
		{
			// The toast depends only on the player being a member of the current matchup; the loop
			// stops at the first match, so it shows once.
			foreach(FactionFeudMember member in matchup.members)
			{
				if(member != null && member.ID != null && member.ID == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID)
				{
					ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_BRAWL_ENDED"), null);
					break;
				}
			}
			
			// Refreshing and leaving the chat channel need both the team id and the brawl id to
			// match the current matchup.
			if(matchup.teamID == teamID && matchup.brawlID == matchupID)
			{
				StartCoroutine("QueueUnifiedUpdateAndRefresh");
				//Yoink them out of the chat channel for the war
				Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
			}
		}
	}
	/// <summary>
	/// A failed reply is not logged; it resets the manager to cleared matchups with an empty
	/// roster.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_GET_INDIVIDUAL_ROSTER))]
	protected void ProcessGetIndividualRoster(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			if (Singleton<FactionFeudManager>.Instance != null)
			{
				Singleton<FactionFeudManager>.Instance.ClearMatchups();
				Singleton<FactionFeudManager>.Instance.CreateEmptyRoster();
			}
            return;
		}
		
		// A null roster dictionary gets the same reset as an error reply.
		Dictionary<string, object > personalData = (Dictionary<string, object>)dataEnumerator.Current;
		if(Singleton<FactionFeudManager>.Instance != null && personalData != null)
		{
			Singleton<FactionFeudManager>.Instance.UpdatePlayerRoster(personalData);			
		}
		else if(Singleton<FactionFeudManager>.Instance != null) 
		{
			Singleton<FactionFeudManager>.Instance.ClearMatchups();
			Singleton<FactionFeudManager>.Instance.CreateEmptyRoster();
		}

		// The redraw runs after either branch, outside the manager null checks above.
		Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
	}

	/// <summary>
	/// Errors return without logging, and the feud board is updated first before
	/// GetFactionFeudUserLeaderboard is called, so the user board follows it.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.GET_FEUD_LEADERBOARD))]
	protected void ProcessGetFactionFeudLeaderboard(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			return;
		}

		// A null list skips both calls without any other effect.
		List<object> feudData = (List<object>)dataEnumerator.Current;
		
		 if (Singleton<FactionFeudManager>.Instance != null && feudData != null)		
		{
			Singleton<FactionFeudManager>.Instance.UpdateLeaderboard(feudData);
			Singleton<FactionFeudManager>.Instance.GetFactionFeudUserLeaderboard();
		}
	}

	/// <summary>
	/// A successful reply stores the user rows, fills the leaderboard view, then redraws the debug
	/// data.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_GET_USER_LEADERBOARD))]
	protected void ProcessGetFactionFeudUserLeaderboard(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			return;
		}

		List<object> userData = (List<object>)dataEnumerator.Current;
		
		if(Singleton<FactionFeudManager>.Instance != null && userData != null)		
		{
			Singleton<FactionFeudManager>.Instance.UpdateUserLeaderboard(userData);
			Singleton<FactionFeudManager>.Instance.FactionFeudUserLeaderboardPopulate();
			Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
		}
	}

	/// <summary>
	/// The reply is keyed by team id; the keys and the full dictionary are both passed to
	/// GetPendingTeam.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_GET_PENDING_TEAM_DATA))]
	protected void ProcessGetPendingTeamData(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		Dictionary<string, object > responseData = (Dictionary<string, object >)dataEnumerator.Current;
		if(Singleton<FactionFeudManager>.Instance != null && responseData != null)
		{
			// The list follows the dictionary's enumeration order.
			List<string> teamIDs = responseData.Keys.ToList<string>();
			Singleton<FactionFeudManager>.Instance.GetPendingTeam(teamIDs, responseData);
			
			// A player with pending teams is removed from the feud chat channel.
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
		}
		
		Singleton<FactionFeudManager>.Instance.DebugRedrawFactionFeudData();
	}

	/// <summary>
	/// Payload order is team id, then opponent id.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.TEAM_JOINED_MATCHMAKER))]
	protected void ProcessTeamJoinedMatchmaker(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		string team_id = (string)dataEnumerator.Current;	// team_id
		dataEnumerator.MoveNext();	
		string opponentID = (string)dataEnumerator.Current;	// opponent_id

		// The team-full toast is shown for any team id, before the coroutine checks whether the
		// team is the player's.
		ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_TEAM_FULL"), null);
		
		// The coroutine compares the team's id with the current matchup's teamID, so the refresh
		// happens only for the player's own team.
		StartCoroutine(QueueJoinedMatchmaker(team_id));
	}
	/// <summary>
	/// Applies each trainer record from the reply to the player's resources.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.UPDATE_TRAINERS))]
	protected void ProcessUpdateTrainers(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{ 
			LogErrorToConsole(response, message);
            return;
		} 

		// Every entry is cast to a dictionary, so a non-dictionary entry throws
		// InvalidCastException and stops the loop.
		List<object> trainers = (List<object>)dataEnumerator.Current;

		foreach(object trainer in trainers)
		{
			// UpdatePvPData runs once for each record whose update returns true, so a reply with
			// several changed trainers runs it several times.
			if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler((Dictionary<string, object >)trainer)) 
			{
				Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData();
			}
		}
	}


	/// <summary>
	/// The state is parsed into the manager first, and the callback runs only after that.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.FF_GET_FEUD_STATE))]
	protected void ProcessGetFeudState(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{ 
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}

		Dictionary<string, object> feudState = (Dictionary<string, object>)dataEnumerator.Current;
		Singleton<FactionFeudManager>.Instance.ParseUnifiedUpdate(feudState);
		Singleton<FactionFeudManager>.Instance.UnifiedUpdateCallback();
	}

	#region Queued Methods
	/// <summary>
	/// Exits at once unless the faction home or feud screen is open, then checks IsBlocked() once
	/// per frame and requests a unified update with RefreshUI.
	/// </summary>
	public IEnumerator QueueUnifiedUpdateAndRefresh()
	{
		FactionHomeController factionHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
		FactionFeudController feudHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionFeudController>();
		
		if (factionHomeScreen == null && feudHomeScreen == null)
			yield break;
		
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			yield return null;
		
		Singleton<FactionFeudManager>.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.RefreshUI);
	}
	
	/// <summary>
	/// Same screen gate and wait as QueueUnifiedUpdateAndRefresh, but the caller chooses the
	/// callback flag.
	/// </summary>
	public IEnumerator QueueUnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag flag)
	{
		FactionHomeController factionHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
		FactionFeudController feudHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionFeudController>();
		
		if (factionHomeScreen == null && feudHomeScreen == null)
			yield break;
		
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			yield return null;
		
		Singleton<FactionFeudManager>.Instance.UnifiedUpdate(flag);
	}
	
	/// <summary>
	/// Has no screen check, so it waits and updates even when no faction screen is open, using the
	/// None flag.
	/// </summary>
	public IEnumerator QueueUnifiedUpdateAfterBattle()
	{
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			yield return null;
		
		Singleton<FactionFeudManager>.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.None);
	}
	
	/// <summary>
	/// The team check runs before waiting; after IsBlocked() clears, the members of
	/// curAllianceMatchup are read again at that later time.
	/// </summary>
	public IEnumerator QueueFeudMatchFound(string team_id)
	{
		if (team_id != null && Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null && Singleton<FactionFeudManager>.Instance.curAllianceMatchup.teamID == team_id)
		{
			while (Singleton<ICMultiplayer>.Instance.IsBlocked())
				yield return null;
			
			// Analytics are sent only when a current feud with a non-null Name is loaded.
			if (Singleton<FactionFeudManager>.Instance.curFactionFeud != null && Singleton<FactionFeudManager>.Instance.curFactionFeud.Name != null)
			{
				Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataJoinedWar();
			}
			
			foreach(FactionFeudMember member in Singleton<FactionFeudManager>.Instance.curAllianceMatchup.members)
			{
				if(member != null && member.ID != null && member.ID == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID)
				{
					ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FF_MSG_MATCH_FOUND"), null);
					break;
				}
			}
			
			// The refresh is started by name and applies its own screen check, so no update
			// happens if both faction screens have closed.
			StartCoroutine("QueueUnifiedUpdateAndRefresh");
			//Yoink them out of the chat channel for the war
			Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.FACTION_FEUD).Unsubscribe();
		}
	}
	
	/// <summary>
	/// Unlike QueueFeudMatchFound, the team id is compared only after the wait, against whatever
	/// matchup is loaded at that point.
	/// </summary>
	public IEnumerator QueueJoinedMatchmaker(string team_id)
	{
		FactionHomeController factionHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>();
		FactionFeudController feudHomeScreen = Singleton<UIManager>.Instance.TryGetScreen<FactionFeudController>();
		
		if (factionHomeScreen == null && feudHomeScreen == null)
			yield break;
		
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			yield return null;
		
		if (team_id != null && Singleton<FactionFeudManager>.Instance.curAllianceMatchup != null && Singleton<FactionFeudManager>.Instance.curAllianceMatchup.teamID == team_id)
		{			
			Singleton<FactionFeudManager>.Instance.UnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.RefreshUI); 
		}
	}
	#endregion	

	/// <summary>
	/// Skin set, add and remove replies only log failures; success needs no handling here.
	/// </summary>
	[CommMessageHandler((ICMPMessageType.SET_SKIN))]
	protected void ProcessSetSkin(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
	}

	[CommMessageHandler((ICMPMessageType.ADD_SKINS))]
	protected void ProcessAddSkins(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
	}

	[CommMessageHandler((ICMPMessageType.REMOVE_SKINS))]
	protected void ProcessRemoveSkins(ICMPMessageType message, System.Collections.Generic.List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
		{
			LogErrorToConsole(response, message);
            return;
		}
	}

 
	/// <summary>
	/// These events are declared here for other parts of ICMultiplayer to raise (the alliance
	/// handlers raise onProcessPlayerAlliance through bca); none of the handlers in this file raises them.
	/// </summary>
	public event Action<ICMultiplayer.AllianceProcessResult> onProcessPlayerAlliance
	{
		// Subscribers are stored in bca, so raising the event means invoking that delegate.
		add { bca += value; }
		remove { bca -= value; }
	}
	public event Action onProcessUpdateAllianceData;
	public event Action<AllianceUserData, int> onProcessSetMemberRank;
}
