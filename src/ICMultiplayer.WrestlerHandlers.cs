/*
 * Turns server responses for player-versus-player, wrestler, inventory and notification messages
 * into client state. Each handler tagged with CommMessageHandler gets its response through
 * GetMessageResponse. A negative error code is reported through LogErrorToConsole, except in the
 * PvP and notification handlers, which skip it; otherwise the handler reads its payload from the
 * enumerator's current element, and some advance once to take an analytics transaction. Wrestler
 * changes go to the save data's resources object, and the multiplayer PvP data is refreshed once
 * when any change reports a ready PvP wrestler. Notifications are fetched with the stored
 * timestamps, built through a lazily filled factory table, merged into a shared list and
 * acknowledged in batches by a coroutine guarded by a flag.
 */
using Multiplayer;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using MiniJSON;


public partial class ICMultiplayer : Singleton<ICMultiplayer> {

	
	#region Common_Implmentation
	
	/// <summary>
	/// Builds an opponent from a decoded server dictionary and returns null for an empty dictionary
	/// or an empty loadout string. Required keys are read with the dictionary indexer, so a missing
	/// user_id, elo, elos_expected or similar key throws rather than yielding a default.
	/// </summary>
	WPOpponentData ParseOpponentData(Dictionary<string, object> opponentDataRaw)
	{
		// An empty dictionary returns null before any key lookup, so callers must check for null.
		if( opponentDataRaw.Count == 0 )
			return null;

		WPOpponentData theOpponent = new WPOpponentData();

		// Convert handles whatever numeric or string type the JSON decoder produced for each
		// field.
		theOpponent.ID = Convert.ToString(opponentDataRaw["user_id"]);
		theOpponent.playerName = Convert.ToString(opponentDataRaw["player_name"]);
		theOpponent.talent = Convert.ToInt32(opponentDataRaw["talent"]);
		theOpponent.elo = Convert.ToInt32(opponentDataRaw["elo"]);

		// The raw league id is stored directly as the league name, with no lookup.
		string leagueId = Convert.ToString(opponentDataRaw["league_id"]);
		theOpponent.currentLeagueName = leagueId;

		// The expected rank point deltas sit in a nested dictionary and are read from the player's
		// side of the matchup.
		Dictionary<string, object> deltaData = (Dictionary<string, object>)opponentDataRaw["elos_expected"];
		theOpponent.rankpointWinDelta = Convert.ToInt32(deltaData["p1_win_delta"]);
		theOpponent.rankpointLoseDelta = Convert.ToInt32(deltaData["p1_lose_delta"]);

		// wrestler data.
		string wrestlerData = Convert.ToString(opponentDataRaw["loadout"]);
		// This empty check runs after the header fields are parsed, so an opponent with no loadout
		// is dropped entirely.
		if( wrestlerData.Length == 0 )
			return null;

		List<object> jsonWData = null;
		// If deserializing or the cast to a list throws, an empty list is used, which gives an
		// opponent with zero wrestlers rather than an exception.
		try{
			jsonWData = (List<object>)Json.Deserialize(wrestlerData);
		} catch( Exception ) {		// empty loadout data.
			jsonWData = new List<object>();
		}
		
		theOpponent.numWrestlers = jsonWData.Count;
		// The array is sized from the decoded count, so idx below always stays within bounds.
		theOpponent.wrestlerData = new WPOpponentWrestlerData[theOpponent.numWrestlers];
		int idx = 0;
		foreach (object dataObj in jsonWData)
		{
			// Each loadout element must be a dictionary carrying cards and badges lists; trainers
			// is optional.
			Dictionary<string, object> jsonWrestler = (Dictionary<string, object>)dataObj;
			List<object> cards = ((List<object>)jsonWrestler["cards"]);
			List<object> badges = ((List<object>)jsonWrestler["badges"]);
			List<object> trainers = null;

			if (jsonWrestler.ContainsKey("trainers"))
			{
				trainers = ((List<object>)jsonWrestler["trainers"]);
			}
			
			// Skin fields keep these defaults unless the UIManager singleton exists,
			// DevSkin_Active is set and the keys are present.
			String skinVisualID = string.Empty;
			int skinBoostCount = 0;
			
			if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevSkin_Active)
			{
				if (jsonWrestler.ContainsKey("SkinVisualID"))
				{
					skinVisualID = Convert.ToString(jsonWrestler["SkinVisualID"]);
				}
				
				if (jsonWrestler.ContainsKey("SkinBoostCount"))
				{
					skinBoostCount = Convert.ToInt32(jsonWrestler["SkinBoostCount"]);
				}
			}

			WPOpponentWrestlerData opponentWrestler = new WPOpponentWrestlerData();
			
			opponentWrestler.ID = Convert.ToString(jsonWrestler["ID"]);
			opponentWrestler.level = Convert.ToInt32(jsonWrestler["level"]);
			opponentWrestler.cards = ReadOpponentItemsList(cards);
			opponentWrestler.badges = ReadOpponentItemsList(badges);
			// Trainers stay null unless the flag and the list checked below both allow them.
			opponentWrestler.trainers = null;
			
			opponentWrestler.skinVisualID = skinVisualID;
			opponentWrestler.skinBoostCount = skinBoostCount;
			
			// Trainers are only converted when a UIManager exists, DevTrainer_Active is set and
			// the wrestler had a trainers key; each item's ID and level becomes a Trainer.
			if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevTrainer_Active && trainers != null)
			{
                WPOpponentItemInfo[] trainersArr = ReadOpponentItemsList(trainers);
                opponentWrestler.trainers = new Trainer[trainersArr.Length];
                for (int i = 0; i < trainersArr.Length; i++)
                {
                    opponentWrestler.trainers[i] = new Trainer(trainersArr[i].ID, trainersArr[i].level, false, true);
                }			
			}
			
            // StartedRarity is only assigned when the StartStar key exists; if its value cannot be
            // converted it is set to -1. Without the key it keeps the value it was constructed
            // with.
            int startRarity = -1;
			if (jsonWrestler.ContainsKey("StartStar"))
			{
                try
                {
                    startRarity = Convert.ToInt32(jsonWrestler["StartStar"]);
                }
                catch (Exception)
                {
                }
                opponentWrestler.StartedRarity = startRarity;
			}

			theOpponent.wrestlerData[idx] = opponentWrestler;
			idx++;
		}

		// a little soft spot for older versions. trust talent score from server and update if not.
		if( theOpponent.talent < 600 )
		{
			// Recomputes talent by summing each wrestler's Talent from a WrestlerItem built from
			// its data. For example, two wrestlers of 250 and 300 give 550, which replaces a
			// reported 400.
			int actualTalent = theOpponent.wrestlerData.Sum(w => new WrestlerItem(w, 0, false).Talent);
			if( actualTalent != theOpponent.talent ) {
				theOpponent.talent = actualTalent;
			}
		}
		
		return theOpponent;
	}

	/// <summary>
	/// Builds a leaderboard from a payload holding an "lb" list and "my_rank". A null payload or a
	/// null list returns null; a missing "lb" key throws.
	/// </summary>
	WPLeaderboard ParseLeaderboardPayload(Dictionary<string, object> payload)
	{
		if (payload == null) {
			return null;
		}

		List<object> jsonWLbData = (List<object>)payload["lb"];

		if (jsonWLbData == null) {
			return null;
		}

		WPLeaderboard newWPLeaderboard = new WPLeaderboard();

		// my_rank is read with the indexer, so the payload must contain it whenever "lb" is
		// present.
		newWPLeaderboard.myrank = Convert.ToInt32(payload["my_rank"]);

		newWPLeaderboard.leaderboard = new List<WPLeaderboardEntry>();
		foreach (object dataObj in jsonWLbData)
		{
			// The cast sits outside the try, so a list element that is not a dictionary still
			// throws.
			var elemData = (Dictionary<string, object>)dataObj;
			// An entry whose fields are missing or fail conversion is skipped silently, so the
			// result may hold fewer entries than the server sent.
			try
			{
				WPLeaderboardEntry leaderboardEntry = new WPLeaderboardEntry();
				leaderboardEntry.playername = Convert.ToString(elemData["name"]);
				leaderboardEntry.rank = Convert.ToInt32(elemData["rank"]);
				leaderboardEntry.rankpoint = Convert.ToInt32(elemData["elo"]);
				leaderboardEntry.currentleague = Convert.ToString(elemData["league"]);
				object alliancename;
				// alliance_name is optional; without it the entry's alliancename keeps its
				// constructed value.
				if (elemData.TryGetValue("alliance_name", out alliancename))
					leaderboardEntry.alliancename = Convert.ToString(alliancename);

				newWPLeaderboard.leaderboard.Add(leaderboardEntry);
			}
			catch (Exception)
			{
			}
		}

		return newWPLeaderboard;
	}

	
	#endregion

	#region Callback_Handlers
	/// <summary>
	/// Stores the player's tournament data in the static lastTournamentPlayerData, or clears it on
	/// an error response. It invokes bbs on both paths.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_PVP)]
	protected void ProcessGetPVP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// This handler looks up its response by the fixed GET_PVP type rather than by the message
		// argument, and it does not log errors.
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.GET_PVP);
		if (response.errorCode < 0)
		{
			ICMultiplayer.lastTournamentPlayerData = null;
		}
		else
		{
			// The as-cast gives null for a non-dictionary payload, and the first indexer below
			// would then throw.
			Dictionary<string, object> curTournamentDataRaw = dataEnumerator.Current as Dictionary<string, object>;

			WPTournamentPlayerData newTournamentData = new WPTournamentPlayerData();
			newTournamentData.playerName = Convert.ToString(curTournamentDataRaw["player_name"]);
			newTournamentData.leagueID = Convert.ToString(curTournamentDataRaw["league_id"]);
			newTournamentData.battles = Convert.ToInt32(curTournamentDataRaw["battles"]);
			newTournamentData.attackWins = Convert.ToInt32(curTournamentDataRaw["atk_wins"]);
			newTournamentData.defenseWins = Convert.ToInt32(curTournamentDataRaw["def_wins"]);
			newTournamentData.winStreak = Convert.ToInt32(curTournamentDataRaw["win_streak"]);
			newTournamentData.fame = Convert.ToInt32(curTournamentDataRaw["fame"]);
			newTournamentData.fameLastMilestone = Convert.ToInt32(curTournamentDataRaw["last_milestone_fame"]);
			newTournamentData.rankpoint = Convert.ToInt32(curTournamentDataRaw["elo"]);
			// current_rank is optional and defaults to 999 when absent.
			newTournamentData.currentRank = curTournamentDataRaw.ContainsKey("current_rank") ? Convert.ToInt32(curTournamentDataRaw["current_rank"]) : 999;
			
			// An empty league id is replaced with "Unranked" so later code always sees a non-empty
			// league.
			if( newTournamentData.leagueID == string.Empty )
				newTournamentData.leagueID = "Unranked";
			// win_streak_reset_time is only read when PVP_Hub_V2_Active; otherwise it is forced to
			// 0, so the key is not needed for the older hub.
			if( Singleton<UIManager>.Instance.PVP_Hub_V2_Active)
			{
				newTournamentData.winStreakResetTime = Convert.ToInt32(curTournamentDataRaw["win_streak_reset_time"]);
			}
			else
			{
				newTournamentData.winStreakResetTime = 0;
			}

			// Published before the name is saved, so the static holds the new data even if the
			// save access below fails.
			ICMultiplayer.lastTournamentPlayerData = newTournamentData;
			
			// Save Player name
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName = newTournamentData.playerName;
		}
		
		if( bbs != null )
			bbs();
	}
	
	/// <summary>
	/// Replaces the player's whole wrestler collection from a JSON string in the payload's
	/// wrestler_data field, then notifies listeners and refreshes dependent systems.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_ALL_WRESTLERS)]
	protected void ProcessGetAllWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		Dictionary<string, object> rootData = (Dictionary<string, object>)dataEnumerator.Current;
		// wrestler_data holds JSON text, not a decoded list, so it is decoded here a second time.
		string jsonResultStr = Convert.ToString(rootData["wrestler_data"]);
		List<object> jsonWData = (List<object>)Json.Deserialize(jsonResultStr);
		
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.DeserializeWrestlers(jsonWData);
					
		// bbv runs after the save data is replaced, so its handlers see the new wrestlers.
		if( bbv != null )
			bbv();
		
		// A unified update is queued only when FactionWars_r14_Active is set, a feud manager with
		// a current feud exists and the player's alliance has an ID that is neither null nor a
		// single space.
		if( Singleton<UIManager>.Instance.FactionWars_r14_Active && Singleton<FactionFeudManager>.Instance != null &&
			Singleton<FactionFeudManager>.Instance.curFactionFeud != null && Singleton<AllianceManager>.Instance.PlayerAlliance != null &&
			( Singleton<AllianceManager>.Instance.PlayerAlliance.ID != null && Singleton<AllianceManager>.Instance.PlayerAlliance.ID != " ") )
				StartCoroutine(Singleton<ICMultiplayer>.Instance.QueueUnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.None));

		// The fight cards and the talent analytics are refreshed last, after the collection is
		// replaced.
		Singleton<FightCardManager>.Instance.RefreshWrestlerListInFightCards();
		Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumTotalTalent(false);
		Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumSSCount(true);
	}

	/// <summary>
	/// Only reports an error response; a successful response changes nothing here.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.ADD_WRESTLER)]
	protected void ProcessAddWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
	}

	/// <summary>
	/// Passes the recruited wrestler's dictionary and an optional analytics transaction to
	/// ProcessRecruitWrestler.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.RECRUIT_WRESTLER)]
	protected void ProcessRecuitWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		// The wrestler dictionary must be read before MoveNext, which moves Current to the next
		// element.
		Dictionary<string, object> jsonWrestlerData = (Dictionary<string, object>)dataEnumerator.Current;
		
		WPAnalyticsTransaction trans = null;
		// The transaction is optional: it is only built when the payload has a second element, and
		// that element must be a dictionary.
		if (dataEnumerator.MoveNext())
			trans = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);
		
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessRecruitWrestler(jsonWrestlerData, trans);
	}

	/// <summary>
	/// Applies one updated wrestler; when ProcessUpdateWrestler reports a ready PvP wrestler, the
	/// PvP data is refreshed.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.LEVEL_UP_WRESTLER)]
	protected void ProcessLevelUpWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}

		Dictionary<string, object> jsonWrestlerData = (Dictionary<string, object>)dataEnumerator.Current;
		bool isPVPWrestlerReady = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(jsonWrestlerData);
		
		if(isPVPWrestlerReady)
			Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
	}

	/// <summary>
	/// Same flow as the level-up handler, for a single healed wrestler.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.HEAL_WRESTLER)]
	protected void ProcessHealWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		Dictionary<string, object> jsonWrestlerData = (Dictionary<string, object>)dataEnumerator.Current;
		bool		isPVPWrestlerReady = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler( jsonWrestlerData );
		
		if(isPVPWrestlerReady)
			Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
	}
	
	/// <summary>
	/// Applies a list of healed wrestlers and refreshes the PvP data at most once for the whole
	/// batch.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.HEAL_WRESTLER_BATCH)]
	protected void ProcessHealWrestlersBatch(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		List<object> jsonWrestlerDataList = (List<object>)dataEnumerator.Current;
		bool isPVPWrestlerReady = false;
		foreach (Dictionary<string, object> jsonWrestlerData in jsonWrestlerDataList) {
			// The flags are combined with OR, so results of false, true and false give a single
			// refresh after the loop.
			isPVPWrestlerReady |= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(jsonWrestlerData);
		}

		if(isPVPWrestlerReady)
			Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
	}

	/// <summary>
	/// Same single-wrestler flow as healing, applied after moves are assigned.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.ASSIGN_MOVES)]
	protected void ProcessAssignMovesWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		Dictionary<string, object> jsonWrestlerData = (Dictionary<string, object>)dataEnumerator.Current;
		bool		isPVPWrestlerReady = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(jsonWrestlerData);
		
		if(isPVPWrestlerReady)
			Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
	}

	/// <summary>
	/// Applies the wrestler states returned when a match starts, then passes the same list to the
	/// PvE prep screen if it is open.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.START_MATCH)]
	protected void ProcessStatMatch(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		
		List<object> jsonWrestlerDataList = (List<object>)dataEnumerator.Current;
		bool isPVPWrestlerReady = false;
		
		// Each element must be a dictionary, because the foreach casts it and throws on anything
		// else.
		foreach (Dictionary<string, object> jsonWrestlerData in jsonWrestlerDataList)
		{
			isPVPWrestlerReady |= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(jsonWrestlerData);
		}

		if(isPVPWrestlerReady)
			Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
	
		// TryGetScreen may return null when the screen is not open, in which case the health
		// confirmation is skipped.
		PVEPrepScreenController pvePreScreen = Singleton<UIManager>.Instance.TryGetScreen <PVEPrepScreenController>();
		if( pvePreScreen != null )
			pvePreScreen.ConfirmWrestlerHealthFF( jsonWrestlerDataList );
	}

	/// <summary>
	/// Applies a list of updated wrestlers unless the payload is the scalar 0, in which case
	/// nothing happens.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UPDATE_WRESTLER)]
	protected void ProcessUpdateWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		
		// Current is converted to text only to test for the 0 marker; a list converts to other
		// text and falls through to the cast below.
		string data = Convert.ToString(dataEnumerator.Current);
		
		if (data != "0") {
			bool isPVPWrestlerReady = false;
			List<object> jsonWrestlerDataList = (List<object>)dataEnumerator.Current;
			foreach (Dictionary<string, object> jsonWrestlerData in jsonWrestlerDataList) {
				isPVPWrestlerReady |= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateWrestler(jsonWrestlerData);
			}
			
			if(isPVPWrestlerReady)
				Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.UpdatePvPData(false, null);
			// Talent analytics and the item-received toast run only when the payload contained
			// wrestler data.
			Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumTotalTalent(true);
			ToastController.ShowItemReceived();
		}
	}
	
	/// <summary>
	/// Applies a full inventory update with an optional transaction, then invokes bbt with false.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.INVENTORY_UPDATE_FULL)]
	protected void ProcessUpdateInventoryFull(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}

		// The inventory dictionary is captured before MoveNext changes Current.
		Dictionary<string, object> jsonInventory = (Dictionary<string, object>)dataEnumerator.Current;
		
		WPAnalyticsTransaction trans = null;
		if (dataEnumerator.MoveNext())
			trans = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);

		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateInventory(jsonInventory, trans);
		
		if( bbt != null ) {
			bbt(false);
		}
	}
	
	/// <summary>
	/// Same as the full inventory handler, except bbt is invoked with true.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.INVENTORY_UPDATE_PARTIAL)]
	protected void ProcessUpdateInventoryPartial(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string, object> jsonInventory = (Dictionary<string, object>)dataEnumerator.Current;
		
		WPAnalyticsTransaction trans = null;
		if (dataEnumerator.MoveNext())
			trans = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);
		
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessUpdateInventory(jsonInventory, trans);
		
		if( bbt != null ) {
			bbt(true);
		}
	}
	
	/// <summary>
	/// Stores the health pack timestamp sent as the payload's only element.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.UPDATE_HEALTHPACK_TIMESTAMP)]
	protected void ProcessUpdateHealthPackTimestamp(ICMPMessageType message, List<object> .Enumerator dataEnumerator){
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		
		// Convert.ToUInt32 throws for negative or out-of-range values, so the server must send a
		// non-negative 32-bit value.
		uint healthPackUpdatedAt_ts = Convert.ToUInt32(dataEnumerator.Current);
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHealthPackUpdatedTime(healthPackUpdatedAt_ts);
	}
	
	
	
	/// <summary>
	/// Removes a wrestler through ProcessRemoveWrestler, with the optional analytics transaction
	/// read from the next element.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.REMOVE_WRESTLER)]
	protected void ProcessRemoveWrestlers(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0) {
			LogErrorToConsole(response, message);
			return;
		}
		
		Dictionary<string, object> jsonWrestlerData = (Dictionary<string, object>)dataEnumerator.Current;	

		WPAnalyticsTransaction trans = null;
		if (dataEnumerator.MoveNext())
			trans = new WPAnalyticsTransaction((Dictionary<string, object>)dataEnumerator.Current);
		
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.ProcessRemoveWrestler(jsonWrestlerData, trans);
	}
	#endregion

	/// <summary>
	/// Maps a notification type string to its factory and is built on first access. Each
	/// NOTIFY_TYPE must give a distinct string, because Dictionary.Add throws on a repeated key.
	/// </summary>
	private Dictionary<string, NotificationCreateFn> notificationCreateDict 
	{
		get 
		{ 
			if (_notificationCreateDict == null)
			{
				_notificationCreateDict = new Dictionary<string, NotificationCreateFn>();
				_notificationCreateDict.Add(WPAnnouncementNewTournament.NOTIFY_TYPE.ToString(), WPNotification.Create<WPAnnouncementNewTournament>);
				_notificationCreateDict.Add(WPNotificationLeaderboardReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationLeaderboardReward>);
				_notificationCreateDict.Add(WPNotificationMilestoneReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationMilestoneReward>);
				_notificationCreateDict.Add(WPNotificationRBELeaderboardReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationRBELeaderboardReward>);
				_notificationCreateDict.Add(WPNotificationRBEMilestoneReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationRBEMilestoneReward>);
				_notificationCreateDict.Add(WPNotificationLeagueChange.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationLeagueChange>);
				_notificationCreateDict.Add(WPNotificationGeneralReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationGeneralReward>);
				_notificationCreateDict.Add(WPNotificationCsAdminReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationCsAdminReward>);
				_notificationCreateDict.Add(WPNotificationFactionGift.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationFactionGift>);
				_notificationCreateDict.Add(WPNotificationFactionFeudReward.NOTIFY_TYPE.ToString(), WPNotification.Create<WPNotificationFactionFeudReward>);
			}
			return _notificationCreateDict; 
		}
	}

	/// <summary>
	/// The newest notification timestamp seen, which is sent with each fetch; only
	/// ProcessGetNotifications raises it.
	/// </summary>
	public ulong notifyLastTimestamp				{ get; private set; }
	/// <summary>
	/// Returns a shallow copy, so callers can reorder or clear the result without touching the
	/// stored list.
	/// </summary>
	public List<WPNotification> notifications		{ get { return _notifications.GetRange(0, _notifications.Count); } }

	// Raw Notification List
	public TFServerOp RetrieveNotifications(MessageCallback callback = null)
	{
		// Sends both stored timestamps, so the request covers user notifications and broadcasts
		// since the last values seen.
		return Multiplayer.Multiplayer.GetNotifications(Singleton<SessionManager>.Instance.theSession, notifyLastTimestamp, broadcastLastTimestamp, callback);
	}

	/// <summary>
	/// Finds the notification by id and acknowledges it by index; an unknown id does nothing.
	/// </summary>
	public void ExecuteAcknowledgeNotification(string notifyId)
	{
		int idx = _notifications.FindIndex( item => item.id == notifyId );
		if (idx < 0)
			return;

		ExecuteAcknowledgeNotification(idx);
	}

	/// <summary>
	/// Removes the notification locally whatever its category, but only queues a manual-ack
	/// notification for a server acknowledgement. An out-of-range index returns without change.
	/// </summary>
	public void ExecuteAcknowledgeNotification(int notifyItemIdx)
	{
		if (notifyItemIdx < 0 || notifyItemIdx >= _notifications.Count)
			return;

		WPNotification notifyItem = _notifications[notifyItemIdx];

		// Removal comes before the category check, so auto-ack and other notifications also leave
		// the local list here.
		_notifications.RemoveAt(notifyItemIdx);

		if (notifyItem.notifyCategory != WPNotification.WPNotifyCategory.UserNotificationManualAck)
			return;

		pendingAckNotifyIds.Add(notifyItem.id);
		StartCoroutine(CoroutineProcessPendingNotifyAcks());
	}

	/// <summary>
	/// Sends all queued acknowledgement ids in one request. The flag lets only one run be active at
	/// a time; runs started while it is set exit at once.
	/// </summary>
	private IEnumerator CoroutineProcessPendingNotifyAcks()
	{
		// Prevent multiple process routine
		if (processPendingAckNotifications)
			yield break;

		processPendingAckNotifications = true;

		// Waiting one frame lets ids queued later in the same frame join this batch. Their own
		// coroutines exit at the flag check, and this run sends them all.
		yield return null;

		if (pendingAckNotifyIds.Count > 0)
		{
			// Send / clear pending notification ack list.
			Multiplayer.Multiplayer.AcknowledgeNotifications(Singleton<SessionManager>.Instance.theSession, pendingAckNotifyIds, null).Execute();
			pendingAckNotifyIds.Clear();
		}

		processPendingAckNotifications = false;
	}

	#region Callback_Handlers
	/// <summary>
	/// Merges fetched notifications into the stored list and queues auto-ack ids. An error response
	/// is ignored without logging.
	/// </summary>
	[CommMessageHandler(ICMPMessageType.GET_NOTIFICATIONS)]
	protected void ProcessGetNotifications(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse response = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message);
		if (response.errorCode < 0)
			return;

		Dictionary<string, object> jsonNotifyData = (Dictionary<string, object>)dataEnumerator.Current;
		ulong svrTimestamp_ms = Convert.ToUInt64(jsonNotifyData["ts"]);
		// Math.Max keeps the timestamps from moving backwards: a stored 5000 and a server value of
		// 4000 leave 5000.
		notifyLastTimestamp = Math.Max(notifyLastTimestamp, svrTimestamp_ms);
		// Both timestamps take the single server value ts, so user notifications and broadcasts
		// advance together.
		broadcastLastTimestamp = Math.Max(broadcastLastTimestamp, svrTimestamp_ms);

		List<string> autoAckNotifyIds = new List<string>();
		List<WPNotification> newNotifyList = new List<WPNotification>();
		// Both lists are required, and the indexer throws if either key is missing.
		AddNotifications((List<object>) jsonNotifyData["user_notifies"], ref newNotifyList, ref autoAckNotifyIds);
		AddNotifications((List<object>) jsonNotifyData["broadcasts"], ref newNotifyList, ref autoAckNotifyIds);

		if (newNotifyList.Count > 0)
		{
			WPNotificationLeagueChange lastLeagueChangeNotify = null;
			// Removes every league-change notification while keeping the one with the largest ts.
			// For example, ts values of 100, 250 and 180 keep only 250.
			newNotifyList.RemoveAll(
				elem => {
					bool isLeagueChangeType = (elem is WPNotificationLeagueChange);
					if (isLeagueChangeType)
					{
						if (lastLeagueChangeNotify == null || lastLeagueChangeNotify.ts < elem.ts)
							lastLeagueChangeNotify = elem as WPNotificationLeagueChange;
					}
					return isLeagueChangeType;
				}
			);

			// The kept league-change notification is added back before sorting, so it falls into
			// time order with the rest.
			if (lastLeagueChangeNotify != null)
				newNotifyList.Add(lastLeagueChangeNotify);
			// Sort with time stamp
			newNotifyList.Sort(
				(elem1, elem2) => (int)(elem1.ts - elem2.ts)
			);

			// Existing league-change notifications are dropped, so the stored list holds at most
			// the one kept from this batch.
			_notifications.RemoveAll(elem => elem is WPNotificationLeagueChange);
			_notifications.AddRange(newNotifyList);

			// Auto-ack ids are only sent when the batch produced at least one stored notification,
			// because this check sits inside the count test.
			if (autoAckNotifyIds.Count > 0)
			{
				pendingAckNotifyIds.AddRange(autoAckNotifyIds);
				StartCoroutine(CoroutineProcessPendingNotifyAcks());
			}
		}
	}

	/// <summary>
	/// Creates notifications from raw dictionaries and skips unknown types. General-reward
	/// notifications are not listed but are still queued for auto-ack when their category requires
	/// it.
	/// </summary>
	private void AddNotifications(List<object> notifyObjList, ref List<WPNotification> notifyList, ref List<string> autoAckNotifyIds)
	{
		foreach (object obj in notifyObjList)
		{
			Dictionary<string, object> jsonNotifyData = (Dictionary<string, object>)obj;
			WPNotification notifyData = CreateNotification(jsonNotifyData);
			if (notifyData == null)
				continue;

			if(!(notifyData is WPNotificationGeneralReward))
				notifyList.Add(notifyData);

			// This check is separate from the list filter above, so a notification left out of the
			// list can still be acknowledged.
			if (notifyData.notifyCategory == WPNotification.WPNotifyCategory.UserNotificationAutoAck)
				autoAckNotifyIds.Add(notifyData.id);
		}
	}
	#endregion

	#region Notification_Create_Functions
	/// <summary>
	/// Uses the notify_id text as the key into the factory table; an unregistered value returns
	/// null instead of throwing.
	/// </summary>
	public WPNotification CreateNotification(Dictionary<string, object> notifyRaw)
	{
		string notifyId = Convert.ToString(notifyRaw["notify_id"]);
		NotificationCreateFn fn = null;
		if (!notificationCreateDict.TryGetValue(notifyId, out fn))
			return null;

		return fn(notifyRaw);
	}
	#endregion

	#region Error_Handlers
	/// <summary>
	/// Sends the error code and the message type to analytics as a server error event and does not
	/// write to the console.
	/// </summary>
	private void LogErrorToConsole(ICMessageResponse response, ICMPMessageType messageType)
	{
		Singleton<WPAnalyticsManager>.Instance.TrackErrorNotification(
			"server_response_with_errorcode", response.errorCode.ToString(),
			messageType.ToString(), String.Empty);
	}
	#endregion

	/// <summary>
	/// Forwards subscriptions directly to bbw.
	/// </summary>
	public event Action onProcessGetPipCount
	{
		add { bbw += value; }
		remove { bbw -= value; }
	}

	/// <summary>
	/// Forwards subscriptions directly to bbx; handlers receive a bool.
	/// </summary>
	public event Action<bool> onProcessDoesAllianceExist
	{
		add { bbx += value; }
		remove { bbx -= value; }
	}
}
