/*
 * Builds request operations for the game server. Each public method picks a route from ICUrls and
 * passes its arguments to Op as alternating name and value items. Op folds those items into a
 * dictionary and wraps it, with the session and callback, in a TFServerOp. Most methods return
 * that op unsent, so the caller executes it; SendHealRequest and ExecuteBlockingGetPVPData send at
 * once. CreateAlliance and JoinAlliance share state with the rest of the game through WLGlobals
 * flags, raised when the op is built and lowered by a wrapper callback. The two rank changes pick
 * their route from UIManager's DevFactionV2_Active when the op is built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Multiplayer
{
	/// <summary>
	/// The game's server operations. Each builds (does not send) a TFServerOp that posts its
	/// parameters to its route in ICUrls; the caller blocks on the reply's message type if it
	/// wants to and calls Execute. Parameters travel as one JSON object with the names given here.
	/// </summary>
	public static class Multiplayer
	{
		/// <summary>
		/// The one request helper: an op on route with its parameters given as name, value pairs.
		/// </summary>
		private static TFServerOp Op(Session session, string route, MessageCallback callback, params object[] nameValuePairs)
		{
			// A fresh dictionary is made per call, so no two ops share a parameter map. The values
			// in it are the caller's objects as passed; Op stores them without copying.
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// Walks the items two at a time and stops once no full pair remains. With
			// ("wrestler_id", "w1", "level", 3) it adds entries at i = 0 and i = 2. With three
			// items the third has no value and is dropped. With none the dictionary stays empty.
			for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
			{
				// Each name must be a string or the cast throws. A name given twice keeps its
				// later value because the indexer overwrites.
				parameters[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
			}
			// The op is only built here; nothing leaves the client until someone calls Execute on
			// it.
			return new TFServerOp(session, route, parameters, callback);
		}

		#region Player data

		/// <summary>
		/// Stores the player's save (its JSON text) on the server.
		/// </summary>
		public static TFServerOp PostClientData(Session session, string clientData, MessageCallback callback = null)
		{
			// The save goes up as one string under client_data; this method neither parses nor
			// checks it.
			return Op(session, ICUrls.POST_CLIENT_DATA, callback, "client_data", clientData);
		}

		/// <summary>
		/// Everything the login fetches, in one reply (GET_USER_DATA).
		/// </summary>
		public static TFServerOp GetAllUserData(Session session, MessageCallback callback = null)
		{
			// Sends no parameters besides the session, so the JSON object is empty.
			return Op(session, ICUrls.GET_ALL_USER_DATA, callback);
		}

		/// <summary>
		/// Clears the player's progress but not the inventory (RESET_USER).
		/// </summary>
		public static TFServerOp ResetUserFromTutorial(Session session, MessageCallback callback = null)
		{
			// Takes no parameters either, so the route alone decides what is cleared.
			return Op(session, ICUrls.RESET_USER_FROM_TUTORIAL, callback);
		}

		/// <summary>
		/// The one-liners below follow one pattern: route, callback, then name and value pairs. The
		/// ones without arguments send an empty object.
		/// </summary>
		public static TFServerOp GetAllCurrency(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALL_CURRENCY, callback); }
		public static TFServerOp GetAllCurrencyRegenerationTimers(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALL_CURRENCY_REGENERATION_TIMERS, callback); }
		/// <summary>
		/// Op stores the names list as given, unlike AcknowledgeNotifications, which copies its
		/// list first.
		/// </summary>
		public static TFServerOp GetCurrencyRegenerationTimers(Session session, List<string> currencyNames, MessageCallback callback = null) { return Op(session, ICUrls.GET_CURRENCY_REGENERATION_TIMERS, callback, "currency_names", currencyNames); }
		public static TFServerOp GetCurrency(Session session, List<string> currencyNames, MessageCallback callback = null) { return Op(session, ICUrls.GET_CURRENCY, callback, "currency_names", currencyNames); }
		/// <summary>
		/// override_to_amount is sent every time, as 0 when the caller leaves it out.
		/// </summary>
		public static TFServerOp ConvertCurrency(Session session, string packageId, MessageCallback callback = null, int overrideToAmount = 0) { return Op(session, ICUrls.CONVERT_CURRENCY, callback, "package_id", packageId, "override_to_amount", overrideToAmount); }
		public static TFServerOp GetXP(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_XP, callback); }
		public static TFServerOp GetAllPosters(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALL_POSTERS, callback); }
		public static TFServerOp GetAllTokens(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALL_TOKENS, callback); }
		public static TFServerOp GetAllColorTP(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALL_COLOR_TP, callback); }
		public static TFServerOp GetPVEProgress(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_PVE_PROGRESS, callback); }
		public static TFServerOp GetWrestlers(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_WRESTLERS_URL, callback); }
		public static TFServerOp GetOffers(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_OFFERS_URL, callback); }
		public static TFServerOp GetPlayerProfile(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_PLAYER_PROFILE, callback); }
		public static TFServerOp GetDailyRewards(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_DAILY_REWARDS, callback); }
		public static TFServerOp GetDailyGachaToken(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_DAILY_GACHA_TOKEN, callback); }
		public static TFServerOp GetDailyBagToken(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_DAILY_BAG_TOKEN, callback); }
		/// <summary>
		/// The consumable is named by consumable_id alone; the call sends no amount.
		/// </summary>
		public static TFServerOp UseConsumable(Session session, string consumableId, MessageCallback callback = null) { return Op(session, ICUrls.USE_CONSUMABLE, callback, "consumable_id", consumableId); }

		#endregion

		#region Wrestlers

		/// <summary>
		/// Recruiting names a poster by poster_id, while the other wrestler calls name a wrestler
		/// by wrestler_id.
		/// </summary>
		public static TFServerOp RecruitWrestler(Session session, string posterId, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_RECRUIT_URL, callback, "poster_id", posterId); }
		public static TFServerOp EvoWrestler(Session session, string wrestlerId, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_EVO_URL, callback, "wrestler_id", wrestlerId); }
		/// <summary>
		/// Both multiple_levels and level are sent every time, whatever multipleLevels holds.
		/// </summary>
		public static TFServerOp LevelUpWrestler(Session session, string wrestlerId, bool multipleLevels, int level, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_LEVEL_UP_URL, callback, "wrestler_id", wrestlerId, "multiple_levels", multipleLevels, "level", level); }
		public static TFServerOp HealWrestler(Session session, string wrestlerId, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_HEAL_URL, callback, "wrestler_id", wrestlerId); }
		public static TFServerOp HealWrestlerMax(Session session, string wrestlerId, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_HEAL_MAX_URL, callback, "wrestler_id", wrestlerId); }
		public static TFServerOp UpdateWrestler(Session session, string wrestlerId, string wrestlerData, MessageCallback callback = null) { return Op(session, ICUrls.UPDATE_WRESTLER_URL, callback, "wrestler_id", wrestlerId, "wrestler_data", wrestlerData); }
		/// <summary>
		/// The moves go up as the list object passed in, under the name moves.
		/// </summary>
		public static TFServerOp AssignMoves(Session session, string wrestlerId, List<object> moves, MessageCallback callback = null) { return Op(session, ICUrls.WRESTLER_ASSIGN_ACTIVE_MOVES_URL, callback, "wrestler_id", wrestlerId, "moves", moves); }

		/// <summary>
		/// Asks the player's faction to heal a wrestler; sent at once.
		/// </summary>
		public static void SendHealRequest(WrestlerItem wrestler, MessageCallback callback = null)
		{
			// Uses the session held by the SessionManager singleton rather than a parameter, and
			// executes straight away, so callers get no op to block on or keep. The ID is read
			// through wrestler.Form, so a null wrestler or Form throws before anything is built.
			Op(Singleton<SessionManager>.Instance.theSession, ICUrls.REQUEST_HEAL_URL, callback, "wrestler_id", wrestler.Form.ID).Execute();
		}

		#endregion

		#region Matches and events

		public static TFServerOp EndMatch(Session session, string battleType, string bookId, string leagueId, string questId, bool win, int lootGemsDestroyed,
			int fourMatchCount, int fiveMatchCount, string[] wrestlerIds, int[] wrestlerDamages, int stars, int gemsDestroyed, int xp,
			int userTotalTalent, int opponentTotalTalent, int difficulty, float[] opponentHealthLeft, string[] opponentWrestlerIds, string analyticsBattleId,
			MessageCallback callback = null)
		{
			// Every argument is sent, including null or empty strings for IDs that do not apply to
			// the battle type. The arrays go up as arrays.
			return Op(session, ICUrls.END_MATCH, callback, "battle_type", battleType, "book_id", bookId, "league_id", leagueId, "quest_id", questId,
				"win", win, "loot_gems_destroyed", lootGemsDestroyed, "four_match_count", fourMatchCount, "five_match_count", fiveMatchCount,
				"wrestler_ids", wrestlerIds, "wrestler_damages", wrestlerDamages, "stars", stars, "gems_destroyed", gemsDestroyed, "xp", xp,
				"user_total_talent", userTotalTalent, "opponent_total_talent", opponentTotalTalent, "difficulty", difficulty,
				"opponent_health_left", opponentHealthLeft, "opponent_wrestler_ids", opponentWrestlerIds, "analytics_battle_id", analyticsBattleId);
		}

		public static TFServerOp Resurrect(Session session, string wrestlerId, int resurrectCount, string battleId, string questId, MessageCallback callback = null) { return Op(session, ICUrls.RESURRECT, callback, "wrestler_id", wrestlerId, "resurrect_count", resurrectCount, "battle_id", battleId, "quest_id", questId); }
		public static TFServerOp ExitFightCard(Session session, string fightCardId, MessageCallback callback = null) { return Op(session, ICUrls.EXIT_FIGHT_CARD_URL, callback, "fight_card_id", fightCardId); }
		public static TFServerOp RequestOpponents(Session session, bool forceRefresh, MessageCallback callback = null) { return Op(session, ICUrls.REQUEST_OPPONENTS, callback, "force_refresh", forceRefresh); }
		public static TFServerOp MatchStart(Session session, string opponentId, MessageCallback callback = null) { return Op(session, ICUrls.MATCH_START, callback, "opponent_id", opponentId); }
		public static TFServerOp RequestRevenge(Session session, string revengeId, MessageCallback callback = null) { return Op(session, ICUrls.MATCH_REVENGE, callback, "revenge_id", revengeId); }
		public static TFServerOp MatchResult(Session session, bool win, int stars, int pins, int pinned, int lootGemsDestroyed, int userTotalTalent, int opponentTotalTalent, MessageCallback callback = null)
		{
			// Unlike EndMatch, this call carries pins and pinned but no wrestler IDs or damages.
			return Op(session, ICUrls.MATCH_RESULT, callback, "win", win, "stars", stars, "pins", pins, "pinned", pinned, "loot_gems_destroyed", lootGemsDestroyed,
				"user_total_talent", userTotalTalent, "opponent_total_talent", opponentTotalTalent);
		}

		/// <summary>
		/// Fetches the player's PVP standing with the screen blocked until GET_PVP arrives; sent at once.
		/// </summary>
		public static void ExecuteBlockingGetPVPData(Session session, MessageCallback callback = null)
		{
			// The op is built before anything else so it can be handed to BlockTillMessage, which
			// ties the block to the GET_PVP reply.
			TFServerOp op = Op(session, ICUrls.GET_PVP, callback);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVP, null, op);
			// Execute runs only after the block is set up, so the block is already in place when
			// the request is sent.
			op.Execute();
		}

		/// <summary>
		/// Each of these differs only in route; none sends a page, range or filter.
		/// </summary>
		public static TFServerOp GetTournaments(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_TOURNAMENTS, callback); }
		public static TFServerOp GetBattleLog(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_BATTLE_LOG, callback); }
		public static TFServerOp GetGlobalLeaderboard(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GLOBAL_LEADERBOARD, callback); }
		public static TFServerOp GetUserLeaderboard(Session session, MessageCallback callback = null) { return Op(session, ICUrls.USER_LEADERBOARD, callback); }
		public static TFServerOp GetFactionLeaderboard(Session session, MessageCallback callback = null) { return Op(session, ICUrls.FACTION_LEADERBOARD, callback); }
		/// <summary>
		/// Both timestamps go as unsigned 64-bit numbers under the short names notify_ts and
		/// broadcast_ts.
		/// </summary>
		public static TFServerOp GetNotifications(Session session, ulong notifyLastTimestamp, ulong broadcastLastTimestamp, MessageCallback callback = null) { return Op(session, ICUrls.GET_NOTIFICATIONS, callback, "notify_ts", notifyLastTimestamp, "broadcast_ts", broadcastLastTimestamp); }
		/// <summary>
		/// The IDs are copied into a new list, so later edits to the caller's list do not change
		/// this op's parameters. A null list makes the List constructor throw here.
		/// </summary>
		public static TFServerOp AcknowledgeNotifications(Session session, List<string> notifyIds, MessageCallback callback = null) { return Op(session, ICUrls.ACK_NOTIFICATIONS, callback, "notify_ids", new List<string>(notifyIds)); }
		public static TFServerOp GetPlayerCashContractInfo(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_PLAYER_CASH_CONTRACT_INFO, callback); }
		/// <summary>
		/// The ID goes under contract_id, not under a name with cash in it.
		/// </summary>
		public static TFServerOp ClaimCashContractRewards(Session session, string cashContractId, MessageCallback callback = null) { return Op(session, ICUrls.CLAIM_CASH_CONTRACT_REWARDS, callback, "contract_id", cashContractId); }
		public static TFServerOp GetRulesBasedEvents(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_RULES_BASED_EVENTS, callback); }
		public static TFServerOp GetRulesBasedEventsProgress(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_RULES_BASED_EVENTS_PROGRESS, callback); }
		/// <summary>
		/// The event calls name their event by event_id; the list and progress calls send nothing.
		/// </summary>
		public static TFServerOp GetRulesBasedEventLeaderboard(Session session, string eventId, MessageCallback callback = null) { return Op(session, ICUrls.GET_RULES_BASED_EVENT_LEADERBOARD, callback, "event_id", eventId); }
		public static TFServerOp ClaimRulesBasedEventMilestoneReward(Session session, string eventId, MessageCallback callback = null) { return Op(session, ICUrls.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD, callback, "event_id", eventId); }

		public static TFServerOp VerifyAndAwardPurchase(Session session, string storeId, string productId, string packageId, string offerId, string receipt, string signature,
			bool restored, string analyticsId, string currencyLocal, int amountLocal, int amountUsd, MessageCallback callback = null)
		{
			// Eleven values go up in one object. The receipt and signature strings are passed
			// through untouched, and both amounts are whole numbers.
			return Op(session, ICUrls.VERIFY_AND_AWARD_PURCHASE_URL, callback, "store_id", storeId, "product_id", productId, "package_id", packageId, "offer_id", offerId,
				"receipt", receipt, "signature", signature, "restored", restored, "analytics_id", analyticsId, "currency_local", currencyLocal,
				"amount_local", amountLocal, "amount_usd", amountUsd);
		}

		#endregion

		#region Factions (the server still calls them syndicates)

		/// <summary>
		/// Sends no parameters besides the session.
		/// </summary>
		public static TFServerOp UpgradeAllianceToR12(Session session, MessageCallback callback = null) { return Op(session, ICUrls.MIGRATE_ALLIANCE_R12, callback); }
		/// <summary>
		/// Marks the alliance that the reply brings as one the player created (WLGlobals), until
		/// the reply has been taken.
		/// </summary>
		public static TFServerOp CreateAlliance(Session session, string name, string displayName, string description, string headline, string symbol, string language, string recruitmentStatus, string color, MessageCallback callback = null)
		{
			// The flag is raised when the op is built, not when it is executed; only the wrapper
			// below lowers it.
			WLGlobals.CREATING_ALLIANCE = true;
			// The caller's callback is wrapped so the flag is lowered on every reply, whether
			// success is true or false.
			return Op(session, ICUrls.CREATE_ALLIANCE_URL, delegate(bool success, Dictionary<string, object> dict)
			{
				// Lowered before the caller's callback runs, so that callback already sees the
				// flag as false.
				WLGlobals.CREATING_ALLIANCE = false;
				// A null callback is allowed; the wrapper then does nothing beyond lowering the
				// flag.
				if (callback != null)
				{
					callback(success, dict);
				}
			}, "name", name, "display_name", displayName, "description", description, "headline", headline,
				"symbol", symbol, "language", language, "recruitment_status", recruitmentStatus, "color", color);
		}
		public static TFServerOp GetPlayerAlliance(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_PLAYER_ALLIANCE_URL, callback); }
		public static TFServerOp GetOpenAlliances(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_OPEN_ALLIANCES_URL, callback); }
		/// <summary>
		/// The search text goes under name; GetOpenAlliances sends none.
		/// </summary>
		public static TFServerOp GetOpenAlliancesByName(Session session, string name, MessageCallback callback = null) { return Op(session, ICUrls.GET_OPEN_ALLIANCES_BY_NAME_URL, callback, "name", name); }
		public static TFServerOp GetOtherAlliances(Session session, List<string> names, MessageCallback callback = null) { return Op(session, ICUrls.GET_ALLIANCES_BY_LIST_URL, callback, "names", names); }
		/// <summary>
		/// Marks the alliance that the reply brings as one the player joined (WLGlobals), until the
		/// reply has been taken.
		/// </summary>
		public static TFServerOp JoinAlliance(Session session, string allianceId, MessageCallback callback = null)
		{
			// Same pattern as CreateAlliance, using JOINING_ALLIANCE: raised at build time and
			// lowered only by the wrapper.
			WLGlobals.JOINING_ALLIANCE = true;
			// The alliance goes as syndicate_id, the server's name for a faction.
			return Op(session, ICUrls.JOIN_ALLIANCE_URL, delegate(bool success, Dictionary<string, object> dict)
			{
				WLGlobals.JOINING_ALLIANCE = false;
				if (callback != null)
				{
					callback(success, dict);
				}
			}, "syndicate_id", allianceId);
		}
		public static TFServerOp ApplyToAlliance(Session session, string allianceId, string message, MessageCallback callback = null) { return Op(session, ICUrls.APPLY_TO_ALLIANCE_URL, callback, "syndicate_id", allianceId, "message", message); }
		public static TFServerOp RevokeAllianceApplication(Session session, string allianceId, MessageCallback callback = null) { return Op(session, ICUrls.REVOKE_APPLY_ALLIANCE_URL, callback, "syndicate_id", allianceId); }
		public static TFServerOp LeaveAlliance(Session session, string allianceId, MessageCallback callback = null) { return Op(session, ICUrls.LEAVE_ALLIANCE_URL, callback, "syndicate_id", allianceId); }
		/// <summary>
		/// Same route as LeaveAlliance; only the extra new_leader_id sets the two calls apart.
		/// </summary>
		public static TFServerOp LeaderLeaveAlliance(Session session, string allianceId, string nextLeaderId, MessageCallback callback = null) { return Op(session, ICUrls.LEAVE_ALLIANCE_URL, callback, "syndicate_id", allianceId, "new_leader_id", nextLeaderId); }
		/// <summary>
		/// Uses the same parameter names as LeaderLeaveAlliance but a route of its own.
		/// </summary>
		public static TFServerOp TransferLeadership(Session session, string allianceId, string newLeaderId, MessageCallback callback = null) { return Op(session, ICUrls.TRANSFER_LEADERSHIP_URL, callback, "syndicate_id", allianceId, "new_leader_id", newLeaderId); }
		public static TFServerOp KickAllianceMember(Session session, string allianceId, string memberId, MessageCallback callback = null) { return Op(session, ICUrls.KICK_MEMBER_URL, callback, "syndicate_id", allianceId, "member_id", memberId); }

		/// <summary>
		/// With the faction rework (DevFactionV2) on, ranks change through the r12 routes.
		/// </summary>
		public static TFServerOp PromoteAllianceMember(Session session, string allianceId, string memberId, int newRank, MessageCallback callback = null)
		{
			// The flag is read when the op is built, so switching it afterwards does not change
			// the route of an op already made. Either route gets the same three parameters.
			string route = UIManager.Instance.DevFactionV2_Active ? ICUrls.PROMOTE_ALLIANCE_MEMBER_R12_URL : ICUrls.PROMOTE_ALLIANCE_MEMBER_URL;
			return Op(session, route, callback, "syndicate_id", allianceId, "member_id", memberId, "rank", newRank);
		}

		public static TFServerOp DemoteAllianceMember(Session session, string allianceId, string memberId, int newRank, MessageCallback callback = null)
		{
			// Mirrors PromoteAllianceMember with the demote routes; the rank goes up as the number
			// passed, under rank.
			string route = UIManager.Instance.DevFactionV2_Active ? ICUrls.DEMOTE_ALLIANCE_MEMBER_R12_URL : ICUrls.DEMOTE_ALLIANCE_MEMBER_URL;
			return Op(session, route, callback, "syndicate_id", allianceId, "member_id", memberId, "rank", newRank);
		}

		/// <summary>
		/// Each setter changes one field and names the alliance by syndicate_id.
		/// </summary>
		public static TFServerOp SetAllianceDescription(Session session, string allianceId, string description, MessageCallback callback = null) { return Op(session, ICUrls.SET_ALLIANCE_DESCRIPTION_URL, callback, "syndicate_id", allianceId, "description", description); }
		public static TFServerOp SetAllianceHeadline(Session session, string allianceId, string headline, MessageCallback callback = null) { return Op(session, ICUrls.SET_ALLIANCE_HEADLINE_URL, callback, "syndicate_id", allianceId, "headline", headline); }
		public static TFServerOp SetAllianceSymbol(Session session, string allianceId, string symbol, MessageCallback callback = null) { return Op(session, ICUrls.SET_ALLIANCE_SYMBOL_URL, callback, "syndicate_id", allianceId, "symbol", symbol); }
		public static TFServerOp SetAllianceStatus(Session session, string allianceId, string recruitmentStatus, MessageCallback callback = null) { return Op(session, ICUrls.SET_ALLIANCE_STATUS_URL, callback, "syndicate_id", allianceId, "recruitment_status", recruitmentStatus); }
		/// <summary>
		/// Takes no alliance ID; only subject and message are sent.
		/// </summary>
		public static TFServerOp SyndicateSendMessage(Session session, string subject, string message, MessageCallback callback = null) { return Op(session, ICUrls.SYNDICATE_SEND_MAIL, callback, "subject", subject, "message", message); }

		#endregion

		#region Faction feud

		public static TFServerOp GetFeudState(Session session, MessageCallback callback = null) { return Op(session, ICUrls.GET_FEUD_STATE, callback); }
		public static TFServerOp GetFeudPendingTeamData(Session session, MessageCallback callback = null) { return Op(session, ICUrls.FF_GET_PENDING_TEAM_DATA, callback); }
		/// <summary>
		/// The feud is named by feud_id; the state and pending team calls above send nothing.
		/// </summary>
		public static TFServerOp GetFeudLeaderboard(Session session, string feudId, MessageCallback callback = null) { return Op(session, ICUrls.FF_GET_LEADERBOARD, callback, "feud_id", feudId); }
		/// <summary>
		/// The chosen wrestlers go up as an array under wrestler_ids.
		/// </summary>
		public static TFServerOp JoinFeudTeam(Session session, string[] wrestlerIds, MessageCallback callback = null) { return Op(session, ICUrls.JOIN_TEAM, callback, "wrestler_ids", wrestlerIds); }
		public static TFServerOp LeaveFeudTeam(Session session, MessageCallback callback = null) { return Op(session, ICUrls.LEAVE_TEAM, callback); }
		public static TFServerOp JoinFeudMatchmaker(Session session, MessageCallback callback = null) { return Op(session, ICUrls.JOIN_FEUD_MATCHMAKER, callback); }
		public static TFServerOp ClaimFeudOpponent(Session session, string opponentId, MessageCallback callback = null) { return Op(session, ICUrls.FF_CLAIM_OPPONENT, callback, "opponent_id", opponentId); }
		/// <summary>
		/// Names no opponent; only the session goes with it.
		/// </summary>
		public static TFServerOp ReleaseFeudOpponent(Session session, MessageCallback callback = null) { return Op(session, ICUrls.FF_RELEASE_OPPONENT, callback); }
		public static TFServerOp GetFeudUserLeaderboard(Session session, string feudId, MessageCallback callback = null) { return Op(session, ICUrls.FF_GET_USER_LEADERBOARD, callback, "feud_id", feudId); }

		#endregion
	}
}
