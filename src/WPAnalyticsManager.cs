/*
 * Collects gameplay, economy, payment, alliance and marketing data into string-keyed dictionaries
 * and sends them as named custom events through the analytics platform (Cymetec.CymetecPlatform),
 * while keeping device properties and experiment-service user attributes up to date. Battle
 * tracking keeps state across calls. SetParametersForBattleDataTrack builds mBattleTrackInfo, the
 * in-battle setters add to it and mirror it into PlayerPrefs, and SendBattleDataTrack sends it,
 * nulls it and deletes the saved copy. TrySendAutoLoss reports a record still in memory, or one
 * reloaded from PlayerPrefs, as a finished battle. Game transactions fall back to the transaction
 * stored by SetGameTransactionParameters and are sent as flat key/value arrays built by Flatten
 * and ConcatParameters. Marketing events are sent only after the tutorial, and attribute pushes
 * share one delayed content refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Unity component singleton. The delayed experiment refresh runs as a coroutine on this component,
/// so every StartCoroutine call here needs its GameObject to be active.
/// </summary>
public class WPAnalyticsManager : Singleton<WPAnalyticsManager>
{
	public const string FACTION_ROLE_NONE = "None";

	/// <summary>
	/// Device property names used by SetProperty, ClearProperty and the populate and clear passes.
	/// Each string is sent as the property name, so changing a value renames the property on the
	/// analytics side.
	/// </summary>
	public const string PPT_PlayerName = "player_name";
	public const string PPT_PlayerLevel = "player_level";
	public const string PPT_HC = "hc_balance";
	public const string PPT_SC = "sc_balance";
	public const string PPT_PosterBalance = "posters_balance";
	public const string PPT_RosterCount = "roster_count";
	public const string PPT_EvoTokens = "evo_tokens";
	public const string PPT_GachaPremium = "premium_gacha_tokens";
	public const string PPT_GachaPVP = "pvp_gacha_tokens";
	public const string PPT_GachaAlliance = "alliance_gacha_tokens";
	public const string PPT_GachaQuest = "quest_gacha_tokens";
	public const string PPT_SkinToken = "skin_mask_currency";
	public const string PPT_AllianceID = "alliance_id";
	public const string PPT_AllianceName = "alliance_name";
	public const string PPT_PVPC = "alliance_curr_balance";
	public const string PPT_AllianceRank = "alliance_rank";
	public const string PPT_AllianceRole = "alliance_role";
	public const string PPT_Tickets = "tickets";
	public const string PPT_EloScore = "elo_score";
	public const string PPT_PvpPoints = "pvp_points";
	public const string PPT_AssetBundle = "asset_bundle";
	public const string PPT_Marketing = "marketing";

	/// <summary>
	/// User-attribute and marketing-event names for the experiments service. Names without the
	/// "lp." prefix are also used as event names, and call sites build attribute keys from them,
	/// e.g. LP_TALENT_TOTAL becomes "lp.total_talent.total".
	/// </summary>
	public const string LP_PlayerRank = "lp.player_rank";
	public const string LP_HC = "lp.hc";
	public const string LP_SC = "lp.sc";
	public const string LP_HealthPack = "lp.health_pack_count";
	public const string LP_SKU = "lp.sku_id";
	public const string LP_Highest_Purchase = "lp.highest_purchase";
	public const string LP_SS_Count = "lp.ss_count";
	public const string LP_Highest_SS = "lp.highest_talent_ss";
	public const string LP_Last_Recruited_SS = "lp.last_recruited_ss";
	public const string LP_FAILED_COUNT = "lp.failed_same_quest_count";
	public const string LP_COMPLETED_QUEST = "lp.completed_quest";
	public const string LP_COMPLETED_BOOK = "lp.completed_tour";
	public const string LP_COMPLETED_CHAPTER = "lp.completed_circuit";
	public const string LP_ADS_WATCHED = "lp.ads_watched";
	public const string LP_Offer_Stock = "offer_stock";
	public const string LP_SS_LEVEL = "ss_level";
	public const string LP_OFFER_PURCHASED = "offer_purchased";
	public const string LP_OFFER_SEEN = "offer_seen";
	public const string LP_SS_HAVE = "have_ss";
	public const string LP_SS_HAVE_CLASS = "have_ss_class";
	public const string LP_SS_HAVE_RARITY = "have_ss_rarity";
	public const string LP_TALENT = "total_talent";
	public const string LP_TALENT_TOTAL = "total_talent.total";
	public const string LP_TALENT_AVERAGE = "total_talent.average";
	public const string LP_SS_LAST_RECRUIT = "last_recruit";
	public const string LP_SS_CLASS_LAST_RECRUIT = "last_recruit.class";
	public const string LP_SS_RARITY_LAST_RECRUIT = "last_recruit.rarity";
	public const string LP_LAST_PURCHASE = "last_purchase";
	public const string LP_LAST_PURCHASE_UA = "lp.last_purchase";

	public const string LPTRIGGER_MAP = "trigger.interstitial_map";
	public const string LPTRIGGER_AFTERFTUE = "trigger.interstitial_ftue";
	public const string LPTRIGGER_ROSTER = "trigger.interstitial_roster";
	public const string LPTRIGGER_RECRUIT = "trigger.interstitial_recruit";
	public const string LPTRIGGER_PREPSCREEN = "trigger.interstitial_prep";
	public const string LPTRIGGER_STORE = "trigger.interstitial_store";
	public const string LPTRIGGER_QUEST_FAIL = "trigger.interstitial_quest_fail";
	public const string LPTRIGGER_HOME = "trigger.interstitial_home";

	public const string LP_PARAM_SKU_ID = "param.sku_id";
	public const string LP_PARAM_SS_ID = "param.ssid";
	public const string LP_PARAM_SSG_ID = "param.ssgid";
	public const string LP_PARAM_ERA_ID = "param.era";
	public const string LP_PARAM_CLASS_ID = "param.class";
	public const string LP_PARAM_TIER_RARITY = "param.tier_rarity";

	/// <summary>
	/// Record of the battle in progress, keyed by analytics field name. It is null when no battle
	/// is tracked, and then the dictionary writers skip their writes; only
	/// SetLoadingTimeParametersForBattleDataTrack creates a record on demand.
	/// </summary>
	private Dictionary<string, object> mBattleTrackInfo;
	/// <summary>
	/// Server-time Unix seconds set by SetBattleStartTimeForBattleDataTrack; "duration" is measured
	/// from it.
	/// </summary>
	private uint mBattleStartTime;
	/// <summary>
	/// Server-time Unix seconds captured when SetParametersForBattleDataTrack builds the record;
	/// "load_time" is measured from it.
	/// </summary>
	private uint mBattleLoadingStartTime;
	/// <summary>
	/// Abilities used in the current battle. SetParametersForBattleDataTrack resets it, and
	/// AddBattlePlayerMovesUsed copies it into "abilities_used".
	/// </summary>
	private int mBattlePlayerMovesUsed;
	/// <summary>
	/// PlayerPrefs key holding a JSON copy of mBattleTrackInfo, so a battle that never reached
	/// SendBattleDataTrack can still be reported later.
	/// </summary>
	private const string BATTLE_TRACK_INFO_KEY = "lornetia_battle_track_info";
	/// <summary>
	/// Skill-up record opened by SetParametersForAbilitySkillUpDataTrack and then completed, sent
	/// and nulled by SendAbilitySkillUpDataTrack, so the two must be called in that order.
	/// </summary>
	private Dictionary<string, object> mAbilityLevelupInfo;
	private bool mBackstage2_RaiseLevelTo5_Sent;

    public WPAnalyticsManager()
    {
    }

    /// <summary>
    /// Builds a "gacha" transaction whose description comes from the event ID. A limited-time gacha
    /// overrides the ID, and an ID outside the five listed leaves the description empty. The spin
    /// count is sent as gacha_pack and the event ID as context.
    /// </summary>
    public WPAnalyticsTransaction SetBasicInfoForGachaGameTransaction(GachaEventStatus _gacha, int _spincount)
    {
        string trans_desc = string.Empty;
        if (_gacha.LimitedTimeGacha)
        {
            trans_desc = "Limited Time";
        }
        else
        {
            switch (_gacha.Event.ID)
            {
                case "PremiumGacha": trans_desc = "Premium"; break;
                case "QuestGacha": trans_desc = "Quest"; break;
                case "VictoryGacha": trans_desc = "Victory"; break;
                case "DailyGacha": trans_desc = "Daily"; break;
                case "PVPGacha": trans_desc = "PvP"; break;
            }
        }

        Dictionary<string, object> extraInfo = new Dictionary<string, object>(){
            {"gacha_pack", _spincount},
            {"gacha_pack_name", _gacha.Event.Name},
            {"context", _gacha.Event.ID},
        };
        WPAnalyticsTransaction result = new WPAnalyticsTransaction("gacha", trans_desc, extraInfo);
        return result;
    }

    /// <summary>
    /// Builds a "battle" transaction. PvP gets only the type. PvE also gets the stage, a "Single"
    /// or "Tag Team" context from the number of user players, and the battle_id of the record
    /// currently held, which is an empty string when none is tracked.
    /// </summary>
    public WPAnalyticsTransaction SetBasicInfoForBattleGameTransaction()
    {
        Dictionary<string, object> extraInfo = new Dictionary<string, object>();
        string transztyp = string.Empty;

        if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
        {
            transztyp = "PvP";
        }
        else
        {
            transztyp = "PvE";
            QuestData transCurrZ = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
            if (transCurrZ != null)
            {  
                extraInfo["stage_id"] = transCurrZ.ID.ToString();
                // A limited-time league changes only the type; the stage_id already set is kept.
                if (transCurrZ.League != null && transCurrZ.League.LimitedTimeLeague)
                {
                    transztyp = "Limited Time Quest";
                }
            }
            if (Singleton<WPGame>.Instance.UserPlayers.Length == 1)
            {
                extraInfo["context"] = "Single";
            }
            else
            {
                extraInfo["context"] = "Tag Team";
            }

            extraInfo["battle_id"] = Singleton<WPAnalyticsManager>.Instance.GetStoredBattleID();
        }

        WPAnalyticsTransaction result = new WPAnalyticsTransaction("battle", transztyp, extraInfo);
        return result;
    }

    /// <summary>
    /// Reports opening a grab bag as a game transaction with quantity -1 and balance 0. The item
    /// name is the display name of a bag with the same ID in the bag database, or the raw bag ID
    /// when none matches; with several matches the last one wins.
    /// </summary>
    public void TrackGrabBagOpenItem(GrabBagOpenData openItem, WPAnalyticsTransaction transaction)
    {
        string gameSkuName = openItem.bagID;
        foreach (var bagData in GrabBagDataManager.Instance.GetDatabase())
        {
            if (bagData.ID == openItem.bagID)
            {
                gameSkuName = bagData.DisplayName;
            }
        }
        WPAnalyticsManager.Instance.TrackGameTransaction(openItem.bagID, gameSkuName,
                                                -1,
                                                0,
                                                null,
                                                transaction);
    }

	/// <summary>
	/// Member names are sent through ToString as the event "type", so renaming a member changes the
	/// reported value.
	/// </summary>
	public enum FightCardProgress
	{
		start,
		end,
		forfiet,
	}

	/// <summary>
	/// Start, end and forfeit events carry no tier; the empty tierId makes DoTrackFightCard leave
	/// tier_id out.
	/// </summary>
	public void TrackFightCardProgress(FightCardProgress progress, string transactionId, string tournamentId, int superstarsFilled, bool autoFill = false, int? entryFee = null)
	{
		string tierId = string.Empty;
		DoTrackFightCard(progress.ToString(), transactionId, tournamentId, tierId, superstarsFilled, autoFill, entryFee);
	}

	public void TrackFightCardRoster(WrestlerItem wrestler, string transactionId, string tournamentId, int slotTier, int superstarsFilled, bool autoFill)
	{
		string tierId = string.Empty;
		// Slot tiers 1, 2 and 3 map to named tiers. Any other tier stays empty, so its event has
		// no tier_id.
		switch (slotTier)
		{
			case 1:
				tierId = "main_event";
				break;
			case 2:
				tierId = "a_listers";
				break;
			case 3:
				tierId = "crowd_favorites";
				break;
		}
		DoTrackFightCard("roster_slot", transactionId, tournamentId, tierId, superstarsFilled, autoFill, null, wrestler);
	}

	/// <summary>
	/// Assembles and sends one "fight_card" event. entry_fee and tier_id appear only when supplied,
	/// and without a wrestler the superstar ID and name are empty strings.
	/// </summary>
	private void DoTrackFightCard(string eventType, string transactionId, string tournamentId, string tierId, int superstarsFilled, bool autoFill, int? entryFee = null, WrestlerItem wrestler = null)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["type"] = eventType;
		extraInfo["autofill"] = autoFill;
		extraInfo["superstars_filled"] = superstarsFilled;
		extraInfo["tournament_id"] = tournamentId;
		extraInfo["transaction_id"] = transactionId;
		if (!string.IsNullOrEmpty(tierId))
			extraInfo["tier_id"] = tierId;
		extraInfo["mode"] = "fight_card";
		if (entryFee != null)
			extraInfo["entry_fee"] = entryFee;
		// Superstar
		extraInfo["ss_id"] = wrestler == null ? string.Empty : wrestler.Form.ID;
		extraInfo["ss_name"] = wrestler == null ? string.Empty : wrestler.Form.Name;
		AbilityItem[] abilitySet = (wrestler == null) ? null : wrestler.AbilitySet;
		// Always writes five ability keys. Slots past the wrestler's ability set, or all five when
		// there is no wrestler, read "UnEquip". Example: a set of three abilities sends IDs for
		// slots 1 to 3 and "UnEquip" for 4 and 5.
		for (int i = 0; i < 5; ++i)
		{
			string key = "ss_1_abilty_" + Convert.ToString(i + 1);
			if (abilitySet == null || i >= abilitySet.Length)
			{
				extraInfo[key] = "UnEquip";
			}
			else
			{
				extraInfo[key] = abilitySet[i].Form.ID;
			}
		}

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("fight_card", extraInfo);
	}

	/// <summary>
	/// Sends one "contract" event of type "collect"; each argument goes straight into the field
	/// described above.
	/// </summary>
	public void TrackCashContractClaim(string gameSku, int secondsSinceAvailable, int nextAvailableSeconds, int bagsCollected, int totalBags)
	{
		// timer – the timer of the next possible opening of the Contract. (in seconds
		// time_to_collect – the time in seconds that it takes for the player to collect the box.
		// grab_bags_collected – the number of boxes that the player collected; example: "2"
		// grab_bags_max – the total number of boxes in the contract; example: "4"
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["type"] = "collect";
		extraInfo["game_sku"] = gameSku;
		extraInfo["timer"] = nextAvailableSeconds;
		extraInfo["time_to_collect"] = secondsSinceAvailable;
		extraInfo["grab_bags_collected"] = bagsCollected;
		extraInfo["grab_bags_max"] = totalBags;
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("contract", extraInfo);
	}

	/// <summary>
	/// As with FightCardProgress, member names are sent verbatim as the event "type".
	/// </summary>
	public enum PaymentVerificationContext
	{
		purchase_attempt,
		purchase_complete,
	}

	/// <summary>
	/// Sends nothing without a product ID. An unknown product still produces an event, with
	/// currency "USD" and both prices 0; a known product supplies its local and US-cent prices.
	/// </summary>
	public void TrackPaymentVerification(PaymentVerificationContext context, bool success, string package_id, string product_id, string transaction_id, string analytics_id, string special="", string special_id="")
	{
		if (string.IsNullOrEmpty(product_id))
		{
			return;
		}
		string currencyCode = "USD";
		int priceInCents = 0;
		int priceInCentsUsd = 0;
		KFFIAPProduct product = LORNETIASingleton<WPIAPManager>.Instance.getProduct(product_id);
		if (product != null)
		{
			currencyCode = product.currencyCode;
			priceInCents = product.priceInCents;
			priceInCentsUsd = product.priceInCentsUsd;
		}
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["type"] = context.ToString();
		extraInfo["amount_us"] = priceInCentsUsd;
		extraInfo["amount_local"] = priceInCents;
		extraInfo["local_currency_type"] = currencyCode;
		extraInfo["special"] = special;
		extraInfo["special_id"] = special_id;
		extraInfo["store_sku"] = product_id;
		extraInfo["game_sku"] = package_id;
		extraInfo["payment_id"] = transaction_id;
		extraInfo["success"] = success;
		// The null-coalescing operator replaces only null with "unknown"; an empty analytics_id is
		// sent as an empty string.
		extraInfo["transaction_id"] = analytics_id ?? "unknown";
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("payment_verification", extraInfo);
	}

	/// <summary>
	/// Reports a store payment with local and US prices and tournament context, then records the US
	/// amount as the last purchase for the experiments service.
	/// </summary>
	public void TrackPayment(bool success, StoreData currency_data, int _price_usd, string _packageID, string _product_id, string err, bool cancelled, string transaction_id, string _analytics_transaction_id, string _special = "", string _special_id = "")
	{
		string product_id = _product_id;
		int priceInCents = 0;
		int price_usd = _price_usd;
		string special = _special;
		string special_id = _special_id;
		string package_id = _packageID;
		string payID = transaction_id;
		string location = "menu";
		string currencyCode = string.Empty;
		Dictionary<string, object> extras = new Dictionary<string, object>();
		extras["transaction_id"] = string.IsNullOrEmpty(_analytics_transaction_id) ? "unknown" : _analytics_transaction_id;

		var tournament = ICMultiplayer.lastActiveTournamentEntry;
		if (tournament != null)
		{
			extras["season_id"] = tournament.SeasonID;
			extras["tournament_id"] = tournament.TournamentID;
		}
		// A reported success becomes a failure when an error text is present or the payment ID is
		// missing, so the event never claims success without a payment ID.
		if (success)
		{
			if (!string.IsNullOrEmpty(err) || string.IsNullOrEmpty(payID))
			{
				success = false;
			}
		}
		if (!string.IsNullOrEmpty(product_id))
		{
			KFFIAPProduct product = LORNETIASingleton<WPIAPManager>.Instance.getProduct(product_id);
			if (product != null)
			{
				currencyCode = product.currencyCode;
				priceInCents = product.priceInCents;
			}
		}
		// Fallback when the product is unknown, has no positive price or has no currency: the
		// price becomes _price_usd and the currency code is empty. Example: with no product found
		// and _price_usd 499, priceInCents is 499 and currencyCode is "".
		if (priceInCents <= 0 || string.IsNullOrEmpty(currencyCode))
		{
			currencyCode = string.Empty;
			priceInCents = price_usd;
		}

		extras["sku_type"] = (special_id != null) ? "bundle" : "standard";
		// is_tester is true only when the store reported the currency code "test" together with a
		// positive price; the fallback above empties the code otherwise.
		extras["is_tester"] = string.Equals(currencyCode, "test");

		Cymetec.CymetecPlatform.Instance.TrackPayment(success, err, priceInCents, price_usd, currencyCode, special, special_id, product_id, package_id, payID, location, extras);

		// The US amount is treated as cents there: 499 becomes 4.99 dollars.
		TrackLeanPlumLastPurchase(price_usd);
	}

    // Ending HP section
	public void SetEndHPParametersForBattleDataTrack(int[] hps)
	{
		// Writes the final health of each player slot as ss_N_health_end, with N starting at 1.
		// This overwrites the placeholder 1 set at battle setup. The record is saved to
		// PlayerPrefs without flushing to disk.
		if (mBattleTrackInfo == null) { return; }

		//End HP
		for (int i = 0; i < hps.Length; ++i)
		{
			string key = string.Format("ss_{0}_health_end", i + 1);
			mBattleTrackInfo[key] = hps[i];
		}

		SaveBattleTrackInfo();
	}
	/// <summary>
	/// Same as the player version, but writes opponent_ss_N_health_end. These keys get no
	/// placeholder at setup, so they exist only after this call.
	/// </summary>
	public void SetEndHPParametersOpponentForBattleDataTrack(int[] hps)
	{
		if (mBattleTrackInfo == null) { return; }

		//End HP
		for (int i = 0; i < hps.Length; ++i)
		{
			string key = string.Format("opponent_ss_{0}_health_end", i + 1);
			mBattleTrackInfo[key] = hps[i];
		}

		SaveBattleTrackInfo();
	}

	/// <summary>
	/// Completes and sends the battle record, and does nothing without one. After sending, the
	/// record is dropped and its saved copy deleted, so each battle is reported at most once.
	/// </summary>
	public void SendBattleDataTrack(bool _win, int _star_count, int _lootMatches, int _war_score, Dictionary<string, object> score_breakdown, string transactionID = "")
	{
		if (mBattleTrackInfo == null) return;

		// "battle_type" is written by SetParametersForBattleDataTrack and travels with the saved
		// JSON, so a reloaded record also has it.
		bool isPvP = Equals(mBattleTrackInfo["battle_type"], "PvP");
		if (isPvP && ICMultiplayer.lastPVPBattleReward != null)
		{
			// In PvP, the device properties for Elo and PvP points are refreshed from the latest
			// PvP reward before the record is sent.
			SetProperty(PPT_EloScore, (int)ICMultiplayer.lastPVPBattleReward.rankpoint);
			SetProperty(PPT_PvpPoints, (int)ICMultiplayer.lastPVPBattleReward.famepoint);
		}

        // elo_end stays -1 unless a rank score is available: PvP takes it from the last PvP
        // reward, other modes from the last tournament player data.
        int cRankScore = -1;
        if (isPvP && ICMultiplayer.lastPVPBattleReward != null)
        {
            cRankScore = (int)ICMultiplayer.lastPVPBattleReward.rankpoint;
        }
        else if (!isPvP && ICMultiplayer.lastTournamentPlayerData != null)
        {
            cRankScore = (int)ICMultiplayer.lastTournamentPlayerData.rankpoint;
        }

		mBattleTrackInfo["war_score"] = _war_score;
		// The score parts are nulled first, so a missing breakdown sends nulls. With a breakdown,
		// each part it lacks reads 0.
		mBattleTrackInfo["damage_score"] = null;
		mBattleTrackInfo["ss_defeat_score"] = null;
		mBattleTrackInfo["match_4_score"] = null;
		mBattleTrackInfo["match_5_score"] = null;
		if (score_breakdown != null)
		{
			mBattleTrackInfo["damage_score"] = TFUtils.LoadInt(score_breakdown, "damage_score", 0);
			mBattleTrackInfo["ss_defeat_score"] = TFUtils.LoadInt(score_breakdown, "ss_defeat_score", 0);
			mBattleTrackInfo["match_4_score"] = TFUtils.LoadInt(score_breakdown, "match_4_score", 0);
			mBattleTrackInfo["match_5_score"] = TFUtils.LoadInt(score_breakdown, "match_5_score", 0);
		}
		mBattleTrackInfo["stars"] = _star_count;
        mBattleTrackInfo["elo_end"] = cRankScore; // int : Currently the player's Elo, both start,current, and end represent Elo for PvP modes and Glory for PvE, Event, and Quest.;
		// Without a PvP reward the win streak is sent as 0, in every mode.
		mBattleTrackInfo["pvp_win_streak"] = ICMultiplayer.lastPVPBattleReward != null ? ICMultiplayer.lastPVPBattleReward.winstreak : 0;
		if (_win)
		{
			mBattleTrackInfo["outcome"] = "Win";
		}
		else
		{
			mBattleTrackInfo["outcome"] = "Lose";
		}

        // Both opponent slots start empty. Only slots whose opponent player has a wrestler are
        // overwritten, for as many opponents as WPGame holds.
        mBattleTrackInfo["opponent_ss_1_id"] = string.Empty;
        mBattleTrackInfo["opponent_ss_2_id"] = string.Empty;

        if (Singleton<WPGame>.HasInstance && Singleton<WPGame>.Instance.OpponentPlayers != null)
        {
			for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; ++i)
			{
				if (Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler == null) continue;

				int idx = i + 1;
				string key = "opponent_ss_" + idx + "_id";
				mBattleTrackInfo[key] = Singleton<WPGame>.Instance.OpponentPlayers[i].Wrestler.Form.ID;
			}
		}
        
        mBattleTrackInfo["loot_gems_collected"] = _lootMatches;
        // A null or empty ID leaves any transaction_id already in the record untouched.
        if (transactionID != null && transactionID != string.Empty)
        {
            mBattleTrackInfo["transaction_id"] = transactionID;
        }

        //----- Add other infos ---
        SetEndGameParametersForBattleDataTrack(false);

		// The live dictionary is sent and then released; the next battle gets a new one from
		// SetParametersForBattleDataTrack.
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("battle", mBattleTrackInfo);
		mBattleTrackInfo = null;

        // Clear saved data from playerprefs when we send it
        ClearSavedBattleTrackInfo();
    }

	/// <summary>
	/// Copies turn, gem, kick and outcome-trigger data from the running WPGame into the record.
	/// Teams[0] feeds the player fields and Teams[1] the opponent fields. doSave also flushes
	/// PlayerPrefs to disk.
	/// </summary>
	public void SetEndGameParametersForBattleDataTrack(bool doSave)
	{
		if (mBattleTrackInfo == null) return;

		//----- Add other infos ---
		if (Singleton<WPGame>.HasInstance)
		{
			WPGame wpGame = Singleton<WPGame>.Instance;
			// With no teams the method returns before saving, even when doSave is set.
			if(wpGame.Teams == null) return;
			// Turns are summed over every player on team 0. Example: two wrestlers with 4 and 3
			// turns give turns = 7.
			int tmpTurnCount = 0;
			for (int i = 0, cnt = wpGame.Teams[0].players.Length; i < cnt; ++i)
			{
				tmpTurnCount += wpGame.Teams[0].players[i].TurnCount;
			}
			
			// A trigger outside the four listed is reported as "quit"; each listed trigger is
			// reported by its own name.
			string outCom = WPGame.OutcomeTrigger.quit.ToString();
			switch (WPGame.Instance.outcomeTrigger)
			{
				case WPGame.OutcomeTrigger.finisher:
				case WPGame.OutcomeTrigger.ability:
				case WPGame.OutcomeTrigger.match:
				case WPGame.OutcomeTrigger.quit:
					outCom = wpGame.outcomeTrigger.ToString();
					break;
			}
			
			mBattleTrackInfo["gems_matched"] = (int)wpGame.Teams[0].gemCount;
			mBattleTrackInfo["opponent_gems_matched"] = (int)wpGame.Teams[1].gemCount;
			mBattleTrackInfo["outcome_trigger"] = outCom;
			mBattleTrackInfo["turns"] = tmpTurnCount;
			mBattleTrackInfo["player_kicks"] = (int)wpGame.Teams [0].pinnedKickoutCount;
			mBattleTrackInfo["opponent_kicks"] = (int)wpGame.Teams [1].pinnedKickoutCount;
		}

		if (doSave) SaveBattleTrackInfo(true);
	}

	public void SetLoadingTimeParametersForBattleDataTrack()
	{
		// Load time is the server-time seconds since the record was built. If no record exists, a
		// new one is built first and load_time is set to 0, so a battle that fails while loading
		// still leaves a saved record.
		if (mBattleTrackInfo != null)
			mBattleTrackInfo["load_time"] = (TFUtils.ServerTimeUtc.UnixTimestamp() - mBattleLoadingStartTime);
		else
		{
			//when battle error, still to save mBattleTrackInfo when drop.
			SetParametersForBattleDataTrack();
			mBattleTrackInfo["load_time"] = 0;
		}

		SaveBattleTrackInfo();
	}

	/// <summary>
	/// Marks the battle start in server-time seconds, for the duration calculation.
	/// </summary>
	public void SetBattleStartTimeForBattleDataTrack()
	{
		mBattleStartTime = TFUtils.ServerTimeUtc.UnixTimestamp();
	}

	/// <summary>
	/// The counter increases even without a record; when a record exists, the new total is copied
	/// in and saved.
	/// </summary>
	public void AddBattlePlayerMovesUsed()
	{
		mBattlePlayerMovesUsed++;

		if (mBattleTrackInfo != null)
		{
			mBattleTrackInfo["abilities_used"] = mBattlePlayerMovesUsed;
			SaveBattleTrackInfo();
		}
	}
    
	/// <summary>
	/// Use counts for the three consumable slots that battle setup records as consumable_1 to
	/// consumable_3.
	/// </summary>
	private int[] mBattleConsumablesUsed = new int[3];

	/// <summary>
	/// Slots outside 0 to 2 are ignored. Example: using slot 1 twice sets consumable_2_used to 2
	/// and re-reads current inventory into consumable_2_end_quantity. The change stays in memory
	/// until the next save.
	/// </summary>
	public void AddBattleConsumableUsed(int slotIndex)
	{
		if (slotIndex < 0 || slotIndex >= mBattleConsumablesUsed.Length) { return; }

		mBattleConsumablesUsed[slotIndex] +=1;

		if (mBattleTrackInfo != null)
		{
			string prefix = "consumable_" + (slotIndex + 1);
			string usedKey = prefix + "_used";
			mBattleTrackInfo[usedKey] = mBattleConsumablesUsed[slotIndex];

			string endQuantityKey = prefix + "_end_quantity";
			// The consumable ID is read from the key written at battle setup; an empty ID gives an
			// end quantity of 0.
			string consumableId = (string)mBattleTrackInfo[prefix];
			ConsumableData data = string.IsNullOrEmpty(consumableId) ? null : ConsumableDataManager.Instance.GetData(consumableId, true);
			int endQuantity = (data == null) ? 0 : Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(data.ConsumableCurrency.ID);
			mBattleTrackInfo[endQuantityKey] = endQuantity;
		}
	}

	/// <summary>
	/// Duration is the server-time seconds since SetBattleStartTimeForBattleDataTrack; without a
	/// record nothing is written.
	/// </summary>
	public void SetBattleDurationForBattleDataTrack()
	{
		if (mBattleTrackInfo != null)
			mBattleTrackInfo["duration"] = (TFUtils.ServerTimeUtc.UnixTimestamp() - mBattleStartTime);
	}

	/// <summary>
	/// Returns the current record's battle_id as text, or an empty string when no battle is
	/// tracked.
	/// </summary>
	public string GetStoredBattleID()
	{
		if(mBattleTrackInfo != null)
		{
			return Convert.ToString(mBattleTrackInfo["battle_id"]);
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Starts a new battle record, replacing any earlier one and zeroing the move and consumable
	/// counters. It fills in identity, mode, quest placement, consumables and superstar details,
	/// puts placeholders in every end-of-battle field, then saves and flushes to PlayerPrefs.
	/// opponent_talent is recorded only outside PvP; PvP uses the opponent's own talent.
	/// </summary>
	public void SetParametersForBattleDataTrack(int opponent_talent = -1)
	{
		mBattlePlayerMovesUsed = 0;
		for (int i = 0; i < mBattleConsumablesUsed.Length; ++i)
		{
			mBattleConsumablesUsed[i] = 0;
		}
		mBattleTrackInfo = new Dictionary<string, object>();
		mBattleLoadingStartTime = TFUtils.ServerTimeUtc.UnixTimestamp();

        QuestData transCurrZ = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;


        string transztyp = string.Empty;

        int playerCount = 0;
        // A faction feud counts the player's wrestlers as a Single match, whatever the quest says.
        if (!Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            playerCount = WPGame.GetPlayerWrestlerCount();
        else
            playerCount = WPGame.GetPlayerWrestlerCount(SpecialMatchType.Single);

		string battle_id = "";
        // The battle ID ends in the server time in Unix seconds. PvP puts the opponent ID in front
        // and other modes the player name, joined by "__", giving the form "<name>__<seconds>".
        uint tss = TFUtils.ServerTimeUtc.UnixTimestamp();
        battle_id = tss.ToString();

        // Default only; a PvE battle with a quest overwrites it from the selected difficulty.
        mBattleTrackInfo["level_difficulty"] = "Normal";

		if (Singleton<PlayerInfoScript>.Instance.StateData.IsPVP)
		{
			// PvP has no quest structure, so the book, chapter and group fields get fixed "PVP"
			// values and the node orders get -1.
			transztyp = "PvP";
			mBattleTrackInfo["branch_type"] = "main";
			mBattleTrackInfo["branch_node_order"] = -1;
			mBattleTrackInfo["base_node_order"] = -1;
			mBattleTrackInfo["book"] = "PVP";
			mBattleTrackInfo["chapter"] = "PVP";
			mBattleTrackInfo["group_requirements"] = "PVP";
			mBattleTrackInfo["terminal_node"] = null;
			mBattleTrackInfo["stable_group"] = "PVP";
			mBattleTrackInfo["match_type"] = "Tag Team";
			mBattleTrackInfo["battle_id"] = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent.ID + "__" + battle_id;
			mBattleTrackInfo["tournament_id"] = ICMultiplayer.lastActiveTournamentEntry == null ? string.Empty : ICMultiplayer.lastActiveTournamentEntry.TournamentID;
			mBattleTrackInfo["season_id"] = ICMultiplayer.lastActiveTournamentEntry == null ? string.Empty : ICMultiplayer.lastActiveTournamentEntry.SeasonID;
			mBattleTrackInfo["opponent_power_rating"] = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent.talent;
			mBattleTrackInfo["opponent_id"] = Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent.ID;

			if (Singleton<PlayerInfoScript>.Instance.StateData.RevengeEntry != null)
			{
				mBattleTrackInfo["battle_subtype"] = "revenge";
			}
		}
		else
		{
			// A quest whose sub-match types include Survival is tagged with the lower-case name
			// "survival".
			if (    transCurrZ != null && Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType != null 
                 && Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ListSubMatchType.Contains(SpecialSubMatchType.Survival))
			{
				mBattleTrackInfo["battle_subtype"] = SpecialSubMatchType.Survival.ToString().ToLower();
			}

            // The type is chosen in this order: fight card, then faction feud, then PvE. A
            // limited-time league checked below overrides all three.
            if (Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard)
            {
				transztyp = "fight_card";
            }
            else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
				transztyp = "faction_feud";
            }
            else
            {
                transztyp = "PvE";
            }

            if (transCurrZ != null)
            {
                if (transCurrZ.League != null && transCurrZ.League.LimitedTimeLeague)
                {
                    transztyp = "Limited Time Quest";
                }
                // Tag team is sent with a space ("Tag Team"); other match types use their enum
                // name.
                if (transCurrZ.MatchType == SpecialMatchType.TagTeam)
                {
                    mBattleTrackInfo["match_type"] = "Tag Team";
                }
                else
                {
                    mBattleTrackInfo["match_type"] = transCurrZ.MatchType.ToString();
                }

                mBattleTrackInfo["stage_id"] = transCurrZ.ID;

                // Difficulties 0, 1 and 2 map to Normal, Hard and Hell; any other value keeps
                // "Normal".
                switch (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedDifficulty)
                {
                    case 0:
                        mBattleTrackInfo["level_difficulty"] = "Normal";
                        break;
                    case 1:
                        mBattleTrackInfo["level_difficulty"] = "Hard";
                        break;
                    case 2:
                        mBattleTrackInfo["level_difficulty"] = "Hell";
                        break;
                }

                int sagaOrder = 0;
                int bookOrder = 0;
                if (transCurrZ.League != null)
                {
                    mBattleTrackInfo["book"] = transCurrZ.League.BookID;
                    mBattleTrackInfo["chapter"] = transCurrZ.League.ID;

					// Chapter and book order are computed only for regular leagues; limited-time
					// leagues report 0 for both.
					if (!transCurrZ.League.LimitedTimeLeague)
					{
						// sagaOrder is the chapter's 1-based position among leagues of the same
						// book, in database order. tmpBookIdList keeps each book ID once, in the
						// order first seen.
						List<LeagueData> tmpList = new List<LeagueData>();
						List<string> tmpBookIdList = new List<string>();
						foreach (LeagueData lData in LeagueDataManager.Instance.GetDatabase())
						{
							if (lData.BookID == transCurrZ.League.BookID)
							{
								tmpList.Add(lData);
							}
							if (!tmpBookIdList.Contains(lData.BookID))
								tmpBookIdList.Add(lData.BookID);
						}
						for (int z = 0; z < tmpList.Count; z++)
						{
							if (tmpList[z].ID == transCurrZ.League.ID)
							{
								sagaOrder = z + 1;
								break;
							}
						}

						// Book order counts only real books, skipping empty IDs and IDs containing
						// "Tutorial". Example: books seen as a tutorial book, B1, B2 give B2 the
						// order 2.
						int lBookOrder = 1;
						foreach (string bookName in tmpBookIdList)
						{
							if (string.IsNullOrEmpty(bookName) || bookName.Contains("Tutorial")) { continue; }
							if (bookName == transCurrZ.League.BookID)
							{
								bookOrder = lBookOrder;
								break;
							}
							lBookOrder++;
						}
					}
                }
                else
                {
                    mBattleTrackInfo["book"] = string.Empty;
                    mBattleTrackInfo["chapter"] = string.Empty;
                }
                mBattleTrackInfo["stage_id"] = transCurrZ.ID;
                mBattleTrackInfo["group_requirements"] = transCurrZ.StableGroupRequirement;
                mBattleTrackInfo["stable_group"] = transCurrZ.StableGroupRequirement;
                mBattleTrackInfo["difficulty"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();


                // A quest is terminal if it is a boss or, when NextQuests is known, nothing
                // follows it.
                bool isTerminateNode = transCurrZ.IsBoss;
                if(!isTerminateNode && Singleton<PlayerInfoScript>.Instance.StateData.NextQuests != null)
                {
                    isTerminateNode = (Singleton<PlayerInfoScript>.Instance.StateData.NextQuests.Count == 0);
                }
                mBattleTrackInfo["terminal_node"] = isTerminateNode;

                string levelnod = transCurrZ.LevelNo;
                int branchNodeOrder = 0;
                int baseNodeOrder = 0;
                bool isMainBranch = true;
                // Level numbers look like "a-b". An a of 1 means the main branch with base 1; any
                // other a means a side branch with base a; b is the position on the branch.
                // Example: "1-3" gives main, branch 3, base 1, and "2-4" gives side, branch 4,
                // base 2. Both parts must parse as integers. Without a dash both orders stay 0 and
                // the branch is main.
                if (levelnod != null && levelnod.Contains("-"))
                {
                    string[] allLevelNo = levelnod.Split('-');
                    int seg1 = int.Parse(allLevelNo[0]);
                    int seg2 = int.Parse(allLevelNo[1]);
                    if (seg1 == 1) 
                    {
                        branchNodeOrder = seg2;
                        isMainBranch = true;
                        baseNodeOrder = 1;
                    }
                    else
                    {
                        branchNodeOrder = seg2;
                        isMainBranch = false;
                        baseNodeOrder = seg1;
                    }
                }
                if (isMainBranch) mBattleTrackInfo["branch_type"] = "main";
                else mBattleTrackInfo["branch_type"] = "side";

                mBattleTrackInfo["branch_node_order"] = branchNodeOrder;
                mBattleTrackInfo["base_node_order"] = baseNodeOrder;

                mBattleTrackInfo["chapter_order"] = sagaOrder;
                mBattleTrackInfo["book_order"] = bookOrder;

			}
            else if (Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud)
            {
				mBattleTrackInfo["match_type"] = SpecialMatchType.Single.ToString();
            }
            else
            {
                mBattleTrackInfo["match_type"] = "Unknown";
            }
            mBattleTrackInfo["battle_id"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName + "__" + battle_id;

            //---------RESOURCE--------------
            PVPTournamentEntry cTT = ICMultiplayer.lastActiveTournamentEntry;
			// Tournament IDs are added only when a tournament entry exists; PvP always writes
			// them, empty when absent.
			if( cTT != null )
			{
				mBattleTrackInfo["season_id"] = cTT.SeasonID;
				mBattleTrackInfo["tournament_id"] = cTT.TournamentID;
			}
            // Always three consumable slots. Slots past the selection list, and empty strings,
            // count as "UnEquip" with quantity 0. Start and end quantities both begin at current
            // inventory and "used" at 0, for AddBattleConsumableUsed to update.
            List<string> selList = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
            for (int i = 0; i < 3; ++i)
            {
                string cID = i < selList.Count ? selList[i] : null;
				//Ignore whitespace.
				if(cID == string.Empty){ cID = null; }
                ConsumableData dat = cID == null? null : ConsumableDataManager.Instance.GetData(cID, true);
                int validQty = dat == null ? 0 : Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(dat.ConsumableCurrency.ID);
                string prefix = "consumable_" + (i + 1);
                mBattleTrackInfo[prefix] = cID ?? "UnEquip";
                mBattleTrackInfo[prefix + "_start_quantity"] = validQty;
				mBattleTrackInfo[prefix + "_used"] = 0;
                mBattleTrackInfo[prefix + "_end_quantity"] = validQty;
            }
			mBattleTrackInfo["opponent_power_rating"] = opponent_talent;
		}

		mBattleTrackInfo["battle_type"] = transztyp;
		mBattleTrackInfo["puzzle_type"] = "Standard";

		// power_rating is built from the player's wrestler slots, with the current wrestler's
		// talent used for an empty slot.
		int cur_tal = 0;
		for (int i = 0; i < playerCount; ++i)
		{
			if (Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] != null)
				cur_tal += Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i].Talent;
			else
				cur_tal = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler().Talent;
		}

		mBattleTrackInfo["power_rating"] = cur_tal;
		// elo_start is 0 without tournament player data; elo_end is filled at send time.
		mBattleTrackInfo["elo_start"] = ICMultiplayer.lastTournamentPlayerData == null ? 0:(int)ICMultiplayer.lastTournamentPlayerData.rankpoint;
		mBattleTrackInfo["id"] = Singleton<AllianceManager>.Instance.PlayerAlliance.ID;

        // Player slot 0 falls back to the current wrestler when empty; the opponent's slot 0 is
        // read with no fallback.
        WrestlerItem initiator = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[0];
        WrestlerItem opponent = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[0];
        if (initiator == null)
        {
            initiator = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        }
		AddTrainerInfo(initiator, 0);
        mBattleTrackInfo["ss_1_id"] = initiator.Form.ID;
        mBattleTrackInfo["ss_1_name"] = initiator.Form.Name;
        mBattleTrackInfo["ss_1_health_start"] = (int)initiator.CurrentHP;
        mBattleTrackInfo["opponent_ss_1_health_start"] = (int)opponent.CurrentHP;
        // All five ability keys start as "UnEquip", and equipped abilities overwrite theirs with
        // "<id>__<level>". The "#" format writes level 3 as "3" and level 0 as an empty string.
        mBattleTrackInfo["ss_1_ability_1"] = "UnEquip";
        mBattleTrackInfo["ss_1_ability_2"] = "UnEquip";
        mBattleTrackInfo["ss_1_ability_3"] = "UnEquip";
        mBattleTrackInfo["ss_1_ability_4"] = "UnEquip";
        mBattleTrackInfo["ss_1_ability_5"] = "UnEquip";
        for (int i = 0; i < initiator.AbilitySet.Length; i++)
        {
            int temp_index = i + 1;
            string key = "ss_1_ability_" + temp_index.ToString();
            if (initiator.AbilitySet[i] != null)
            {
                mBattleTrackInfo[key] = initiator.AbilitySet[i].Form.ID + "__" + initiator.AbilitySet[i].AbilityLevel.ToString("#");
            }
        }
        mBattleTrackInfo["ss_1_base_rarity"] = initiator.StartedRarity;
        mBattleTrackInfo["ss_1_evo_rarity"] = initiator.Form.Rarity;
        mBattleTrackInfo["ss_1_rarity"] = initiator.Form.Rarity.ToString();
        mBattleTrackInfo["ss_1_level"] = initiator.Level;
        mBattleTrackInfo["ss_1_class"] = initiator.Form.GetWrestlerClass().ToString();

		// Skin fields are recorded only while the DevSkin_Active flag is on.
		if (Singleton<UIManager>.Instance.DevSkin_Active)
		{
			mBattleTrackInfo["ss_1_skin_id"] = initiator.EquipedSkinVisual.GetSkinDataID();
			mBattleTrackInfo["ss_1_skin_count"] = initiator.acquiredSkinIDs.Length;
		}

		// A second player slot gets the same set of fields under the ss_2 prefix. Otherwise its
		// trainer, skin, rarity and class keys get empty defaults.
		if (playerCount > 1)
		{
			initiator = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[1];
			opponent = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[1];
			AddTrainerInfo(initiator, 1);
			mBattleTrackInfo["ss_2_id"] = initiator.Form.ID;
			mBattleTrackInfo["ss_2_name"] = initiator.Form.Name;
			mBattleTrackInfo["ss_2_health_start"] = (int)initiator.CurrentHP;
			mBattleTrackInfo["opponent_ss_2_health_start"] = (int)opponent.CurrentHP;
			mBattleTrackInfo["ss_2_ability_1"] = "UnEquip";
			mBattleTrackInfo["ss_2_ability_2"] = "UnEquip";
			mBattleTrackInfo["ss_2_ability_3"] = "UnEquip";
			mBattleTrackInfo["ss_2_ability_4"] = "UnEquip";
			mBattleTrackInfo["ss_2_ability_5"] = "UnEquip";
			for (int i = 0; i < initiator.AbilitySet.Length; i++)
			{
				int temp_index = i + 1;
				string key = "ss_2_ability_" + temp_index.ToString();
				if (initiator.AbilitySet[i] != null)
				{
					mBattleTrackInfo[key] = initiator.AbilitySet[i].Form.Name + "__" + initiator.AbilitySet[i].AbilityLevel.ToString("#");
				}
			}
			mBattleTrackInfo["ss_2_base_rarity"] = initiator.StartedRarity;
			mBattleTrackInfo["ss_2_evo_rarity"] = initiator.Form.Rarity;
            mBattleTrackInfo["ss_2_rarity"] = initiator.Form.Rarity.ToString();
            mBattleTrackInfo["ss_2_level"] = initiator.Level;
            mBattleTrackInfo["ss_2_class"] = initiator.Form.GetWrestlerClass().ToString();

			if (Singleton<UIManager>.Instance.DevSkin_Active)
			{
				mBattleTrackInfo["ss_2_skin_id"] = initiator.EquipedSkinVisual.GetSkinDataID();
				mBattleTrackInfo["ss_2_skin_count"] = initiator.acquiredSkinIDs.Length;
			}
		}
		else
		{
			AddTrainerInfo(null, 1);
			mBattleTrackInfo["ss_2_skin_id"] = string.Empty;
			mBattleTrackInfo["ss_2_skin_count"] = 0;
            mBattleTrackInfo["ss_2_rarity"] = string.Empty;
            mBattleTrackInfo["ss_2_class"] = string.Empty;
		}

		// Each player slot's end health is a placeholder of 1 until
		// SetEndHPParametersForBattleDataTrack supplies the real values.
		for (int i = 0; i < playerCount; ++i) 
		{
			string key = string.Format ("ss_{0}_health_end", i + 1);
			mBattleTrackInfo [key] = 1;
		}

		// -1 marks load time and duration as not yet measured. The counts start at 0 and the
		// trigger at "quit", so a battle that is never finished is reported as a quit.
		mBattleTrackInfo["load_time"] = -1;
		mBattleTrackInfo["duration"] = -1;
		mBattleTrackInfo["abilities_used"] = 0;
		mBattleTrackInfo["gems_matched"] = 0;
		mBattleTrackInfo["opponent_gems_matched"] = 0;
		mBattleTrackInfo["outcome_trigger"] = WPGame.OutcomeTrigger.quit.ToString();
		mBattleTrackInfo["turns"] = 0;
		mBattleTrackInfo["player_kicks"] = 0;
		mBattleTrackInfo["opponent_kicks"] = 0;

		// The Elo and PvP-point device properties are refreshed from tournament data at battle
		// start as well as at send time.
		if(ICMultiplayer.lastTournamentPlayerData != null)
			SetProperty(PPT_EloScore, (int)ICMultiplayer.lastTournamentPlayerData.rankpoint);
		if(ICMultiplayer.lastTournamentPlayerData != null)
			SetProperty(PPT_PvpPoints, (int)ICMultiplayer.lastTournamentPlayerData.fame);
		
		// Flushed to disk at once, so the record survives a crash during the battle.
		SaveBattleTrackInfo(true);
	}

	/// <summary>
	/// Writes five keys ss_{slot+1}_trainer_1 to _5, each holding the trainer's wrestler ID or an
	/// empty string; a null wrestler writes five empty strings.
	/// </summary>
	private void AddTrainerInfo(WrestlerItem _w, int _ss_index)
	{
		int temp_index = _ss_index + 1;
		for (int i = 0; i < 5; ++i)
		{
			int temp_trainer_index = i + 1;
			string key = "ss_" + temp_index.ToString() + "_trainer_" + temp_trainer_index.ToString() ;
			mBattleTrackInfo[key] = string.Empty;
			if(_w != null && _w.Trainers != null && 
				_w.Trainers.Length > i && _w.Trainers[i] != null)
			{
				mBattleTrackInfo[key] = _w.Trainers[i].wrestlerID;
			}
		}
	}

	/// <summary>
	/// Records Win or Lose and saves. SendBattleDataTrack sets the outcome again from its own
	/// argument, and TrySendAutoLoss reads this saved value.
	/// </summary>
	public void SetWinForBattleDataTrack(bool _win)
	{
		if (mBattleTrackInfo == null) { return; }

		if (_win)
		{
			mBattleTrackInfo["outcome"] = "Win";
		}
		else
		{
			mBattleTrackInfo["outcome"] = "Lose";
		}
		SaveBattleTrackInfo();
	}

	//------------------------------
	//    Saving data to disk
	//------------------------------
	private void SaveBattleTrackInfo(bool writeToDisk = false)
	{
		// Serializes the whole record as JSON into PlayerPrefs. Only writeToDisk calls
		// PlayerPrefs.Save; otherwise the value sits in Unity's in-memory prefs until they are
		// saved.
		if (mBattleTrackInfo == null) return;

        string jdata = Json.Serialize(mBattleTrackInfo);
		PlayerPrefs.SetString(BATTLE_TRACK_INFO_KEY, jdata);
		if (writeToDisk)
        {
            PlayerPrefs.Save();
        }
	}

	/// <summary>
	/// Removes the saved record and flushes at once, so a later TrySendAutoLoss cannot send the
	/// same battle again.
	/// </summary>
	private void ClearSavedBattleTrackInfo()
	{
		PlayerPrefs.DeleteKey(BATTLE_TRACK_INFO_KEY);
        PlayerPrefs.Save();
	}

	/// <summary>
	/// Restores the record from PlayerPrefs. It returns false when nothing is saved or the JSON is
	/// not an object, and then leaves mBattleTrackInfo unchanged.
	/// </summary>
	private bool LoadSavedBattleTrackInfo()
	{
		string jdata = PlayerPrefs.GetString(BATTLE_TRACK_INFO_KEY);
		if (!string.IsNullOrEmpty(jdata))
		{
			Dictionary<string, object> parsed = Json.Deserialize(jdata) as Dictionary<string, object>;
			if (parsed != null)
			{
				mBattleTrackInfo = parsed;
                return true;
			}
		}

        return false;
	}

    /// <summary>
    /// When quitting, sends the record still in memory; otherwise reloads one saved by an earlier
    /// run. A record not marked "Win" goes out as a loss with trigger "quit", with zero stars, loot
    /// and war score. SetEndGameParametersForBattleDataTrack can still replace the trigger if a
    /// WPGame with teams exists.
    /// </summary>
    public void TrySendAutoLoss(bool onApplicationQuit)
    {
        if ((onApplicationQuit && mBattleTrackInfo != null) ||
            (!onApplicationQuit && Singleton<WPAnalyticsManager>.Instance.LoadSavedBattleTrackInfo()))
        {
            bool win = mBattleTrackInfo.ContainsKey("outcome") && Equals(mBattleTrackInfo["outcome"], "Win");
			if (!win)
			{
				mBattleTrackInfo["outcome_trigger"] = WPGame.OutcomeTrigger.quit.ToString();
			}
            Singleton<WPAnalyticsManager>.Instance.SendBattleDataTrack(win, 0, 0, 0, null);
        }
    }

    /// <summary>
    /// Sends one "gacha_open" event per reward. gacha_type comes from the event ID, and a
    /// limited-time gacha overrides it; an unlisted ID leaves gacha_type out. A token-bought open
    /// is reported as "reward" and a currency-bought open as "currency".
    /// </summary>
    public void TrackGacha(GachaEventStatus _gacha, RewardEntry _reward, int _pack_count, bool _useToken, String _transactionId = null)
	{
        Dictionary<string, object> extraInfo = new Dictionary<string, object>();

		switch (_gacha.Event.ID)
		{
			case "PVPGacha": extraInfo["gacha_type"] = "PvP"; break;
			case "PremiumGacha": extraInfo["gacha_type"] = "Premium"; break;
			case "QuestGacha": extraInfo["gacha_type"] = "Quest"; break;
			case "DailyGacha": extraInfo["gacha_type"] = "Alliance"; break;
			case "VictoryGacha": extraInfo["gacha_type"] = "Victory"; break;
		}

		if (_gacha.LimitedTimeGacha)
		{
			extraInfo["gacha_type"] = "Limited Time";
		}
        
        extraInfo["transaction_id"] = _transactionId;

        if (_useToken)
        {
            extraInfo["open_context"] = "reward";
        }
        else
        {
            extraInfo["open_context"] = "currency";
        }

        extraInfo["pack_size"] = _pack_count;
        extraInfo["item_id"] = _reward.ItemRewarded.GetItemID();
        extraInfo["item_name"] = _reward.ItemRewarded.GetItemName();
        extraInfo["item_quantity"] = _reward.Amount;
        
        // Rarity defaults to 0, and the last non-null item type wins, so a token beats a poster
        // and a poster beats a badge.
        extraInfo["item_rarity"] = 0;
        if (_reward.ItemRewarded.Badge != null)
        {
            extraInfo["item_rarity"] = _reward.ItemRewarded.Badge.Form.Rarity;
        }
        if (_reward.ItemRewarded.Poster != null)
        {
            extraInfo["item_rarity"] = _reward.ItemRewarded.Poster.Rarity;
        }
        if (_reward.ItemRewarded.Token != null)
        {
            extraInfo["item_rarity"] = _reward.ItemRewarded.Token.Rarity;
        }

        Cymetec.CymetecPlatform.Instance.TrackCustomEvent("gacha_open", extraInfo);
	}

    /// <summary>
    /// Opens a skill-up record with the superstar and the ability's starting level. The ability
    /// counts as equipped when any non-null slot has the same form ID.
    /// </summary>
    public void SetParametersForAbilitySkillUpDataTrack(WrestlerItem _w, AbilityItem _ability, int _tp_qty)
	{
		//track Skill Progression
		mAbilityLevelupInfo = new Dictionary<string, object>();
        mAbilityLevelupInfo["ss_id"] = _w.Form.ID;
        mAbilityLevelupInfo["ss_name"] = _w.Form.Name;
        mAbilityLevelupInfo["ss_base_rarity"] = _w.StartedRarity;
        mAbilityLevelupInfo["ss_evo_rarity"] = _w.Form.Rarity;
        mAbilityLevelupInfo[LP_SS_LEVEL] = _w.Level;
        mAbilityLevelupInfo["ability_id"] = _ability.Form.ID;
		mAbilityLevelupInfo["ability_level_start"] = _ability.AbilityLevel;
		bool isEquip = false;
		foreach(AbilityItem _a in _w.AbilitySet)
		{
			if(_a != null && _a.Form.ID == _ability.Form.ID) isEquip = true;
		}
		mAbilityLevelupInfo["is_equipped"] = isEquip;
		mAbilityLevelupInfo["merge_qty"] = _tp_qty;
	}

	/// <summary>
	/// Closes the record opened by SetParametersForAbilitySkillUpDataTrack with the end level and
	/// merged posters, sends it and nulls it, then refreshes the talent attributes.
	/// </summary>
	public void SendAbilitySkillUpDataTrack(AbilityItem _ability, string _poster_ids)
	{
		mAbilityLevelupInfo["ability_level_end"] = _ability.AbilityLevel;
        mAbilityLevelupInfo["merged_poster"] = _poster_ids;
        
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("ability_skill_up", mAbilityLevelupInfo);
		mAbilityLevelupInfo = null;

        TrackLeanPlumTotalTalent();
    }

	/// <summary>
	/// Progression type is chosen in this order: fuse, evolve, awaken, then plain level up; only
	/// the plain level up sets level_up to true.
	/// </summary>
	public void TrackSSLevelup(WrestlerItem _w, int[] _prev, int[] _current, bool _evo, bool _evo_requirement, int _spent, bool _awaken, int _collection_max, bool _fuse = false)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();

		if (_fuse)
		{
			extraInfo["progression_type"] = "Superstar Fuse";
			extraInfo["level_up"] = false;
		}
		else if (_evo)
		{
			extraInfo["progression_type"] = "Superstar Evolve";
			extraInfo["level_up"] = false;
		}
		else if (_awaken)
		{
			extraInfo["progression_type"] = "Superstar Awakening";
			extraInfo["level_up"] = false;
		}
		else
		{
			extraInfo["progression_type"] = "Superstar Level Up";
			extraInfo["level_up"] = true;
		}

		extraInfo["ss_id"] = _w.Form.ID;
		extraInfo["ss_name"] = _w.Form.Name;
		extraInfo["ss_base_rarity"] = _w.StartedRarity;
		extraInfo["ss_evo_rarity"] = _w.Form.Rarity;
        extraInfo[LP_SS_LEVEL] = _w.Level;
        // Spending is sent negated as an outflow, so 500 spent becomes -500.
        extraInfo["soft_currency"] = -_spent;
        extraInfo["clicks"] = 0; //Deprecated
        // Both stat arrays need at least nine entries; the indices listed are sent under the
        // colour and health names beside them.
        extraInfo["purple_before"] = _prev[8];
		extraInfo["purple_after"] = _current[8];
		extraInfo["yellow_before"] = _prev[7];
		extraInfo["yellow_after"] = _current[7];
		extraInfo["red_before"] = _prev[4];
		extraInfo["red_after"] = _current[4];
		extraInfo["blue_before"] = _prev[5];
		extraInfo["blue_after"] = _current[5];
		extraInfo["green_before"] = _prev[6];
		extraInfo["green_after"] = _current[6];
		extraInfo["black_before"] = _prev[1];
		extraInfo["black_after"] = _current[1];
		extraInfo["health_before"] = _prev[0];
		extraInfo["health_after"] = _current[0];
		extraInfo["collection_size"] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Count;
		extraInfo["collection_max"] = _collection_max;

		if (_evo_requirement)
		{
			extraInfo["meets_reqs"] = true;
		}
		else
		{
			extraInfo["meets_reqs"] = false;
		}

		// can_evo is true only when the superstar is exactly at its maximum level.
		if (_w.Level == _w.MaxLevel)
		{
			extraInfo["can_evo"] = true;
		}
		else
		{
			extraInfo["can_evo"] = false;
		}

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("ss_level_up", extraInfo);

        TrackLeanPlumTotalTalent();
    }

	/// <summary>
	/// Sends the level-up with the time since the previous one, then updates both the device
	/// property and the rank attribute. The attribute write schedules an experiments refresh.
	/// </summary>
	public void TrackPlayerLevelup(int _level, double _time_since_lastlevelup)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["timebetweenlevelup"] = _time_since_lastlevelup;
		Cymetec.CymetecPlatform.Instance.TrackLevelUp(_level.ToString(), extraInfo);
		SetProperty(PPT_PlayerLevel, _level);
        SetUserAttributeForLeanplum(LP_PlayerRank, _level);
    }

	/// <summary>
	/// Sends one "trainer" event of type assign or remove. Without both wrestlers only the type is
	/// sent.
	/// </summary>
	public void TrackTrainer(WrestlerItem _w_trainee, WrestlerItem _w_trainer, bool _set_trainer)
	{
		// Type: Assign or remove

		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		// x is added to the trainee's trainer count: +1 on assign, -1 on remove.
		int x = 0;
		if (_set_trainer)
		{
			x = 1;
			extraInfo["type"] = "assign";
		}
		else
		{
			x = -1;
			extraInfo["type"] = "remove";
		}
		if (_w_trainee != null && _w_trainer != null)
		{
            extraInfo["ss_id_assign"] = _w_trainer.Form.ID;
			extraInfo["ss_name_assign"] = _w_trainer.Form.Name;
			extraInfo["ss_level_assign"] = _w_trainer.Level;
			extraInfo["ss_talent_score_assign"] = _w_trainer.Talent;

			extraInfo["ss_id_receive"] = _w_trainee.Form.ID;
			extraInfo["ss_name_receive"] = _w_trainee.Form.Name;
			extraInfo["ss_level_receive"] = _w_trainee.Level;
			extraInfo["ss_talent_score_received"] = _w_trainee.Talent;
			extraInfo["ss_trainers_received"] = (_w_trainee.GetTrainerCount() + x);

			// Track each buff 
			List<BuffData> allbuffs = TrainerDataManager.Instance.GetActiveBuffAsTrainer(_w_trainer, true);
			allbuffs = TrainerDataManager.Instance.GetFilteredBuff(allbuffs, TrainerData.TrainerType.User);
			string _b_type = string.Empty;
			string _b_modi = string.Empty;
			string _b_flags = string.Empty;
			int _b_count = 1;
			bool _b_first = true;
			// Type and modifier lists grow across the loop, so buff N carries every entry up to N.
			// Example: buffs A and B give buff_type_1 "A" and buff_type_2 "A,B".
			foreach(BuffData b in allbuffs)
			{
				if(!_b_first){
					_b_type += ",";
					_b_modi += ",";
					_b_flags += ",";
				}
				_b_first = false;
				
				_b_type += b.Type.ToString();
				_b_modi += b.Effect.ToString();
                _b_flags += b.Value2.ToString();
				string key = string.Empty;
                if (b.ParamType == BuffData.BuffParamType.Absolute)
				{
					key = "buff_value_absolute_" + _b_count.ToString();
					extraInfo[key] = b.Value;
				}
                else if (b.ParamType == BuffData.BuffParamType.Percentage)
				{
					TrainerData td = TrainerDataManager.Instance.GetData(b.BuffID, true);
					key = "buff_value_percentage_" + _b_count.ToString();
					// Percentages are scaled and floored, so 0.155 is sent as 15.
					extraInfo[key] = Mathf.FloorToInt(b.Value * 100);
				}
				key = "buff_id_" + _b_count.ToString();
				extraInfo[key] = b.BuffID;
				key = "buff_type_" + _b_count.ToString();
				extraInfo[key] = _b_type;
				key = "buff_modifier_" + _b_count.ToString();
				extraInfo[key] = _b_modi;
				_b_count++;
			}
		}

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("trainer", extraInfo);
	}

	/// <summary>
	/// Sends a game transaction when the currency is in the currency database. Separately, for the
	/// listed currency IDs, stores the new total as a device property, and for soft and hard
	/// currency also as an experiments attribute.
	/// </summary>
	public void TrackCurrencyTransaction(string _currency_id, int _amount_change, int _total_amount, WPAnalyticsTransaction transaction)
	{
		CurrencyData currData = CurrencyDataManager.Instance.GetData(_currency_id, true);
		if (currData != null)
		{
			WPAnalyticsManager.Instance.TrackGameTransaction(currData.ID, currData.CurrencyNameUnlocalized,
			                                                 _amount_change,
			                                                 _total_amount,
			                                                 null,
			                                                 transaction);
		}
		// The property updates depend only on the ID, so they run even when the database has no
		// entry for it.
		if (_currency_id != null)
		{
			switch (_currency_id)
			{
				case "SoftCurrency":
					SetProperty(PPT_SC, _total_amount);
					SetUserAttributeForLeanplum(LP_SC, _total_amount);
					break;
				case "HardCurrency":
					SetProperty(PPT_HC, _total_amount);
					SetUserAttributeForLeanplum(LP_HC, _total_amount);
					break;
				case "PVPCurrency":
					SetProperty(PPT_PVPC, _total_amount);
					break;
				case "PremiumGachaToken":
					SetProperty(PPT_GachaPremium, _total_amount);
					break;
				case "PVPGachaToken":
					SetProperty(PPT_GachaPVP, _total_amount);
					break;
				case "QuestGachaToken":
					SetProperty(PPT_GachaQuest, _total_amount);
					break;
				case "SkinShardToken":
					SetProperty(PPT_SkinToken, _total_amount);
					break;
			}
		}
	}

	/// <summary>
	/// The transaction that item changes report when their caller passes none: the one named by the
	/// last SetGameTransactionParameters.
	/// </summary>
	private WPAnalyticsTransaction mGameTransaction;

	/// <summary>
	/// Replaces the stored default with a new transaction object built from these values.
	/// </summary>
	public void SetGameTransactionParameters(string _type, string _description, Dictionary<string, object> _extra = null)
	{
		mGameTransaction = new WPAnalyticsTransaction(_type, _description, _extra);
	}

	/// <summary>
	/// A null transaction gets the one last set, or a default one. A transaction flagged ignoreGameTransactions sends
	/// nothing. "time" is the seconds elapsed since the transaction started. The flattened
	/// parameters are concatenated in this order: base fields, then the transaction's extras, then
	/// the caller's extras. A key present in more than one part appears more than once in the array
	/// sent.
	/// </summary>
	public void TrackGameTransaction(string _item_id, string _item_name, double _quantity, double _balance, Dictionary<string, object> _extra = null, WPAnalyticsTransaction transaction = null)
	{
		// The transaction is picked in this order: the argument, then the stored default, then a
		// new default transaction.
		if(transaction == null) transaction = mGameTransaction ?? new WPAnalyticsTransaction();
		if(transaction == null || transaction.ignoreGameTransactions) return;

		transaction.ValidateTypeAndDescription(true);
		
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["trans_type"] = transaction.mTransactionType;
		extraInfo["trans_desc"] = transaction.mTransactionDescription;
		extraInfo["item_id"] = _item_id;
		extraInfo["item_name"] = _item_name;
		extraInfo["time"] = (double)(TFUtils.ServerTimeUtc.UnixTimestamp() - transaction.mTransactionStartTime);
		extraInfo["quantity"] = _quantity;
		extraInfo["item_balance"] = _balance;
        extraInfo["transaction_id"] = transaction.mTransactionID;		
		// Every game transaction also carries the current fight-card ticket balance.
		extraInfo[PPT_Tickets] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.FightCardGenericCurrency;

        // Before the tutorial is complete, context is forced to "tutorial". "context" is also
        // removed from the transaction's and the caller's dictionaries, so later uses of those
        // same dictionaries no longer have it.
        if (!Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            // Tutorial transactions shouldn't have false contexts.
            extraInfo["context"] = "tutorial";
            if (transaction._extra_info != null && transaction._extra_info.ContainsKey("context"))
                transaction._extra_info.Remove("context");
            if (_extra != null && _extra.ContainsKey("context"))
                _extra.Remove("context");
        }

        object[] extras = Flatten(extraInfo);
		
		if (transaction._extra_info != null)
		{
			extras = ConcatParameters(extras, Flatten(transaction._extra_info));
		}
		
		if (_extra != null)
		{
			extras = ConcatParameters(extras, Flatten(_extra));
		}
		
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("sys.game_transaction", extras);
	}

	/// <summary>
	/// Without a transaction, recruits are filed as "progression"/"Superstar Recruit". The balance
	/// is always reported as 1.
	/// </summary>
	public void TrackWrestlerRecruitGameTransaction(string _item_id, string _item_name, double _quantity, WPAnalyticsTransaction transaction, Dictionary<string, object> _extra = null)
	{
		if(transaction == null)
			transaction = new WPAnalyticsTransaction("progression", "Superstar Recruit");

		TrackGameTransaction(_item_id, _item_name, _quantity, 1, _extra, transaction);
    }

    /// <summary>
    /// Reports each currency with a positive amount under a "rewards"/"tutorial" transaction,
    /// sending the amount as both the change and the balance.
    /// </summary>
    public void TrackStartingQuantities()
    {
        WPAnalyticsTransaction transaction =new WPAnalyticsTransaction("rewards", "tutorial");
        foreach (KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> keyValuePair in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory)
        {
            string _currency = keyValuePair.Key;
            int numberOfInstances = (int)keyValuePair.Value;
            if (numberOfInstances > 0)
            {
                TrackCurrencyTransaction(_currency, numberOfInstances, numberOfInstances, transaction);
            }
        }
    }

    /// <summary>
    /// Sends a "game_crash" event with the error, the current scene and, in the front end, the open
    /// menu. Any exception, including one from the send itself, is swallowed so that reporting
    /// cannot raise a second error.
    /// </summary>
    public void TrackErrorNotification(string _err_type, string _err_no_str, string _err_header, string _err_message)
    {
        var extraInfo = new Dictionary<string, object>();

        try
        {
            extraInfo["type"] = _err_type;
            extraInfo["error_header"] = _err_header;
            extraInfo["error_message"] = _err_message;
            extraInfo["error_number"] = _err_no_str;

            var scene = LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene();
            extraInfo["scene"] = scene.ToString();

            if(LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
            {
                extraInfo["menu"] = Singleton<BottomMenuController>.Instance.GetCurrentMenu();
			}

			Cymetec.CymetecPlatform.Instance.TrackCustomEvent("game_crash", extraInfo);
        }
        catch
        {
            // ignore any issues
        }
    }

    /// <summary>
    /// Static, so they are shared by every instance. stopwatch1 holds the time of the last report
    /// and stopwatch2 the time of the first.
    /// </summary>
    private static float? stopwatch1;
    private static float? stopwatch2;

    /// <summary>
    /// The first call also sends a "START" event with zeros. Each call sends the time since the
    /// previous call and since the first. Example: calls at 2.0 s and 3.5 s give 0/0 and then
    /// 1.5/1.5.
    /// </summary>
    public void ReportStartupTime(string label)
    {
        var now = Time.realtimeSinceStartup;

        if (stopwatch1 == null)
        {
            stopwatch1 = now;
        }

        if (stopwatch2 == null)
        {
            stopwatch2 = now;

            TrackStartupTimingEvent("START", 0f, 0f);
        }

        float ltime = now - stopwatch1.Value;
        float ttime = now - stopwatch2.Value;

        TrackStartupTimingEvent(label, ltime, ttime);

        stopwatch1 = now;
    }

    /// <summary>
    /// Sends one "startup_timing" event with the values as given.
    /// </summary>
    public void TrackStartupTimingEvent(string _phase_completed, float _phase_time, float _total_time)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["phase_completed"] = _phase_completed;
        dict["phase_time"] = _phase_time;
        dict["total_time"] = _total_time;

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("startup_timing", dict);
    }

    /// <summary>
    /// Sends one "bp_processing" event with the details text and the memory figure as given.
    /// </summary>
    public void TrackStartupBPProcessingEvent(string sDetails, Int64 nMemUsed)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["details"] = sDetails;
        dict["mem_used"] = nMemUsed;

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("bp_processing", dict);
    }

    /// <summary>
    /// Sends one "framerate" event with the scene's frame-rate statistics as given.
    /// </summary>
    public void TrackFramerate(string _scene, float _fps_average, float _fps_low, float _fps_high, int _fps_samples, float _fps_stddev)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["scene"] = _scene;
        dict["fps_average"] = _fps_average;
        dict["fps_low"] = _fps_low;
        dict["fps_high"] = _fps_high;
        dict["fps_samples"] = _fps_samples;
        dict["fps_stddev"] = _fps_stddev;
        Cymetec.CymetecPlatform.Instance.TrackCustomEvent("framerate", dict);
    }

	/// <summary>
	/// The bool overload does not go through SetDeviceProperty; it records a high-priority
	/// DeviceProperty event under the name.
	/// </summary>
	public void SetProperty(string _name, bool _value)
	{
		Cymetec.AnalyticsService.Instance.TrackEvent(Cymetec.AnalyticsEventType.DeviceProperty, _name, Cymetec.AnalyticsEventPriority.High, _name, true);
	}
	
	public void SetProperty(string _name, int _value)
	{
		Cymetec.AnalyticsService.Instance.SetDeviceProperty(_name, _value);
	}
	
	public void SetProperty(string _name, string _value)
	{
		Cymetec.AnalyticsService.Instance.SetDeviceProperty(_name, _value);
	}
	
	/// <summary>
	/// Clearing means setting the device property to null.
	/// </summary>
	public void ClearProperty(string _name)
	{
		Cymetec.AnalyticsService.Instance.SetDeviceProperty(_name, null);
	}
	
	/// <summary>
	/// Clears each listed property. The player name is then set to the text "null" rather than
	/// cleared.
	/// </summary>
	public void ClearDevicePropertiesForUser()
	{
		string[] clearProperties = {
			PPT_PlayerLevel,
			PPT_HC,
			PPT_SC,
			PPT_PosterBalance,
			PPT_RosterCount,
			PPT_EvoTokens,
			PPT_GachaPremium,
			PPT_GachaPVP,
			PPT_GachaAlliance,
			PPT_GachaQuest,
			PPT_SkinToken,
			PPT_AllianceID,
			PPT_AllianceName,
			PPT_PVPC,
			PPT_AllianceRank,
			PPT_AllianceRole,

			PPT_EloScore,
			PPT_PvpPoints,
            PPT_AssetBundle,
            PPT_Marketing,

            // Leanplum variables
            LP_PlayerRank,
            LP_HC,
            LP_SC,
            LP_HealthPack,
            LP_SS_Count,
            LP_Highest_SS,
            LP_SKU,
            LP_Last_Recruited_SS,
            LP_FAILED_COUNT,
            LP_COMPLETED_QUEST,
            LP_COMPLETED_BOOK,
            LP_COMPLETED_CHAPTER
		};
		
		foreach (string prop in clearProperties)
		{
			ClearProperty(prop);
		}

		SetProperty(PPT_PlayerName, "null");
	}

	/// <summary>
	/// Rebuilds the device properties and experiments attributes from saved player, resource,
	/// alliance and tournament data.
	/// </summary>
	public void PopulateDevicePropertiesForUser()
	{
		WPPlayerData playerData = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
		
		SetProperty(PPT_PlayerName, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name);
		SetProperty(PPT_PlayerLevel, playerData.GetPlayerRank());
        SetProperty(PPT_AssetBundle, KFFLODManager.IsLowEndDevice() ? "low" : "high");
		
		WPResourceData resourceData = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
		SetProperty(PPT_HC, resourceData.HardCurrency);
		SetProperty(PPT_SC, resourceData.SoftCurrency);
		SetProperty(PPT_RosterCount, resourceData.Wrestlers.Count);


        // Counts of zero are skipped, so the alliance-gacha entry, added as 0, is never sent.
        Dictionary<string,int> dict = new Dictionary<string, int>();
        dict.Add(PPT_PosterBalance, resourceData.GetTotalPosterCount());
        dict.Add(PPT_EvoTokens, resourceData.GetAllTokenCount());
        dict.Add(PPT_GachaPremium, resourceData.GetCurrencyAmount("PremiumGachaToken"));
        dict.Add(PPT_GachaPVP, resourceData.GetCurrencyAmount("PVPGachaToken"));
        dict.Add(PPT_GachaQuest, resourceData.GetCurrencyAmount("QuestGachaToken"));
        dict.Add(PPT_SkinToken, resourceData.GetCurrencyAmount("SkinShardToken"));
        dict.Add(PPT_GachaAlliance, 0);
        foreach (KeyValuePair<string,int> kvp in dict)
        {
            if (kvp.Value > 0)
                SetProperty(kvp.Key, kvp.Value);
        }

		AllianceData otherAlliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		// Alliance properties are set only for an alliance with a real name. PPT_PVPC receives the
		// member count, and rank and role are set only when permissions are found.
		if (otherAlliance != null && otherAlliance.hasRealAllianceName())
		{
			SetProperty(PPT_AllianceID, otherAlliance.ID);
			SetProperty(PPT_AllianceName, otherAlliance.Name);
			SetProperty(PPT_PVPC, otherAlliance.MemberCount);
			AllianceUserData allianceUser = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
			FactionPermissionData permission = allianceUser == null ? null : FactionPermissionsDataManager.GetMemberPermissions(allianceUser);
			if (permission != null)
			{
				SetProperty(PPT_AllianceRank, permission.FactionRank);
				SetProperty(PPT_AllianceRole, permission.ID);
			}
		}

		if(ICMultiplayer.lastTournamentPlayerData != null)
			SetProperty(PPT_EloScore, (int)ICMultiplayer.lastTournamentPlayerData.rankpoint);
		if(ICMultiplayer.lastTournamentPlayerData != null)
			SetProperty(PPT_PvpPoints, (int)ICMultiplayer.lastTournamentPlayerData.fame);

        ForceUpdateUserAttributeForLeanplum();
    }

	/// <summary>
	/// Looks up the alliance rank by name, using the multiplayer player name when none is given; a
	/// player not found is reported as rank 1.
	/// </summary>
	public int GetRankInAlliance(string _name = null)
    {
		string tmpName = _name;
		if (string.IsNullOrEmpty(tmpName))
			tmpName = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;
		AllianceUserData user = Singleton<AllianceManager>.Instance.GetAllianceUserData(tmpName);
		if (user != null)
			return user.Rank;
		return 1;
	}
	
	/// <summary>
	/// Sends the chat message through the analytics service as "sys.chat". The recipient fills the
	/// recipient, room ID and room name, and _mes must be non-null for its length.
	/// </summary>
	public void TrackChatEvent(string _recipient, string _mes)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		
		extraInfo["recipient_id"] = _recipient;
		extraInfo["message_length"] = _mes.Length;
		extraInfo["message"] = _mes;
		extraInfo["room_id"] = _recipient;
		extraInfo["room_name"] = _recipient;
		
		Cymetec.AnalyticsService.Instance.TrackEvent(Cymetec.AnalyticsEventType.Game, "sys.chat", Cymetec.AnalyticsEventPriority.High, Flatten(extraInfo));
	}
	
	/// <summary>
	/// Sends a chat report as "sys.chat.report"; _message must be non-null for its length.
	/// </summary>
	public void TrackChatReportEvent(string _reported, string _reporter, long _timestamp, string _message)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		
		extraInfo["reported_id"] = _reported;
		extraInfo["reporter_id"] = _reporter;
		extraInfo["message_length"] = _message.Length;
		extraInfo["message"] = _message; 
		extraInfo["timestamp"] = _timestamp; 
		
		Cymetec.AnalyticsService.Instance.TrackEvent(Cymetec.AnalyticsEventType.Game, "sys.chat.report", Cymetec.AnalyticsEventPriority.High, Flatten(extraInfo));
	}

	/// <summary>
	/// Routes help events to the V2 format when DevFactionV2_Active is on, and to the older format
	/// otherwise.
	/// </summary>
	public void TrackAllianceHelpData(string _type, string _ss_id, string _ss_name)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["ss_id"] = _ss_id;
		extraInfo["ss_name"] = _ss_name;
		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevFactionV2_Active)
		{
			TrackAllianceDataV2(_type, extraInfo, null);
		}
		else
		{
			TrackAllianceData(_type, -1, extraInfo);
		}
	}

	/// <summary>
	/// With the V2 flag the call is handed to TrackAllianceDataV2 and _rank is unused. Otherwise it
	/// sends the older "alliance" event and sets the rank property.
	/// </summary>
	public void TrackAllianceData(string _type, int _rank = -1, Dictionary<string, object> _extra = null)
    {
		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevFactionV2_Active)
		{
			TrackAllianceDataV2(_type, _extra, null);
			return;
		}
		
        Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		
        extraInfo["type"] = _type;
        extraInfo["id"] = string.Empty;
		extraInfo["alliance_level"] = Singleton<AllianceManager>.Instance.PlayerRank;
        extraInfo[PPT_AllianceRole] = Singleton<AllianceManager>.Instance.PlayerRole;

        var tournament = ICMultiplayer.lastActiveTournamentEntry;
        if (tournament != null)
        {
            extraInfo["season_id"] = tournament.SeasonID;
            extraInfo["tournament_id"] = tournament.TournamentID;
        }

		int rank = _rank;
		if (rank < 0)
			rank = GetRankInAlliance(null);
		// Ranks 4 to 1 map to Leader, Officer, Enforcer and Recruit; any other value gets the
		// default label.
		switch (rank)
		{
			case 4:
				extraInfo[PPT_AllianceRank] = "Leader";
				break;
			case 3:
				extraInfo[PPT_AllianceRank] = "Officer";
				break;
			case 2:
				extraInfo[PPT_AllianceRank] = "Enforcer";
				break;
			case 1:
				extraInfo[PPT_AllianceRank] = "Recruit";
				break;
			default:
				extraInfo[PPT_AllianceRank] = "Unkown";
				break;
		}

		extraInfo["boost_enabled"] = false;
		extraInfo["boost_id"] = string.Empty;

        if (Singleton<AllianceManager>.Instance.PlayerAlliance != null)
        {
            extraInfo[PPT_AllianceName] = Singleton<AllianceManager>.Instance.PlayerAlliance.Name;
            extraInfo["id"] = Singleton<AllianceManager>.Instance.PlayerAlliance.ID;
        }
        else
        {
            extraInfo[PPT_AllianceName] = string.Empty;
        }

		object[] extras = Flatten(extraInfo);
		
		if (_extra != null)
		{
			extras = ConcatParameters(extras, Flatten(_extra));
		}

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("alliance", extras);
		// The property receives the numeric rank, not its label.
		WPAnalyticsManager.Instance.SetProperty(PPT_AllianceRank, rank);
    }

	/// <summary>
	/// Wraps a help event for the V2 format, always bypassing the flag check.
	/// </summary>
	public void TrackAllianceHelpDataV2(string _type, string _ss_id, string _ss_name)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["ss_id"] = _ss_id;
		extraInfo["ss_name"] = _ss_name;
		
		TrackAllianceDataV2(_type, extraInfo, null);
	}

	/// <summary>
	/// Sends an "attribute" event. The caller's attribute_type is appended after the base null one,
	/// so the key appears twice in the array sent.
	/// </summary>
	public void TrackAllianceAttributeDataV2(string _attribute_type)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		extraInfo["attribute_type"] = _attribute_type;
		
		TrackAllianceDataV2("attribute", extraInfo, null);
	}
	
	/// <summary>
	/// Sends a "join_war" event for the player's alliance.
	/// </summary>
	public void TrackAllianceDataJoinedWar()
	{
		TrackAllianceDataV2("join_war");
	}
	
	/// <summary>
	/// Reports on _adata or, by default, the player's alliance; with neither, nothing is sent.
	/// Device properties are then updated from the same data.
	/// </summary>
	public void TrackAllianceDataV2(string _type, Dictionary<string, object> _extra = null, AllianceData _adata = null)
	{
		AllianceData targetAlliance = _adata;
		if (targetAlliance == null)
			targetAlliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		if (targetAlliance == null)
			return;

		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		AllianceUserData allianceUser = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID);
		FactionPermissionData permission = null;
		if (allianceUser != null)
			permission = FactionPermissionsDataManager.GetMemberPermissions(allianceUser);

		extraInfo["type"] = _type;
		extraInfo["id"] = targetAlliance.ID;
		extraInfo["alliance_level"] = targetAlliance.Level;

		var tournament = ICMultiplayer.lastActiveTournamentEntry;
		if (tournament != null)
		{
			extraInfo["season_id"] = tournament.SeasonID;
			extraInfo["tournament_id"] = tournament.TournamentID;
		}

		extraInfo["boost_enabled"] = false;
		extraInfo["boost_id"] = string.Empty;
		extraInfo["members"] = targetAlliance.MemberCount;
		extraInfo["privacy"] = targetAlliance.RecruitmentStatus;
		extraInfo["power"] = (int)targetAlliance.Power;
		extraInfo["recruiting_message"] = targetAlliance.Description;
		extraInfo["attribute_type"] = null;

		object[] extras = Flatten(extraInfo);
		
		if (_extra != null)
		{
			extras = ConcatParameters(extras, Flatten(_extra));
		}
		
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("alliance", extras);

		// "Leave" clears every alliance property. Any other type refreshes them, and rank and role
		// are refreshed only when permissions are found.
		if (_type == "Leave")
		{
			WPAnalyticsManager.Instance.ClearProperty(WPAnalyticsManager.PPT_PVPC);
			WPAnalyticsManager.Instance.ClearProperty(WPAnalyticsManager.PPT_AllianceRank);
			WPAnalyticsManager.Instance.ClearProperty(WPAnalyticsManager.PPT_AllianceRole);
			WPAnalyticsManager.Instance.ClearProperty(WPAnalyticsManager.PPT_AllianceID);
			WPAnalyticsManager.Instance.ClearProperty(WPAnalyticsManager.PPT_AllianceName);
			
		}
		else
		{
			WPAnalyticsManager.Instance.SetProperty(WPAnalyticsManager.PPT_PVPC, (int)extraInfo["members"]);
			if (permission != null)
			{
				WPAnalyticsManager.Instance.SetProperty(WPAnalyticsManager.PPT_AllianceRank, permission.FactionRank);	
				WPAnalyticsManager.Instance.SetProperty(WPAnalyticsManager.PPT_AllianceRole, permission.ID);	
			}
			WPAnalyticsManager.Instance.SetProperty(WPAnalyticsManager.PPT_AllianceID, (string)extraInfo["id"]);
			WPAnalyticsManager.Instance.SetProperty(WPAnalyticsManager.PPT_AllianceName, targetAlliance.Name);
		}
	}

    /// <summary>
    /// Sends the tutorial step with the time since the previous step, then resets that timer, so
    /// the order of the two calls matters.
    /// </summary>
    public void TrackFteFlowData(int _index, string _name, bool _ftue_complete)
    {
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();

		extraInfo["step_name"] = _name;

		Cymetec.CymetecPlatform.Instance.TrackFteFlow(_index, _ftue_complete, false, (int)Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetTimeSinceLastFTEComplete, extraInfo);

        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SetTimeForFTE();
    }

	/// <summary>
	/// Joins two flat arrays, returning additional itself when extras is null.
	/// </summary>
	private object[] ConcatParameters(object[] extras, params object[] additional)
    {
        if (extras == null)
        {
            return additional;
        }
        var param = new object[extras.Length + additional.Length];
        extras.CopyTo(param, 0);
        additional.CopyTo(param, extras.Length);
        return param;
    }

    /// <summary>
    /// Turns a dictionary into alternating key and value entries. Example: {a:1, b:2} becomes ["a",
    /// 1, "b", 2], in the dictionary's enumeration order.
    /// </summary>
    private object[] Flatten(Dictionary<string, object> parameters)
    {
        object[] param = new object[parameters.Count*2];
        int i = 0;
        foreach (var kvp in parameters)
        {
            param[i] = kvp.Key;
            param[i+1] = kvp.Value;
            i += 2;
        }
        return param;
    }

	/// <summary>
	/// Pairs a location with a context string; the desc constants are the context values sent as
	/// "context".
	/// </summary>
	public class ProposalContext
	{
		public const string descContinue = "continue";
		public const string descRevive = "revive";
		public const string descLoot = "loot";
		public const string descStore = "store";
		public const string descResetDefense = "reset_defense";
		public const string descPurchaseLogo = "purchase_logo";
		public const string descPurchaseSkin = "purchase_skin";
		
		public ProposalLocationType location;
		public string context;
		
		public ProposalContext(ProposalLocationType inLocation, string inContext)
		{
			location = inLocation;
			context = inContext;
		}
	}
	
	/// <summary>
	/// For these proposal enums, member names are sent as text, so renaming a member changes the
	/// reported value.
	/// </summary>
	public enum ProposalLocationType
	{
		store = 0,
		roster = 1,
		loot = 2,
		map = 3,
		pvp = 4,
		battle = 5,
		faction = 6,
		home = 7,
	}
	
	public enum ProposalType
	{
		offer = 0,
		cash = 1,
		gold = 2,
		health = 3,
		fight_card = 4,
	}
	
	public enum ProposalActionType
	{
		load = 0,
		open = 1,
		accept = 2,
		decline = 3,
		complete = 4,
	}
	
	/// <summary>
	/// Sends one "proposal" event. Optional fields are left out when negative or empty, while cost
	/// currency and quantity are always sent.
	/// </summary>
	public void TrackProposal(string proposalID, ProposalLocationType location, string context, ProposalType proposalType, ProposalActionType action, string costCurrency, int costCurrencyQuantity, int order = -1, int timeInitial = -1, int timeRemaining = -1, string sku = null, string specialID = null, string transactionID = null, string header = null, string description = null, string benefitCurrency = null, int benefitCurrencyQuantity = -1, string featuredItem = null)
	{
        Dictionary<string, object> param = new Dictionary<string, object>();
		param["proposal_id"] = proposalID;
		param["location"] = location.ToString();
		param["type"] = proposalType.ToString();
		param["action"] = action.ToString();
		param["context"] = context;
		// Order is sent 1-based, so 0 becomes 1.
		if (order >= 0) {
			param["order"] = order + 1;
		}
		if (timeInitial >= 0) {
			param["time_initial"] = timeInitial;
		}
		if (timeRemaining >= 0) {
			param["time_remaining"] = timeRemaining;
		}
		if (!string.IsNullOrEmpty(sku)) {
            param["sku"] = sku;
		}
		if (!string.IsNullOrEmpty(specialID)) {
			param["special_id"] = specialID;
		}
		if (!string.IsNullOrEmpty(transactionID)) {
            param["transaction_id"] = transactionID;
		}
		if (!string.IsNullOrEmpty(header)) {
            param["header"] = header;
		}
		if (!string.IsNullOrEmpty(description)) {
            param["description"] = description;
		}
        param["cost_currency"] = costCurrency;
        param["cost_currency_quantity"] = costCurrencyQuantity;
		if (!string.IsNullOrEmpty(benefitCurrency)) {
			param["benefit_currency"] = benefitCurrency;
		}
		if (benefitCurrencyQuantity >= 0) {
            param["benefit_currency_quantity"] = benefitCurrencyQuantity;
		}
		if (!string.IsNullOrEmpty(featuredItem)) {
            param["featured_item"] = featuredItem;
		}
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("proposal", param);
	}

	/// <summary>
	/// Reports an offer only when its hard-currency package is in the store database; otherwise
	/// nothing is sent.
	/// </summary>
	public void TrackProposal_Offer(OffersData offersData, ProposalContext context, ProposalActionType action, int order, string taglineText = null, string bodyText = null, int timeInitial = -1, int timeRemaining = -1, string analyticsTransactionId = null)
	{
		if (offersData != null) {
			StoreData storeData = null;
			if (StoreDataManager.Instance.ContainsKey(offersData.HardCurrencyPackageID)) {
				storeData = StoreDataManager.Instance.GetData(offersData.HardCurrencyPackageID, true);
			}
			if (storeData != null) {
				string costCurrency = storeData.CurrencyConvertFrom;
				int costCurrencyQuantity = storeData.GetCostCurrencyQuantity();
				string benefitCurrency = storeData.CurrencyConvertTo;
				int benefitCurrencyQuantity = storeData.GetBenefitCurrencyQuantity();
				string featuredItem = offersData.GetFeaturedItem();
				
				// Cost quantity is negated as an outflow, and the transaction ID is sent only for
				// the complete action.
				WPAnalyticsManager.Instance.TrackProposal(offersData.ID, context.location, context.context, WPAnalyticsManager.ProposalType.offer, action, costCurrency, -costCurrencyQuantity, order, timeInitial, timeRemaining, storeData.ProductID, offersData.ID, (action == ProposalActionType.complete) ? analyticsTransactionId : null,
				                                          taglineText, bodyText, benefitCurrency, benefitCurrencyQuantity, featuredItem);
			}
		}
	}
	
	/// <summary>
	/// Cash proposal from store data, using the product ID as the SKU and no special ID.
	/// </summary>
	public void TrackProposal_Cash(StoreData storeData, ProposalContext context, ProposalActionType action, int order, string taglineText = null, string bodyText = null, string featuredItem = null, string analyticsTransactionId = null)
	{
		if (storeData != null)
		{
			string costCurrency = storeData.CurrencyConvertFrom;
			int costCurrencyQuantity = storeData.GetCostCurrencyQuantity();
			string benefitCurrency = storeData.CurrencyConvertTo;
			int benefitCurrencyQuantity = storeData.GetBenefitCurrencyQuantity();
			
			WPAnalyticsManager.Instance.TrackProposal(storeData.ID, context.location, context.context, WPAnalyticsManager.ProposalType.cash, action, costCurrency, -costCurrencyQuantity, order, -1, -1, storeData.ProductID, null, (action == ProposalActionType.complete) ? analyticsTransactionId : null,
			                                          taglineText, bodyText, benefitCurrency, benefitCurrencyQuantity, featuredItem);
		}
	}
	
	/// <summary>
	/// Reports as a gold proposal unless the benefit currency is a fight-card token or a health
	/// pack. It sends no SKU or special ID.
	/// </summary>
	public void TrackProposal_Gold(StoreData storeData, ProposalContext context, ProposalActionType action, int order, string taglineText = null, string bodyText = null, string featuredItem = null, string analyticsTransactionId = null)
	{
		if (storeData != null)
		{
			string costCurrency = storeData.CurrencyConvertFrom;
			int costCurrencyQuantity = storeData.GetCostCurrencyQuantity();
			string benefitCurrency = storeData.CurrencyConvertTo;
			int benefitCurrencyQuantity = storeData.GetBenefitCurrencyQuantity();
			
			WPAnalyticsManager.ProposalType proposalType = WPAnalyticsManager.ProposalType.gold;
			CurrencyData currencyData = CurrencyDataManager.Instance.GetData(benefitCurrency, true);
			
			if (currencyData != null) {
				if (currencyData.CurrencyCategory == CurrencyCategoryEnum.FightCardToken) {
					proposalType = WPAnalyticsManager.ProposalType.fight_card;
				}
				else if (currencyData.CurrencyCategory == CurrencyCategoryEnum.HealthPack) {
					proposalType = WPAnalyticsManager.ProposalType.health;
				}
			}
			
			WPAnalyticsManager.Instance.TrackProposal(storeData.ID, context.location, context.context, proposalType, action, costCurrency, -costCurrencyQuantity, order, -1, -1, null, null, (action == ProposalActionType.complete) ? analyticsTransactionId : null,
			                                          taglineText, bodyText, benefitCurrency, benefitCurrencyQuantity, featuredItem);
		}
	}
	
	public void TrackMissionProgress(MissionInfo _mis, string _action)
	{
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		// action – this describes what action the player did that resulted in a mission action being tracked. 
		//          Possible values include: load, complete, discard, progress.
		if (_mis == null) return;

		// Only the four known actions are recorded; any other action leaves the key out.
		if (_action != null && (_action == "load" || _action == "complete" || _action == "discard" || _action == "progress"))
		{
			extraInfo["action"] = _action;
		}
		extraInfo["mission_system"] = _mis.Data.Category;
		extraInfo["mission_id"] = _mis.ID;
		extraInfo["mission_name"] = _mis.Title;
		extraInfo["mission_description"] = _mis.Description;
		extraInfo["reward_item"] = string.Empty;
		// Reward fields default to an empty item and quantity 0 when the mission has no reward
		// entry.
		extraInfo["reward_quantity"] = 0;
		if (_mis.rewardEntry != null) {
			extraInfo["reward_quantity"] = _mis.rewardEntry.Amount;
			if (_mis.rewardEntry.ItemRewarded != null) {
				extraInfo["reward_item"] = _mis.rewardEntry.ItemRewarded.GetItemID();
			}
		}
		extraInfo["condition"] = _mis.Data.Condition;
		extraInfo["condition_quantity"] = _mis.Target;
		extraInfo["condition_progress"] = _mis.Progress;
		//        ss_requirement – when the mission requires a specific superstar, this is value is where you store the Superstar ID. This can be a value like "n/a".
		//        action_requirement – when the mission requires a specific action to happen like level up, draw a specific type of gem, etc. This can be a value like "Black Gem" or "Level a superstar".
		switch (_mis.Type)
		{
			// Which of Y and Z holds the superstar requirement and which the action requirement
			// depends on the mission type; unlisted types send neither key.
			case MissionType.Moves_Levelup:
				if (!string.IsNullOrEmpty(_mis.Data.Y))
				{
					extraInfo["ss_requirement"] = _mis.Data.Y;
				}
				if (!string.IsNullOrEmpty(_mis.Data.Z))
				{
					extraInfo["action_requirement"] = _mis.Data.Z;
				}
				break;
			case MissionType.Victory:
				extraInfo["ss_requirement"] = _mis.Data.Z;
				if (!string.IsNullOrEmpty(_mis.Data.Y))
				{
					extraInfo["action_requirement"] = _mis.Data.Y;
				}
				break;
			case MissionType.Posters:
				extraInfo["ss_requirement"] = _mis.Data.Y;
				break;
			case MissionType.SS_Levelup:
				extraInfo["ss_requirement"] = _mis.Data.Z;
				if (!string.IsNullOrEmpty(_mis.Data.Y))
				{
					extraInfo["action_requirement"] = _mis.Data.Y;
				}
				break;
			case MissionType.UseItem:
				extraInfo["action_requirement"] = _mis.Data.Y;
				break;
			case MissionType.Loot:
				extraInfo["action_requirement"] = _mis.Data.Y;
				break;
			case MissionType.Enhance:
				extraInfo["ss_requirement"] = _mis.Data.Y;
				break;
			case MissionType.Moves:
				extraInfo["ss_requirement"] = _mis.Data.Y;
				extraInfo["action_requirement"] = _mis.Data.Z;
				break;
		}

		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("mission", extraInfo);
	}

    /// <summary>
    /// Fires a named event to the experiments side only after the tutorial is complete. The
    /// parameter is added only when both its name and value are non-empty.
    /// </summary>
    public void TriggerInterstitialForLeanPlum(string name, string paramName = "", string paramVal = "")
    {
		if (Singleton<TutorialController>.HasInstance && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(paramName) && !string.IsNullOrEmpty(paramVal))
            {
                dict[paramName] = paramVal;
            }
			Cymetec.CymetecPlatform.Instance.TrackCustomEvent(name, dict, true);
		}
    }

    /// <summary>
    /// Sends the ID of the current active quest, so a quest must be active when this is called.
    /// </summary>
    public void TrackQuestFailForLeanPlum()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["quest_fail"] = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID;
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("track.quest_fail", dict, true);
    }

    /// <summary>
    /// Sets the attribute at once. With forceUpdate, it also schedules the shared delayed content
    /// refresh.
    /// </summary>
    public void SetUserAttributeForLeanplum(string atr_name, int val, bool forceUpdate = true)
	{
        Cymetec.CymetecPlatform.Instance.SetProfileCustomProperty(atr_name, val, true);
        if (forceUpdate)
        {
            StartCoroutine(UpdateLeanplumVariables());
        }
    }
	
	public void SetUserAttributeForLeanplum(string atr_name, float val, bool forceUpdate = true)
	{
        Cymetec.CymetecPlatform.Instance.SetProfileCustomProperty(atr_name, val, true);
        if (forceUpdate)
        {
            StartCoroutine(UpdateLeanplumVariables());
        }
	}

    /// <summary>
    /// True while a refresh is pending; it makes extra requests in that window do nothing.
    /// </summary>
    bool alreadyCalledForceUpdate;
    /// <summary>
    /// Waits 6 seconds and then refreshes experiment content once. Calls during the wait are
    /// dropped, so a burst of attribute writes leads to a single refresh.
    /// </summary>
    IEnumerator UpdateLeanplumVariables()
    {
        if (alreadyCalledForceUpdate == true)
        {
            yield break;
        }
        alreadyCalledForceUpdate = true;

        yield return new WaitForSeconds(6f);

        alreadyCalledForceUpdate = false;

        Cymetec.CymetecPlatform.Instance.ForceExperimentsContentUpdate();
    }

	/// <summary>
	/// String overload of the attribute setter; it behaves the same as the numeric ones.
	/// </summary>
	public void SetUserAttributeForLeanplum (string atr_name, string val, bool forceUpdate = true)
	{
        Cymetec.CymetecPlatform.Instance.SetProfileCustomProperty(atr_name, val, true);
        if (forceUpdate)
        {
            StartCoroutine(UpdateLeanplumVariables());
        }
    }

    /// <summary>
    /// Sets the highest-talent superstar without a refresh, then the roster count with one.
    /// </summary>
    public void SetUserAttributeForLeanplumSS()
    {
		var ss = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetHighestTalentSS();
		if (ss != null) {
			SetUserAttributeForLeanplum (LP_Highest_SS, ss.Form.ID, false);
		}
		SetUserAttributeForLeanplum(LP_SS_Count, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Count);
    }

    /// <summary>
    /// Pushes currency, rank and health packs without a refresh. The superstar step that follows
    /// schedules one.
    /// </summary>
    public void ForceUpdateUserAttributeForLeanplum()
    {
		SetUserAttributeForLeanplum(LP_HC, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency, false);
        SetUserAttributeForLeanplum(LP_SC, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency, false);
        SetUserAttributeForLeanplum(LP_PlayerRank, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetPlayerRank(), false);
        SetUserAttributeForLeanplum(LP_HealthPack, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack, false);

        // Get the Most Tal SS and Get the Number SS Collected.
        SetUserAttributeForLeanplumSS();
    }

    // Marketing
    #region Marketing

	public void TrackLeanPlumLastPurchase(int _usd_amount)
	{
		// The amount is in cents. Example: 499 sends 4.99 as both the marketing event value and
		// the "lp.last_purchase" attribute.
		float dollar = _usd_amount / 100f;

		Dictionary<string, object> dict = new Dictionary<string, object>() { { "dollar_amount", dollar } };
		TrackLeanPlumMarketingEvent(LP_LAST_PURCHASE, dict);

		SetUserAttributeForLeanplum(LP_LAST_PURCHASE_UA, dollar);
	}

	/// <summary>
	/// Records the last recruit's class and rarity, then refreshes the talent and roster-count
	/// attributes.
	/// </summary>
	public void TrackLeanPlumLastRecruite(string _class, int _rarity_index)
	{
		Dictionary<string, object> dict =new Dictionary<string, object>() { {"class", _class}, {"rarity", _rarity_index} };
		TrackLeanPlumMarketingEvent(LP_SS_LAST_RECRUIT, dict);

		// Attribute keys get an extra "lp." prefix, e.g. "lp.last_recruit.class".
		string key = "lp." + LP_SS_CLASS_LAST_RECRUIT;
		SetUserAttributeForLeanplum(key, _class, false);
		key = "lp." + LP_SS_RARITY_LAST_RECRUIT;
		SetUserAttributeForLeanplum(key, _rarity_index);

        TrackLeanPlumTotalTalent(false);

        TrackLeanPlumSSCount();
    }

	/// <summary>
	/// Sends total and average talent over non-null wrestlers. It then refreshes the per-superstar
	/// rarity and level attributes, which run even when PlayerInfoScript is missing because each
	/// checks for it itself.
	/// </summary>
	public void TrackLeanPlumTotalTalent(bool _force_update = true)
    {
		if (Singleton<PlayerInfoScript>.HasInstance)
        {
			int total_talent = 0;
			int avg_talent = 0;
			int superstar_count = 0;
			foreach (WrestlerItem w_data in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
            {
                if (w_data != null)
                {
                    total_talent += w_data.Talent;
					superstar_count++;
                }
            }
			// Integer average, so a total of 100 over 3 superstars gives 33. An empty roster gives
			// 0.
			avg_talent = (superstar_count > 0) ? (total_talent / superstar_count) : 0;

			Dictionary<string, object> dict = new Dictionary<string, object>() { { "total", total_talent }, { "average", avg_talent } };
			TrackLeanPlumMarketingEvent(LP_TALENT, dict);
			
			string key = "lp." + LP_TALENT_TOTAL;
			SetUserAttributeForLeanplum(key, total_talent, false);
			key = "lp." + LP_TALENT_AVERAGE;
			SetUserAttributeForLeanplum(key, avg_talent, _force_update);
		}

		TrackLeanPlumSSRecruited();
		TrackLeanPlumSSLevel();
	}

	/// <summary>
	/// Counts superstars by main gem type and by tier rarity, then sends one event and one
	/// attribute per bucket for each grouping.
	/// </summary>
	public void TrackLeanPlumSSCount(bool _force_update = true)
    {
		if (Singleton<PlayerInfoScript>.HasInstance)
        {
            Dictionary<string, int> dictClass = new Dictionary<string, int>();
			Dictionary<string, int> dictRarity = new Dictionary<string, int>();
            foreach (WrestlerItem w_data in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
            {
                if (w_data != null)
                {
                    GemType type = w_data.GetMainGemType();
                    string s = type.ToString();
                    if (!dictClass.ContainsKey(s))
                    {
                        dictClass[s] = 0;
                    }
                    dictClass[s] = dictClass[s] + 1;

                    string r = w_data.Form.TierRarityToString();
                    if(!dictRarity.ContainsKey(r))
                    {
						dictRarity[r] = 0;
                    }
					dictRarity[r] = dictRarity[r] + 1;
                }
            }

			Dictionary<string, object> dict = new Dictionary<string, object>();
			foreach(var kvp in dictClass)
			{
				dict[kvp.Key] = kvp.Value;
				string key = "lp." + LP_SS_HAVE_CLASS + "." + kvp.Key;
				SetUserAttributeForLeanplum(key, kvp.Value, false);
			}
			TrackLeanPlumMarketingEvent(LP_SS_HAVE_CLASS, dict);
			dict.Clear();

			var count = 0;
			foreach(var kvp in dictRarity)
			{
				dict[kvp.Key] = kvp.Value;
				string key = "lp." + LP_SS_HAVE_RARITY + "." + kvp.Key;
				++count;
				bool flag = false;
				// With _force_update, only the last rarity attribute requests a refresh; class
				// attributes never do.
				if (_force_update) {
					flag = (count >= dictRarity.Count);
				}
				SetUserAttributeForLeanplum(key, kvp.Value, flag);
			}
			TrackLeanPlumMarketingEvent(LP_SS_HAVE_RARITY, dict);
		}
	}

    /// <summary>
    /// Maps each superstar group ID to its tier rarity, sends the event, then one attribute per
    /// group.
    /// </summary>
    public void TrackLeanPlumSSRecruited()
    {
        if (Singleton<PlayerInfoScript>.HasInstance)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // if rarity changes, we might need to change wrestler group id to base id of wrestler
            // and make dict string, int love the other 2 tracks.
            foreach (WrestlerItem w_data in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
            {
                if (w_data != null)
                {
                    // Wrestlers sharing a group ID overwrite each other, so the last one in the
                    // roster wins.
                    dict[w_data.Form.GroupID] = w_data.Form.TierRarityToInt();
                }
            }

            TrackLeanPlumMarketingEvent(LP_SS_HAVE, dict);


            bool flag = false;
            int count = 0;
            foreach (KeyValuePair<string, object> kvp in dict)
            {
                string key = "lp." + LP_SS_HAVE + "." + kvp.Key;
                ++count;
                // Only the last attribute requests a refresh, so the whole batch ends in one
                // update.
                flag = (count >= dict.Count);
                SetUserAttributeForLeanplum(key, (int)kvp.Value, flag);
            }
        }
    }

    /// <summary>
    /// Sends, for each offer the player has interacted with, the minutes since then. With no such
    /// offer, a refresh is still scheduled when _force_update is set.
    /// </summary>
    public void TrackLeanPlumSeenOffer(bool _force_update = true)
    {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		DateTime _now = TFUtils.ServerTimeUtc;
		foreach (OffersData od in OffersDataManager.Instance.GetDatabase())
		{
			if (od.OfferInteractedDate != null)
			{
				TimeSpan _ts = _now - od.OfferInteractedDate.Value;
				dict[od.ID] = _ts.TotalMinutes;
			}
		}

		if (dict.Count > 0) {
			TrackLeanPlumMarketingEvent(LP_OFFER_SEEN, dict);

			// Update variable in variable server.
				bool flag = false;
			int count = 0;
			foreach (KeyValuePair<string, object> kvp in dict)
			{
				float _val = 0;
				// The value is a boxed double from TotalMinutes, so it must be unboxed as double
				// before narrowing to float.
				_val = (float)(double)kvp.Value;
				string key = "lp." + LP_OFFER_SEEN + "." + kvp.Key;
				++count;
				if (_force_update) {
					flag = (count >= dict.Count);
				}
				SetUserAttributeForLeanplum(key, _val, flag);
			}
		} else if (_force_update) {
			StartCoroutine(UpdateLeanplumVariables());
		}
    }
	
    /// <summary>
    /// Same as the seen-offer pass, but measured from each offer's last purchase date.
    /// </summary>
    public void TrackLeanPlumPurchasedOffer(bool _force_update = true)
    {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		DateTime _now = TFUtils.ServerTimeUtc;
		foreach (OffersData od in OffersDataManager.Instance.GetDatabase())
		{
			if (od.OfferLastPurchaseDate != null)
			{
				TimeSpan _ts = _now - od.OfferLastPurchaseDate.Value;
				dict[od.ID] = _ts.TotalMinutes;
			}
		}

		if (dict.Count > 0) {
			TrackLeanPlumMarketingEvent(LP_OFFER_PURCHASED, dict);
			// Update variable in variable server.
			bool flag = false;
			int count = 0;
			foreach (KeyValuePair<string, object> kvp in dict)
			{
				float _val = 0;
				_val = (float)(double)kvp.Value;
				string key = "lp." + LP_OFFER_PURCHASED + "." + kvp.Key;
				++count;
				if (_force_update) {
					flag = (count >= dict.Count);
				}
				SetUserAttributeForLeanplum(key, _val, flag);
			}
		} else if (_force_update) {
			StartCoroutine(UpdateLeanplumVariables());
		}
    }

    /// <summary>
    /// Maps each superstar group ID to its level. Later wrestlers in the same group overwrite
    /// earlier ones, and the last attribute requests a refresh.
    /// </summary>
    public void TrackLeanPlumSSLevel()
    {
        if (Singleton<PlayerInfoScript>.HasInstance)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // if rarity changes, we might need to change wrestler group id to base id of wrestler
            // and make dict string, int love the other 2 tracks.
            foreach (WrestlerItem w_data in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers)
            {
                if (w_data != null)
                {
                    dict[w_data.Form.GroupID] = w_data.Level;
                }
            }

            TrackLeanPlumMarketingEvent(LP_SS_LEVEL, dict);

            bool flag = false;
            int count = 0;
            foreach (KeyValuePair<string, object> kvp in dict)
            {
                string key = "lp." + LP_SS_LEVEL + "." + kvp.Key;
                ++count;
                flag = (count >= dict.Count);
                SetUserAttributeForLeanplum(key, (int)kvp.Value, flag);
            }
        }
    }

    /// <summary>
    /// Sends the stock of every offer that shows stock. With none, a refresh is still scheduled
    /// when _force_update is set.
    /// </summary>
    public void TrackLeanPlumOfferStock(bool _force_update = true)
    {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		DateTime _now = TFUtils.ServerTimeUtc;
		foreach (OffersData od in OffersDataManager.Instance.GetDatabase())
		{
			// track stock even when counter has been finished
			if (od.ShowStock)
			    dict[od.ID] = od.Stock;
		}

		if (dict.Count > 0) {
			TrackLeanPlumMarketingEvent(LP_Offer_Stock, dict);

			// Update variables in variable server.
			bool flag = false;
			int count = 0;
			foreach (KeyValuePair<string, object> kvp in dict)
			{
				string key = "lp." + LP_Offer_Stock + "." + kvp.Key;
				++count;
				if (_force_update) {
					flag = (count >= dict.Count);
				}
				SetUserAttributeForLeanplum(key, (int)kvp.Value, flag);
			}
		} else if (_force_update) {
			StartCoroutine (UpdateLeanplumVariables ());
		}
    }

	/// <summary>
	/// Marketing events go to the experiments service only after the tutorial is complete and only
	/// while a TutorialController exists.
	/// </summary>
	public void TrackLeanPlumMarketingEvent(string name, Dictionary<string, object> _dict)
	{
		if(Singleton<TutorialController>.HasInstance && Singleton<TutorialController>.Instance.IsFTUEComplete())
		{
			Cymetec.CymetecPlatform.Instance.experimentsService.TrackCustomEvent(name, _dict);
		}
	}

    #endregion

    /// <summary>
    /// Sends one "offer_contents" event per offer, reusing a single dictionary that is cleared
    /// before each offer.
    /// </summary>
    public void SendOfferContentsDataTrack(List<OffersData> _db)
    {
		Dictionary<string, object> extraInfo = new Dictionary<string, object>();
		for (int i = 0; i < _db.Count; ++i)
        {
			extraInfo.Clear();
			extraInfo["offer_id"] = _db[i].ID;
			extraInfo["item_name"] = _db[i].StoreItemName;
			extraInfo["quantity"] = _db[i].Stock;

			Cymetec.CymetecPlatform.Instance.TrackCustomEvent("offer_contents", extraInfo);
		}
    }
	
	/// <summary>
	/// Sends right away when the session and its variables exist; otherwise a coroutine waits for
	/// them.
	/// </summary>
	public void SendLeanPlumSegmentDataTrack()
    {
		if(Singleton<SessionManager>.Instance.theSession == null ||
			Singleton<SessionManager>.Instance.theSession.LeanplumVariables == null)
        {
			StartCoroutine(SendLeanPlumSegmentDataTrack_Wait());
		}
		else
        {
			SendLeanPlumSegmentDataTrack_Process();
		}
	}
	
	//During coroutine we will wait until session create.
	IEnumerator SendLeanPlumSegmentDataTrack_Wait()
    {
		// Checks once per frame until both exist. If they never appear, it keeps waiting.
		while(Singleton<SessionManager>.Instance.theSession == null ||
			Singleton<SessionManager>.Instance.theSession.LeanplumVariables == null)
        {
			yield return null;
		}
		SendLeanPlumSegmentDataTrack_Process();
	}
	
	//When session and variables are ready, send data.
	void SendLeanPlumSegmentDataTrack_Process()
    {
        // Sends the device token with each offer variable. Names are split on commas and numbered
        // from 1. Example: "a,b" gives variable_1 "a" and variable_2 "b", each paired with an
        // offer_segment value of the same number.
        Dictionary<string, object> extraInfo = new Dictionary<string, object>();

        extraInfo["device_token"] = Cymetec.CymetecPlatform.Instance.DeviceToken;
		
		//Send the variables of offers.
		string offerList = Singleton<SessionManager>.Instance.theSession.LeanplumVariables.GetOfferVariablesList();
		string[] variables = offerList.Split(new char[]{','});
		for(int i=0; i<variables.Length; ++i)
        {
			extraInfo["offer_segment_"+(i+1)] = Singleton<SessionManager>.Instance.theSession.LeanplumVariables.GetOfferVariables(variables[i]);
			extraInfo["variable_"+(i+1)] = variables[i];
		}
		
		Cymetec.CymetecPlatform.Instance.TrackCustomEvent("offer_segments", extraInfo);
	}
}
