/*
 * Holds the relative server paths used by the multiplayer client as compile-time string constants,
 * grouped by feature. No value includes a host, scheme or query string, so each is only a path
 * fragment. The tournament group is built by concatenating SERVER_ENDPOINT_TOURNAMENT, which
 * itself embeds SERVER_API_VERSION. Every other group spells out its whole path in one literal,
 * including any version segment such as r7, r9, r12 or r21. The class has no fields that change
 * and no methods, so there is no state to share and no call order to keep.
 */
namespace Multiplayer
{
	/// <summary>
	/// Being internal, these constants can only be reached from this assembly, and as const fields
	/// their values are copied into each place that uses them when that code is compiled.
	/// </summary>
	internal class ICUrls
	{
		// Version suffixes appended to server calls
		private const string SERVER_API_VERSION 		= "r6";

		// Endpoints (i.e. Controllers)
		private const string SERVER_ENDPOINT_TOURNAMENT = "wp_tournament/" + SERVER_API_VERSION + "/";

        // URL target definitions.
		public const string POST_CLIENT_DATA 			= "ic_multiplayer/set_client_data/";
		
		// pvp
		public const string SET_PVP						= SERVER_ENDPOINT_TOURNAMENT + "set_pvp/";
        /// <summary>
        /// Every constant from SET_PVP through ACK_NOTIFICATIONS starts with the tournament prefix,
        /// so editing SERVER_API_VERSION moves all of them at once; for example this one resolves
        /// to wp_tournament/r6/get_pvp/.
        /// </summary>
        public const string GET_PVP                     = SERVER_ENDPOINT_TOURNAMENT + "get_pvp/";
        public const string GET_TOURNAMENTS             = SERVER_ENDPOINT_TOURNAMENT + "get_tournaments/";
        public const string JOIN_TOURNAMENT             = SERVER_ENDPOINT_TOURNAMENT + "join_tournament/";
        /// <summary>
        /// Resolves to wp_tournament/r6/request_opponents/, the same prefix plus the action
        /// segment.
        /// </summary>
        public const string REQUEST_OPPONENTS           = SERVER_ENDPOINT_TOURNAMENT + "request_opponents/";
        /// <summary>
        /// These match_ routes live under wp_tournament/r6/ and are different paths from
        /// START_MATCH, END_MATCH and RESURRECT further down, which sit under wp_match/r21/match/.
        /// </summary>
        public const string MATCH_RESULT                = SERVER_ENDPOINT_TOURNAMENT + "match_result/";
        public const string MATCH_COMMIT                = SERVER_ENDPOINT_TOURNAMENT + "match_commit/";
        public const string MATCH_START                 = SERVER_ENDPOINT_TOURNAMENT + "match_start/";
        public const string MATCH_CANCEL                = SERVER_ENDPOINT_TOURNAMENT + "match_cancel/";
        public const string MATCH_REVENGE               = SERVER_ENDPOINT_TOURNAMENT + "match_revenge/";

        /// <summary>
        /// Four leaderboard routes share the tournament prefix and differ only in their last
        /// segment: tourny_lb, user_lb, global_lb and syndicate_lb.
        /// </summary>
        public const string TOURNY_LEADERBOARD          = SERVER_ENDPOINT_TOURNAMENT + "tourny_lb/";
        public const string USER_LEADERBOARD            = SERVER_ENDPOINT_TOURNAMENT + "user_lb/";
        public const string GLOBAL_LEADERBOARD          = SERVER_ENDPOINT_TOURNAMENT + "global_lb/";
		/// <summary>
		/// The constant uses faction naming while the path segment is syndicate_lb.
		/// </summary>
		public const string FACTION_LEADERBOARD         = SERVER_ENDPOINT_TOURNAMENT + "syndicate_lb/";
        
        /// <summary>
        /// Also carries the wp_tournament/r6/ prefix even though it is listed apart from the match
        /// routes.
        /// </summary>
        public const string GET_BATTLE_LOG              = SERVER_ENDPOINT_TOURNAMENT + "get_battle_log/";
		
        // notifications
        public const string GET_NOTIFICATIONS           = SERVER_ENDPOINT_TOURNAMENT + "notify/get/";
        /// <summary>
        /// Notification routes nest one level deeper than the rest of the group, so this resolves
        /// to wp_tournament/r6/notify/ack/.
        /// </summary>
        public const string ACK_NOTIFICATIONS           = SERVER_ENDPOINT_TOURNAMENT + "notify/ack/";

		// Player Resources
        public const string GET_USER_RESOURCES          = "wp_userdata/get_user_resources/";
        /// <summary>
        /// From here to the end of the class no constant uses SERVER_ENDPOINT_TOURNAMENT, so
        /// changing SERVER_API_VERSION leaves every path below unchanged.
        /// </summary>
        public const string CREATE_USER_RESOURCES       = "wp_userdata/create_user_resources/";

		public const string GET_ALL_CURRENCY            = "wp_userdata/get_all_user_currency/";
        /// <summary>
        /// The two regeneration timer routes and PURCHASE_ITEM sit under wp_inventory, not
        /// wp_userdata, even though they are listed with the currency paths.
        /// </summary>
        public const string GET_ALL_CURRENCY_REGENERATION_TIMERS = "wp_inventory/get_all_currency_regen_timers/";
        /// <summary>
        /// Differs from the all-timers route only by the get_all_ versus get_ start of its final
        /// segment.
        /// </summary>
        public const string GET_CURRENCY_REGENERATION_TIMERS = "wp_inventory/get_currency_regen_timers/";
		public const string PURCHASE_ITEM               = "wp_inventory/purchase_item/";

		/// <summary>
		/// Get, set, add and convert each have their own wp_userdata route; none carries a version
		/// segment.
		/// </summary>
		public const string GET_CURRENCY                = "wp_userdata/get_user_currency/";
		public const string SET_CURRENCY                = "wp_userdata/set_user_currency/";
		public const string ADD_CURRENCY                = "wp_userdata/add_user_currency/";
        public const string CONVERT_CURRENCY            = "wp_userdata/convert_user_currency/";

		public const string GET_XP                      = "wp_userdata/get_user_xp/";
		/// <summary>
		/// Sits between the get and set XP routes but names a rank event in its segment as well as
		/// XP.
		/// </summary>
		public const string ADD_USER_XP_RANK_EVENT      = "wp_userdata/add_user_xp_rank_event/";
		public const string SET_XP                      = "wp_userdata/set_user_xp/";

        /// <summary>
        /// Unlike most paths here this one has no trailing slash, and it sits under pve rather than
        /// wp_userdata despite being listed among the user data routes.
        /// </summary>
        public const string DEBUG_UNLOCK_ALL_QUESTS     = "pve/debug_unlock";

		public const string ADD_TOKENS                  = "wp_userdata/add_user_tokens/";
        /// <summary>
        /// Tokens have an add route and a get-all route, with no single-get route defined in this
        /// class.
        /// </summary>
        public const string GET_ALL_TOKENS              = "wp_userdata/get_all_user_tokens/"; 

        public const string ADD_POSTERS                 = "wp_userdata/add_user_posters/";
        public const string GET_POSTERS                 = "wp_userdata/get_user_posters/";
        /// <summary>
        /// GET_POSTERS and GET_ALL_POSTERS differ only by the all_ in the final segment,
        /// get_user_posters versus get_all_user_posters.
        /// </summary>
        public const string GET_ALL_POSTERS             = "wp_userdata/get_all_user_posters/";

        /// <summary>
        /// Only a get-all route is defined for color tp; this class has no add or single-get
        /// counterpart.
        /// </summary>
        public const string GET_ALL_COLOR_TP            = "wp_userdata/get_all_user_color_tp/";

        public const string GET_DAILY_REWARDS           = "wp_userdata/get_daily_rewards/";
        public const string GET_DAILY_GACHA_TOKEN       = "wp_userdata/get_daily_gacha_token/";
        /// <summary>
        /// Unlike its neighbours, this path puts a version segment, r21, between wp_userdata and
        /// the action name.
        /// </summary>
        public const string GET_DAILY_BAG_TOKEN         = "wp_userdata/r21/get_daily_bag_token/";
        public const string RESET_USER_FROM_TUTORIAL    = "wp_userdata/reset_user_from_tutorial/";
        /// <summary>
        /// The constant is named GET_ALL_USER_DATA but its final segment is get_user_data.
        /// </summary>
        public const string GET_ALL_USER_DATA           = "wp_userdata/get_user_data/";

		public const string USE_CONSUMABLE              = "wp_consumables/use_consumable/";

        /// <summary>
        /// Both gacha routes share the r7 segment written into each literal, so a version change
        /// here means editing both strings.
        /// </summary>
        public const string OPEN_GACHA                  = "wp_gacha/r7/open_gacha/";
        public const string GET_GACHA_DETAILS           = "wp_gacha/r7/get_gacha_details/";

		// Offers
		public const string GET_OFFERS_URL 				= "offers/get_offers/";
		/// <summary>
		/// Store and reset address the same offer state and differ only in their verb segment.
		/// </summary>
		public const string STORE_OFFER_STATE_URL 		= "offers/store_offer_state/";
		public const string RESET_OFFER_STATE_URL 		= "offers/reset_offer_state/";

		// Player Info
		public const string POST_CHANGE_PLAYER_NAME 	= "ic_multiplayer/change_player_name/";
		/// <summary>
		/// Name checking has two routes, check_player_name and check_and_set_player_name, apart
		/// from the change_player_name route above.
		/// </summary>
		public const string CHECK_UNIQUE_PLAYER_NAME 	= "ic_multiplayer/check_player_name/";
		public const string CHECK_AND_SET_UNIQUE_PLAYER_NAME 	= "ic_multiplayer/check_and_set_player_name/";
		/// <summary>
		/// Shares the ic_multiplayer prefix with the other player info routes.
		/// </summary>
		public const string GET_PLAYER_PROFILE 			= "ic_multiplayer/get_player_profile/";

		// Alliance/Syndicate (client still uses alliance naming)
		public const string CREATE_ALLIANCE_URL 				= "ic_syndicate/create_syndicate/";
		public const string GET_PLAYER_ALLIANCE_URL 			= "ic_syndicate/get_player_syndicate/";
		public const string GET_OPEN_ALLIANCES_URL 			= "ic_syndicate/get_open_syndicates/";
		public const string GET_OPEN_ALLIANCES_BY_NAME_URL 		= "ic_syndicate/get_open_syndicates_by_name/";
		/// <summary>
		/// Name searches come as three routes, open, all and closed, chosen by the final segment.
		/// </summary>
		public const string GET_ALL_ALLIANCES_BY_NAME_URL 		= "ic_syndicate/get_all_syndicates_by_name/";
		public const string GET_CLOSED_ALLIANCES_BY_NAME_URL 	= "ic_syndicate/get_closed_syndicates_by_name/"; 
		public const string PROMOTE_ALLIANCE_MEMBER_URL 		= "ic_syndicate/promote_syndicate_member/";
		public const string DEMOTE_ALLIANCE_MEMBER_URL 		= "ic_syndicate/demote_syndicate_member/";
        /// <summary>
        /// These r12 variants exist beside the unversioned promote and demote routes above, so the
        /// constant a caller picks decides which server path is hit.
        /// </summary>
        public const string PROMOTE_ALLIANCE_MEMBER_R12_URL     = "ic_syndicate/r12/promote_syndicate_member/";
        public const string DEMOTE_ALLIANCE_MEMBER_R12_URL      = "ic_syndicate/r12/demote_syndicate_member/";
		public const string JOIN_ALLIANCE_URL 					= "ic_syndicate/join_syndicate/";
		public const string LEAVE_ALLIANCE_URL 				= "ic_syndicate/leave_syndicate/";
		public const string DISBAND_ALLIANCE_URL 				= "ic_syndicate/disband_syndicate/";
		public const string BLOCK_ALLIANCE_URL 				= "ic_syndicate/block_syndicate/";
		public const string UNBLOCK_ALLIANCE_URL 				= "ic_syndicate/unblock_syndicate/";
		/// <summary>
		/// The SYN_ routes use block_user and unblock_user segments, distinct from
		/// BLOCK_ALLIANCE_URL and UNBLOCK_ALLIANCE_URL, whose segments name a syndicate.
		/// </summary>
		public const string SYN_BLOCK_USER_URL 				= "ic_syndicate/block_user/";
		public const string SYN_UNBLOCK_USER_URL 				= "ic_syndicate/unblock_user/";
		public const string KICK_MEMBER_URL 					= "ic_syndicate/kick_member/";
		/// <summary>
		/// Invites have accept, decline and revoke routes; the application routes below follow the
		/// same pattern with revoke, approve and reject.
		/// </summary>
		public const string INVITE_TO_ALLIANCE_URL 			= "ic_syndicate/invite_to_syndicate/";
		public const string ACCEPT_INVITE_ALLIANCE_URL 		= "ic_syndicate/accept_invite/";
		public const string DECLINE_INVITE_ALLIANCE_URL 		= "ic_syndicate/decline_invite/";
		public const string REVOKE_INVITE_ALLIANCE_URL 		= "ic_syndicate/revoke_invite/";
		public const string APPLY_TO_ALLIANCE_URL 				= "ic_syndicate/apply_to_syndicate/";
		public const string REVOKE_APPLY_ALLIANCE_URL 			= "ic_syndicate/revoke_application/";
		public const string APPROVE_APPLY_ALLIANCE_URL 		= "ic_syndicate/approve_application/";
		public const string REJECT_APPLY_ALLIANCE_URL 			= "ic_syndicate/reject_application/";
		/// <summary>
		/// The constant says BY_LIST while the path segment is get_other_syndicates.
		/// </summary>
		public const string GET_ALLIANCES_BY_LIST_URL 			= "ic_syndicate/get_other_syndicates/";
		public const string SET_ALLIANCE_DESCRIPTION_URL 		= "ic_syndicate/set_syndicate_description/";
		public const string SET_ALLIANCE_HEADLINE_URL 			= "ic_syndicate/set_syndicate_headline/";
		public const string SET_ALLIANCE_SYMBOL_URL 			= "ic_syndicate/set_syndicate_symbol/";
        public const string SET_ALLIANCE_LANGUAGE_URL           = "ic_syndicate/set_syndicate_language/";
        /// <summary>
        /// The constant says STATUS while the path segment is set_syndicate_recruitment_status.
        /// </summary>
        public const string SET_ALLIANCE_STATUS_URL             = "ic_syndicate/set_syndicate_recruitment_status/";
		public const string TRANSFER_LEADERSHIP_URL 			= "ic_syndicate/transfer_leadership/";
		public const string SET_ALLIANCE_COLOR_URL 			= "ic_syndicate/set_syndicate_color/";
		/// <summary>
		/// Buying a color and setting a color are separate routes.
		/// </summary>
		public const string BUY_ALLIANCE_COLOR_URL 			= "ic_syndicate/buy_syndicate_color/";
        public const string UPDATE_LAST_ONLINE                  = "ic_syndicate/update_last_online/";
        public const string DOES_ALLIANCE_EXIST                 = "ic_syndicate/does_syndicate_exist/";
        /// <summary>
        /// Here r12 is part of the action name, not a path segment as in the R12 promote and demote
        /// routes.
        /// </summary>
        public const string MIGRATE_ALLIANCE_R12                = "ic_syndicate/migrate_syndicate_to_r12/";
		public const string GET_HEAL_REQUEST_DATA 				= "ic_syndicate/get_heal_request_data/";
		/// <summary>
		/// This syndicate mail route sits under ic_syndicate and is separate from SEND_SYN_MAIL_URL
		/// under ic_mail.
		/// </summary>
		public const string SYNDICATE_SEND_MAIL 				= "ic_syndicate/send_mail/";
        public const string SYNDICATE_PURCHASE_LOGO            = "ic_syndicate/purchase_logo/";
        /// <summary>
        /// Both debug faction routes carry the r12 path segment.
        /// </summary>
        public const string DEBUG_FACTION_LEVEL_UP             = "ic_syndicate/r12/debug_level_up/";
        public const string DEBUG_FORCE_FACTION_UPDATE         = "ic_syndicate/r12/debug_force_update/";

        // Wrestler Healing
		public const string REQUEST_HEAL_URL 					= "wp_healtask/request_heal/";
		/// <summary>
		/// These wp_healtask routes are separate from the WRESTLER_HEAL routes under
		/// wp_superstars/r9/ further down.
		/// </summary>
		public const string ACCEPT_HEAL_URL 					= "wp_healtask/accept_heal_request/";
		public const string GET_PIP_COUNT 						= "wp_healtask/get_pip_count/";

        // Mail
        public const string SEND_USER_MAIL_BY_NAME_URL          = "ic_mail/send_user_mail_by_name/";
        /// <summary>
        /// Mail can be sent through a by-name route or this plain route; both sit under ic_mail.
        /// </summary>
        public const string SEND_USER_MAIL_URL                  = "ic_mail/send_user_mail/";
		public const string SEND_SYN_MAIL_URL 					= "ic_mail/send_syn_mail/";
        public const string SEND_TEST_MAIL_URL                  = "ic_mail/send_test_mail/";
		public const string SEND_TEST_REPORT_URL 				= "ic_mail/send_test_report/";
		public const string GET_MAILBOX_URL 					= "ic_mail/get_mailbox/";
		public const string GET_MAIL_URL 						= "ic_mail/get_mail/";
		/// <summary>
		/// get_mail_range is a separate route from single get_mail.
		/// </summary>
		public const string GET_MAIL_RANGE_URL 				= "ic_mail/get_mail_range/";
		public const string DELETE_MAIL_URL 					= "ic_mail/delete_mail/";
		/// <summary>
		/// Deleting a list of mail uses its own route, separate from the single delete_mail route.
		/// </summary>
		public const string DELETE_MAIL_LIST_URL 				= "ic_mail/delete_mail_list/";
		public const string READ_MAIL_URL 						= "ic_mail/read_mail/";
		public const string FLAG_MAIL_URL 						= "ic_mail/flag_mail/";
		public const string GET_MAIL_UNREAD_URL 				= "ic_mail/get_mail_unread/";
		public const string CLAIM_MAIL_REWARDS_URL 			= "ic_mail/claim_mail_rewards/";

		// Wrestlers
		public const string GET_WRESTLERS_URL 					= "ic_multiplayer/superstars/get/";
        /// <summary>
        /// Adding uses the singular superstar segment while fetching uses superstars, so the two
        /// paths differ in more than the verb.
        /// </summary>
        public const string ADD_WRESTLER_URL                    = "ic_multiplayer/superstar/add/";
		public const string UPDATE_WRESTLER_URL 				= "ic_multiplayer/superstar/update/";

		// Billing
		public const string VERIFY_AND_AWARD_PURCHASE_URL		= "ic_billing/r21/verify_and_award_purchase/";

		// MISC
		public const string SEND_SESSION_TOKEN_URL 			= "ic_multiplayer/send_session_token/";
        public const string REPORT_CHAT 				        = "ic_multiplayer/report_chat/";

		// Superstars
		public const string WRESTLER_LEVEL_UP_URL 				= "wp_superstars/superstar/level_up/";
		/// <summary>
		/// Evo and evo_instant are separate routes, and neither carries a version segment, unlike
		/// the heal routes below.
		/// </summary>
		public const string WRESTLER_EVO_URL 					= "wp_superstars/superstar/evo/";
				public const string WRESTLER_EVO_INSTANT_URL 			= "wp_superstars/superstar/evo_instant/";

				/// <summary>
				/// All three heal routes share the r9 segment written into each literal, so a
				/// version change means editing every one of them.
				/// </summary>
				public const string WRESTLER_HEAL_URL 					= "wp_superstars/r9/superstar/heal/";
				public const string WRESTLER_HEAL_MAX_URL 				= "wp_superstars/r9/superstar/heal_max/";
				public const string WRESTLER_HEAL_MAX_BATCH_URL 		= "wp_superstars/r9/superstar/heal_max_batch/";

				public const string WRESTLER_RECRUIT_URL 				= "wp_superstars/superstar/recruit/";
				public const string WRESTLER_FUSE_URL 					= "wp_superstars/superstar/fuse/";

				public const string WRESTLER_UPGRADE_MOVE_URL 			= "wp_superstars/superstar/upgrade_move/";
				public const string WRESTLER_ASSIGN_ACTIVE_MOVES_URL 	= "wp_superstars/superstar/assign_active_moves/";
				/// <summary>
				/// Removal sits under wp_superstars, while ADD_WRESTLER_URL sits under
				/// ic_multiplayer.
				/// </summary>
				public const string REMOVE_WRESTLER_URL 				= "wp_superstars/superstar/remove/";

		// Match
		public const string START_MATCH 						= "wp_match/r21/match/start_match/";
		/// <summary>
		/// START_MATCH, END_MATCH and RESURRECT share the r21 segment under wp_match/; the
		/// tournament MATCH_START route is a different path.
		/// </summary>
		public const string END_MATCH 							= "wp_match/r21/match/end_match/";
		public const string RESURRECT 							= "wp_match/r21/match/resurrect/";


		// League
		public const string GET_PVE_PROGRESS 					= "pve/progress/";
		/// <summary>
		/// Has no trailing slash, unlike GET_PVE_PROGRESS just above it.
		/// </summary>
		public const string GET_TODAYS_MAP_TEMPLATE_URL 		= "pve/get_league_map_template";


		// Fight Cards/Library
		public const string JOIN_FIGHT_CARD_URL 				= "pve/join_fight_card/";
		public const string EXIT_FIGHT_CARD_URL 				= "pve/exit_fight_card/";

		// Grabbags
		public const string GRABBAG_OPEN 						= "wp_grabbag/open_bag/";
		/// <summary>
		/// Grab bags are also reached through CLAIM_MISSION_GRAB_BAG, which sits under mission/
		/// rather than wp_grabbag/.
		/// </summary>
		public const string GRABBAG_PURCHASABLE				= "wp_grabbag/get_purchasable_bags/";

		// Missions
		public const string GET_MISSIONS						= "mission/get_missions/";
		public const string DUMP_MISSION						= "mission/dump_mission/";
		public const string RUSH_MISSION						= "mission/rush_mission/";
		public const string CLAIM_MISSION						= "mission/claim_mission/";
		public const string CLAIM_MISSION_GRAB_BAG				= "mission/claim_grab_bag/";
		/// <summary>
		/// Sits with the mission routes under the same mission/ prefix.
		/// </summary>
		public const string DEBUG_MISSION_PROGRESS				= "mission/debug_mission_progress/";

		// Faction Feud
        public const string GET_FACTION_FEUD                    = "wp_faction_feud/get_feud/";
        /// <summary>
        /// Every feud route except GET_FACTION_FEUD repeats faction_feud as a second segment, for
        /// example wp_faction_feud/faction_feud/get_feud_state/.
        /// </summary>
        public const string GET_FEUD_STATE                      = "wp_faction_feud/faction_feud/get_feud_state/";
        /// <summary>
        /// Saving and removing work on the individual roster, which is read back through
        /// FF_GET_INDIVIDUAL_ROSTER.
        /// </summary>
        public const string SAVE_FEUD_ROSTER                    = "wp_faction_feud/faction_feud/save_individual_faction_feud_roster/";
        public const string DELETE_FEUD_ROSTER                  = "wp_faction_feud/faction_feud/remove_individual_faction_feud_roster/";
        public const string GET_FEUD_ROSTERS                    = "wp_faction_feud/faction_feud/get_faction_feud_rosters/";
        public const string JOIN_FEUD_MATCHMAKER                = "wp_faction_feud/faction_feud/join_faction_feud_matchmaker/";
        public const string JOIN_TEAM                           = "wp_faction_feud/faction_feud/join_team/";
        public const string LEAVE_TEAM                          = "wp_faction_feud/faction_feud/leave_team/";
        public const string GET_CURRENT_TEAM                    = "wp_faction_feud/faction_feud/get_current_team/";
        /// <summary>
        /// Claim and release are paired routes for the same opponent action.
        /// </summary>
        public const string FF_CLAIM_OPPONENT                   = "wp_faction_feud/faction_feud/claim_opponent/";
        public const string FF_RELEASE_OPPONENT                 = "wp_faction_feud/faction_feud/release_opponent/";
        public const string FF_GET_TEAM_DATA                    = "wp_faction_feud/faction_feud/get_team_data/";
        public const string FF_GET_PENDING_TEAM_DATA            = "wp_faction_feud/faction_feud/get_pending_team_data/";
        public const string GET_BRAWL_PROGRESS                  = "wp_faction_feud/faction_feud/get_brawl_progress/";
        public const string FF_GET_INDIVIDUAL_ROSTER            = "wp_faction_feud/faction_feud/get_individual_faction_feud_roster/";
        public const string FF_END_BRAWL                        = "wp_faction_feud/faction_feud/end_brawl/";
        /// <summary>
        /// Current and previous leaderboards each have a global and a per-user route, four routes
        /// in all.
        /// </summary>
        public const string FF_GET_LEADERBOARD                  = "wp_faction_feud/faction_feud/get_leaderboard/";
        public const string FF_GET_USER_LEADERBOARD             = "wp_faction_feud/faction_feud/get_user_leaderboard/";
        public const string FF_GET_PREVIOUS_LEADERBOARD         = "wp_faction_feud/faction_feud/get_previous_leaderboard/";
        public const string FF_GET_PREVIOUS_USER_LEADERBOARD    = "wp_faction_feud/faction_feud/get_previous_user_leaderboard/";


		// Cash contracts
		public const string GET_PLAYER_CASH_CONTRACT_INFO		= "wp_cashcontract/get_player_contract_info/";
		public const string START_CASH_CONTRACT					= "wp_cashcontract/start_contract/";
		public const string CLAIM_CASH_CONTRACT_REWARDS			= "wp_cashcontract/claim_contract_rewards/";
		/// <summary>
		/// Expediting sits between claiming and finishing in this group; each is its own route
		/// under wp_cashcontract.
		/// </summary>
		public const string EXPEDITE_CASH_CONTRACT_TIME			= "wp_cashcontract/expedite_contract_time/";
		public const string FINISH_CASH_CONTRACTS				= "wp_cashcontract/finish_contracts/";
		public const string DELETE_CASH_CONTRACTS				= "wp_cashcontract/delete_contracts/";


		// Trainers
		public const string UPDATE_TRAINERS						= "wp_superstars/superstar/update_trainers/";

        public const string GET_RULES_BASED_EVENTS                       = "wp_rules_events/get_active_events/";
        /// <summary>
        /// GET_RULES_BASED_EVENTS_PROGRESS and GET_RULES_BASED_EVENT_PROGRESS differ by one letter
        /// and map to get_progress and get_event_progress respectively.
        /// </summary>
        public const string GET_RULES_BASED_EVENTS_PROGRESS              = "wp_rules_events/get_progress/";
        public const string GET_RULES_BASED_EVENT_PROGRESS               = "wp_rules_events/get_event_progress/";
        public const string GET_RULES_BASED_EVENT_LEADERBOARD            = "wp_rules_events/get_leaderboard/";
        public const string CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD     = "wp_rules_events/claim_milestone_reward/";
        /// <summary>
        /// Give and clear progress are paired routes under wp_rules_events.
        /// </summary>
        public const string GIVE_RULES_BASED_EVENTS_PROGRESS             = "wp_rules_events/give_progress/";
        public const string CLEAR_RULES_BASED_EVENTS_PROGRESS            = "wp_rules_events/clear_progress/";

        /// <summary>
        /// SET_SKIN sits under wp_skins, while the add and remove skin routes are debug routes
        /// under wp_userdata.
        /// </summary>
        public const string SET_SKIN                                         = "wp_skins/set_skin/";
        public const string ADD_SKINS                                        = "wp_userdata/debug_add_user_skins/";
        public const string REMOVE_SKINS                                     = "wp_userdata/debug_remove_user_skins/";
	}
}
