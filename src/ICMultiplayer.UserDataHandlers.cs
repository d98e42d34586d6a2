/*
 * Applies server responses about the player's resources: currencies, XP, posters, tokens, colour
 * TP pools, offers and daily reward times. Each handler marked CommMessageHandler first fetches
 * the ICMessageResponse for its message type. If errorCode is negative it logs and returns;
 * otherwise it reads the payload from the enumerator, whose Current is expected to already sit on
 * the first payload item. Payloads arrive either as JSON strings parsed into name-to-amount
 * dictionaries, as ready-made dictionaries, or as flat lists of alternating name and amount.
 * Poster, token and pair-list currency writes go through SetPoster, SetToken and SetCurrency,
 * which clamp negatives to zero under a matching lock. GET_USER_DATA is a bundle unpacked by a
 * coroutine that first waits for loading to finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JsonFx;
using MiniJSON;
using DG.Tweening;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	/// <summary>
	/// Only checks the response status and logs a failure; the payload is never read and no local
	/// state changes.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.RESET_USER })]
	protected void ProcessResetUser (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// A negative errorCode means the request failed, so the handler logs and stops before
		// touching the payload, which may then be absent or in another shape.
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
	}

	/// <summary>
	/// Replaces the whole currency inventory rather than merging: a currency missing from the JSON
	/// disappears locally. Amounts are not clamped here, unlike the SetCurrency path.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_CURRENCY })]
	protected void ProcessGetAllCurrency (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		string result_json = Convert.ToString (dataEnumerator.Current);
		// The result is taken with an as cast, so a payload that is not a JSON object yields null
		// and the foreach below throws.
		Dictionary<string, object> currencyResult = Json.Deserialize(result_json) as Dictionary<string, object>;
		// Each int is converted implicitly to ObscuredInt when added; a duplicate key cannot occur
		// because the keys come from a dictionary.
		Dictionary<string, ObscuredInt> updated_currencies = new Dictionary<string, ObscuredInt>();
		foreach(string currencyName in currencyResult.Keys)
		{
			// Convert.ToInt32 accepts the numeric types the parser yields, so a long 250 becomes
			// 250; a value outside the int range throws OverflowException.
			int currencyAmount = Convert.ToInt32(currencyResult[currencyName]);
			updated_currencies.Add(currencyName, currencyAmount);
		}
		// The new dictionary is built outside the lock and assigned in one step under
		// currencyLock, so code holding the same lock sees either the old or the new inventory.
		lock(currencyLock)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory = updated_currencies;
		}
	}
	
	/// <summary>
	/// Unpacks the GET_USER_DATA bundle, whose items must arrive in this fixed order: currency
	/// JSON, XP, posters JSON, tokens JSON, PVE progress dictionary, wrestler wrapper dictionary,
	/// colour TP dictionary, offers list. List&lt;object&gt;.Enumerator is a struct, so the
	/// coroutine works on its own copy, and the underlying list must not change while it waits or
	/// MoveNext throws.
	/// </summary>
	private IEnumerator ProcessGetUserDataWaitForBlueprint (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		// Polls once per frame; if any of the three conditions never becomes true, the coroutine
		// waits forever and none of the bundle is applied.
		while (!Singleton<SessionManager>.Instance.IsLoadDataDone() || !Singleton<PlayerInfoScript>.Instance.IsInitialized 
			|| !Singleton<SessionManager>.Instance.isPlayerDataInitDone ) {			
			yield return null;
		}
		// Current is read only after the wait and still refers to the first item, the currency
		// JSON.
		string result_json = Convert.ToString (dataEnumerator.Current);

		//process GET_ALL_CURRENCY

		Dictionary<string, object> currencyResult = Json.Deserialize(result_json) as Dictionary<string, object>;
		Dictionary<string, ObscuredInt> updated_currencies = new Dictionary<string, ObscuredInt>();
		foreach(string currencyName in currencyResult.Keys)
		{
			int currencyAmount = Convert.ToInt32(currencyResult[currencyName]);
			updated_currencies.Add(currencyName, currencyAmount);
		}
		lock(currencyLock)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.CurrencyInventory = updated_currencies;
		}

		//GET_XP
		dataEnumerator.MoveNext();
		int xp = Convert.ToInt32(dataEnumerator.Current);
		// XP is assigned directly with no level-up check, the same as GET_XP.
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP = xp;
		
		//GET_ALL_POSTERS
		dataEnumerator.MoveNext();
		result_json = Convert.ToString (dataEnumerator.Current);
		Dictionary<string, object> posterResults = Json.Deserialize(result_json) as Dictionary<string, object>;
		foreach (string posterName in posterResults.Keys)
		{
			int posterAmount = Convert.ToInt32(posterResults[posterName]);
			// A negative count such as -3 is stored as 0; SetPoster clamps again.
			posterAmount = Math.Max( 0, posterAmount );
			SetPoster(posterName, posterAmount);
		}

		// process GET_ALL_TOKENS
		dataEnumerator.MoveNext();
		result_json = Convert.ToString(dataEnumerator.Current);
		Dictionary<string, object> tokenResults = Json.Deserialize(result_json) as Dictionary<string, object>;
		foreach(string tokenName in tokenResults.Keys)
		{
			int tokenAmount = Convert.ToInt32(tokenResults[tokenName]);
			tokenAmount = Math.Max(0, tokenAmount);
			SetToken(tokenName, tokenAmount);
		}

		//ProcessPVEProgressSet
		dataEnumerator.MoveNext();
		// A direct cast: this item is already a dictionary rather than a JSON string, and any
		// other type throws InvalidCastException.
		Dictionary<string, object> progress_dict = (Dictionary<string, object>)dataEnumerator.Current;
		Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.DeserializePVEProgress( progress_dict );

		#region ProcessGetAllWrestlers
		
		dataEnumerator.MoveNext();
		// Wrestler data is nested: this item is a dictionary whose wrestler_data entry holds a
		// JSON array string, which is parsed into a List<object> before deserialising.
		Dictionary<string, object> wrestler_data = dataEnumerator.Current as Dictionary<string, object>;
		result_json = Convert.ToString(wrestler_data["wrestler_data"]);
		List<object> wrestlerArray = (List<object>)Json.Deserialize(result_json);
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.DeserializeWrestlers( wrestlerArray );
		#endregion

		// bbv is invoked only after wrestlers are loaded and before the fight-card refresh and
		// analytics below.
		if (bbv != null)
			bbv();

		// A unified update is queued only when the faction flag is on and there is a current feud
		// and a player alliance whose ID is neither null nor a single space.
		if (Singleton<UIManager>.Instance.FactionWars_r14_Active && Singleton<FactionFeudManager>.Instance != null 
			&& Singleton<FactionFeudManager>.Instance.curFactionFeud != null && Singleton<AllianceManager>.Instance.PlayerAlliance != null 
			&& Singleton<AllianceManager>.Instance.PlayerAlliance.ID != null && Singleton<AllianceManager>.Instance.PlayerAlliance.ID != " ")
			StartCoroutine(Singleton<ICMultiplayer>.Instance.QueueUnifiedUpdate(FactionFeudManager.UnifiedUpdateCallbackFlag.None));

		// Runs after DeserializeWrestlers so the fight cards see the wrestler list just loaded.
		Singleton<FightCardManager>.Instance.RefreshWrestlerListInFightCards ();

		// Both analytics calls run after the wrestler data is loaded; their boolean arguments
		// differ and are passed through as is.
		Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumTotalTalent( false );
		Singleton<WPAnalyticsManager>.Instance.TrackLeanPlumSSCount( true );
		
		#region ProcessGetColorTP
		dataEnumerator.MoveNext();
		Dictionary<string, object> colorResults = dataEnumerator.Current as Dictionary<string, object>;
		foreach (string colorName in colorResults.Keys )
		{
			// Replace strips every occurrence of the prefix, so a key TP_Color_Red with 40 writes
			// 40 under Red. Pools missing from the payload are not touched and amounts are not
			// clamped.
			var colorP = colorName.Replace( "TP_Color_", string.Empty );
			int colorAmount = Convert.ToInt32( colorResults[colorName] );
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools[colorP] = colorAmount;
		}
		#endregion
		
		// The offers list is the last item; a direct cast, so a non-list value throws.
		dataEnumerator.MoveNext();
		List<object> offers = (List<object>)dataEnumerator.Current;
		OffersDataManager.Instance.SetOffers( offers );
	}

	/// <summary>
	/// Starts the coroutine instead of applying data now, so this handler returns before anything
	/// is stored; the coroutine gets a copy of the enumerator at its current position.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_USER_DATA })]
	protected void ProcessGetUserData (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);

		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		StartCoroutine( ProcessGetUserDataWaitForBlueprint(message,dataEnumerator) );
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_CURRENCY })]
	protected void ProcessGetCurrency (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// The payload is a flat list of name and amount pairs, e.g. ["Gold", 120, "Gems", 5] sets
		// two currencies; the i + 1 < Count test skips a trailing name with no amount.
		List<object> updatedCurrencies = (List<object>)dataEnumerator.Current;
		for (int i = 0; i + 1 < updatedCurrencies.Count; i += 2) {
			string currencyName = Convert.ToString(updatedCurrencies[i]);
			int currencyAmount = Convert.ToInt32(updatedCurrencies[i + 1]);
			SetCurrency(currencyName, currencyAmount);
		}
	}

	/// <summary>
	/// Registered for GET_CURRENCY_REGEN_TIMERS, it reads the same name and amount pair list as
	/// GET_CURRENCY and writes the values as currency amounts through SetCurrency.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_CURRENCY_REGEN_TIMERS })]
	protected void ProcessGetAllCurrencyRegenTimers (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		List<object> updatedCurrencies = (List<object>)dataEnumerator.Current;
		for (int i = 0; i + 1 < updatedCurrencies.Count; i += 2) {
			string currencyName = Convert.ToString (updatedCurrencies[i]);
			int currencyAmount = Convert.ToInt32 (updatedCurrencies[i + 1]);
			SetCurrency (currencyName, currencyAmount);
		}
	}

	/// <summary>
	/// Registered for GET_ALL_CURRENCY_REGEN_TIMERS, it reads a dictionary of currency name to
	/// timer value. Each value is stored in RegenerationCurrencyTimers through Convert.ToUInt32,
	/// which throws OverflowException on a negative value.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_CURRENCY_REGEN_TIMERS })]
	protected void ProcessGetCurrencyRegenTimers (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}

		Dictionary<string, object> updatedCurrencies = (Dictionary<string, object>)dataEnumerator.Current;

		foreach (string key in updatedCurrencies.Keys) 
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RegenerationCurrencyTimers[key] = Convert.ToUInt32(updatedCurrencies[key]);

			// Only HealthPack has a follow-up: the timer just stored is passed to
			// UpdateHealthPackUpdatedTime. Other keys are only stored.
			switch (key) 
			{
				case "HealthPack":
					Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UpdateHealthPackUpdatedTime(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.RegenerationCurrencyTimers[key]);
					break;
			}
		}
	}

	/// <summary>
	/// Checks and logs the response status only; the payload is not read here.
	/// </summary>
	[CommMessageHandler(new ICMPMessageType[] {ICMPMessageType.PURCHASE_ITEM })]
	protected void ProcessPurchaseItem (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.SET_CURRENCY })]
	protected void ProcessSetCurrency (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// Same name and amount pair format as GET_CURRENCY; each amount replaces the stored one
		// through SetCurrency.
		List<object> updatedCurrencies = (List<object>)dataEnumerator.Current;
		for (int i = 0; i + 1 < updatedCurrencies.Count; i += 2) {
			string currencyName = Convert.ToString(updatedCurrencies[i]);
			int currencyAmount = Convert.ToInt32(updatedCurrencies[i + 1]);
			SetCurrency(currencyName, currencyAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.CONVERT_CURRENCY })]
	protected void ProcessConvertCurrency (ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// The first item must be a list or this cast throws, but only the optional store name and
		// receipt that follow are used below, for analytics.
		List<object> updatedCurrencies = (List<object>)dataEnumerator.Current;

		/* These are only returned in success of currency converted.  Only send the event in those cases*/

		string storeName = string.Empty;
		// MoveNext returns false when the optional items are absent, leaving storeName empty so
		// the analytics block is skipped.
		if (dataEnumerator.MoveNext())
			storeName = Convert.ToString(dataEnumerator.Current);

		string receiptData = string.Empty;
		if (dataEnumerator.MoveNext ())
			receiptData = (string)dataEnumerator.Current;

		if(!string.IsNullOrEmpty(storeName) && !string.IsNullOrEmpty(storeName) && StoreDataManager.Instance.ContainsKey(storeName))
		{
			StoreData storeData = StoreDataManager.Instance.GetData(storeName, true);
			if(storeData != null)
			{
				// Passes -1 as the tile index when StoreConfirmModals has no current store tile.
				int tileIndex = Singleton<StoreConfirmModals>.Instance.currentStoreTile != null ? Singleton<StoreConfirmModals>.Instance.currentStoreTile.itemIndex : -1;
				WPAnalyticsManager.ProposalContext context = new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store");
				Singleton<WPAnalyticsManager>.Instance.TrackProposal_Gold(storeData, context, WPAnalyticsManager.ProposalActionType.complete, tileIndex, storeData.UpsellText, storeData.Description, null, receiptData);
			}
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_CURRENCY })]
	protected void ProcessAddCurrency (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// Pairs are applied in list order, so each amount overwrites the stored total rather than
		// being added to it.
		List<object> updatedCurrencies = (List<object>)dataEnumerator.Current;
		for (int i = 0; i + 1 < updatedCurrencies.Count; i += 2) {
			string currencyName = Convert.ToString(updatedCurrencies[i]);
			int currencyAmount = Convert.ToInt32(updatedCurrencies[i + 1]);
			SetCurrency(currencyName, currencyAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_XP_RANK_EVENT })]
	protected void ProccessAddXPRankEvent(ICMPMessageType message, List<object>.Enumerator dataEnumerator) {
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// The expected layout is [rankXP, splitRank, rankRewards, optional prevRankXP]; the first
		// three are parsed, so a list with fewer than three items or wrong types throws.
		List<object> update_xp_rank = (List<object>)dataEnumerator.Current;
		int rankXP = Convert.ToInt32 (update_xp_rank [0]);
		bool splitRank = Convert.ToBoolean (update_xp_rank [1]);
		List<object> rankRewards = (List<object>)update_xp_rank [2];

		// With a fourth item, a positive previous XP runs the level-up check, and zero or less
		// skips it. Without one, the bottom menu is refreshed only when the front end is showing.
		if (update_xp_rank.Count > 3) {
			int prevRankXP = Convert.ToInt32 (update_xp_rank [3]);
			if (prevRankXP > 0) {
				Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(prevRankXP, true);
			}
		}
		else if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd()) {
			// the menus may not show new stuff as unlocked after this response.  We need to force that here
			Singleton<BottomMenuController>.Instance.RefreshMenuUnlockStatus();
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_XP })]
	protected void ProcessGetXP (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// Stores the XP as given with no level-up check.
		int updatedXP = Convert.ToInt32 (dataEnumerator.Current);
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP = updatedXP;
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.SET_XP })]
	protected void ProcessSetXP (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		int updatedXP = Convert.ToInt32 (dataEnumerator.Current);
		
		// remember the previous rank XP to show if the user leveled up
		int prevRankXP = 0;
		// When the optional second item is missing, prevRankXP stays 0 and CheckForLevelUpFromXp
		// is still called with 0.
		if (dataEnumerator.MoveNext()) 
			prevRankXP = Convert.ToInt32 (dataEnumerator.Current);
		
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(prevRankXP, true);
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_TO_XP })]
	protected void ProcessUpdateXP (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// The single item is the previous XP; 0 skips the check, while e.g. 1500 runs
		// CheckForLevelUpFromXp(1500, true).
		int prevRankXP = Convert.ToInt32(dataEnumerator.Current);
		if (prevRankXP != 0)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckForLevelUpFromXp(prevRankXP, true);
		}
	}

	// Inventory for tokens
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_TOKENS })]
	protected void ProcessAddTokens( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0)
		{
			LogErrorToConsole (result, message);
			return;
		}
		
		// process the updates in received order
		List<object> updatedTokens = (List<object>)dataEnumerator.Current;
		// Pairs are applied in order, so a repeated name keeps its last amount: ["T", 3, "T", 5]
		// leaves 5.
		for (int i = 0; i + 1 < updatedTokens.Count; i += 2) 
		{
			string tokenName = Convert.ToString( updatedTokens[ i ] );
			int tokenAmount = Convert.ToInt32( updatedTokens[ i + 1 ] );
			SetToken( tokenName, tokenAmount );
		}
	}

	// Inventory for tokens
	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_TOKENS })]
	protected void ProcessGetAllTokens ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0)
		{
			LogErrorToConsole (result, message);
			return;
		}

		// Unlike GET_ALL_CURRENCY, amounts are set token by token, so tokens missing from the JSON
		// keep their current count.
		string data_json = Convert.ToString(dataEnumerator.Current);
		Dictionary<string, object> tokenResults = Json.Deserialize(data_json) as Dictionary<string,object>;
		
		foreach(string tokenName in tokenResults.Keys)
		{
			int tokenAmount = Convert.ToInt32(tokenResults[tokenName]);
			tokenAmount = Math.Max(0, tokenAmount);
			SetToken(tokenName, tokenAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.ADD_POSTERS })]
	protected void ProcessAddPosters (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		//Loading Poster Data
		List<object> updatedPosters = (List<object>)dataEnumerator.Current;
		// Each amount becomes the poster's new count through SetPoster; nothing is summed here.
		for (int i = 0; i + 1 < updatedPosters.Count; i += 2) {
			string posterName = Convert.ToString (updatedPosters[i]);
			int posterAmount = Convert.ToInt32 (updatedPosters[i + 1]);
			SetPoster (posterName, posterAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_POSTERS })]
	protected void ProcessGetPosters (ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		//Loading Poster Data
		List<object> updatedPosters = (List<object>)dataEnumerator.Current;
		// Same pair format and overwrite behaviour as ADD_POSTERS.
		for (int i = 0; i + 1 < updatedPosters.Count; i += 2) {
			string posterName = Convert.ToString (updatedPosters[i]);
			int posterAmount = Convert.ToInt32 (updatedPosters[i + 1]);
			SetPoster (posterName, posterAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_POSTERS })]
	protected void ProcessGetAllPosters ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		string result_json = Convert.ToString (dataEnumerator.Current);

		//Loading Poster Data
		Dictionary<string, object> posterResults = Json.Deserialize(result_json) as Dictionary<string, object>;
		foreach (string posterName in posterResults.Keys)
		{
			int posterAmount = Convert.ToInt32(posterResults[posterName]);
			posterAmount = Math.Max( 0, posterAmount );
			SetPoster(posterName, posterAmount);
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_ALL_COLOR_TP })]
	protected void ProcessGetAllColorTP(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse (message);
		
		if (result.errorCode < 0) {
			LogErrorToConsole (result, message);
			return;
		}
		
		// The payload is already a dictionary, not JSON; the as cast yields null for any other
		// type, and the loop then throws.
		Dictionary<string, object> colorResult = dataEnumerator.Current as Dictionary<string, object>;
		foreach (string colorName in colorResult.Keys )
		{
			// Same prefix stripping as in the user-data bundle; amounts are stored unclamped.
			var color = colorName.Replace("TP_Color_", string.Empty);
			int colorAmount = Convert.ToInt32(colorResult[colorName]);
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Color_TP_Pools[color] = colorAmount;
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_OFFERS })]
	protected void ProcessGetOffers ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0 )
		{
			LogErrorToConsole( result, message );
			return;
		}
		
		// The list is handed whole to SetOffers; a non-list payload throws on the cast.
		List<object> offersResult = (List<object>)dataEnumerator.Current;
		OffersDataManager.Instance.SetOffers( offersResult );
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.STORE_OFFER_STATE })]
	protected void ProcessStoreOffersState ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		// Checks and logs the response status only.
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0 )
		{
			LogErrorToConsole( result, message );
			return;
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.RESET_OFFER_STATE })]
	protected void ProcessResetOffersState ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		// Checks and logs the response status only.
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0 )
		{
			LogErrorToConsole( result, message );
			return;
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_DAILY_REWARDS })]
	protected void ProcessGetDailyRewards ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0 )
		{
			LogErrorToConsole( result, message );
			return;
		}
		
		List<object> data = dataEnumerator.Current as List<object>;
		// The first item is a log time; removing it changes the payload list itself. A notice is
		// created only if entries remain, e.g. [500, r] creates one and [500] does not.
		int logTime = Convert.ToInt32( data[ 0 ] );
		data.RemoveAt( 0 );// remove logTime
		if ( data != null && data.Count > 0 ) {
			DailyRewardNoticeNode.CreateDailyRewardNotice( logTime );
		}
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_DAILY_GACHA_TOKEN })]
	protected void ProcessGetDailyGachaToken ( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0  )
		{
			LogErrorToConsole( result, message );
			return;
		}

		// The toast shows as soon as the response succeeds, before the payload is checked.
		ToastController.ShowItemReceived();
		List<object> data = dataEnumerator.Current as List<object>;
		int lastReceivedTime = Convert.ToInt32( data[ 0 ] );
		// A positive time is stored and saved; 0 or less leaves the stored time alone. The badge
		// is then set to 1 or 0 from the availability check whether or not the time changed.
		if ( lastReceivedTime > 0 )
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyGachaLastReceivedTime = (uint)lastReceivedTime;
			Singleton<PlayerInfoScript>.Instance.SaveWP( null);
		}
		Singleton<StackCountManager>.Instance.Set ( StackCountType.Stack_DailyGacha , Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckDailyGachaTokenAvailability() ? 1 : 0);
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.GET_DAILY_BAG_TOKEN })]
	protected void ProcessGetDailyGachaBagToken( ICMPMessageType message, List<object>.Enumerator dataEnumerator )
	{
		ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		
		if ( result.errorCode < 0  )
		{
			LogErrorToConsole( result, message );
			return;
		}
		List<object> data = dataEnumerator.Current as List<object>;
		// Same handling as the daily gacha token, with no toast.
		int lastReceivedTime = Convert.ToInt32( data[ 0 ] );
		if ( lastReceivedTime > 0 )
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DailyBagLastReceivedTime = (uint)lastReceivedTime;
			Singleton<PlayerInfoScript>.Instance.SaveWP( null);
		}
		Singleton<StackCountManager>.Instance.Set ( StackCountType.Stack_DailyBag , Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CheckDailyBagTokenAvailability() ? 1 : 0);
	}

	[CommMessageHandler(new ICMPMessageType[] { ICMPMessageType.PLAYER_LAST_ONLINE })]
 protected void ProcessPlayerLastOnline( ICMPMessageType message, List<object>.Enumerator dataEnumerator ) {
		 // Only logs a failure; there is nothing to apply, so no early return is needed.
		 ICMessageResponse result = Singleton<ICMultiplayer>.Instance.GetMessageResponse( message );
		 if ( result.errorCode < 0  ) {
		   LogErrorToConsole( result, message );
		 }
 }

	/// <summary>
	/// Clamps the amount to zero, looks up PosterData by name and writes the count under
	/// posterLock; a name PosterDataManager returns null for is dropped without a change.
	/// </summary>
	private void SetPoster( string posterName, int amount ) {
		amount = Math.Max( 0, amount );
		lock( posterLock )
		{
			Dictionary<PosterData, int> playerPosters = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters;
			PosterData posterData = PosterDataManager.Instance.GetData( posterName, true );
			if ( posterData != null )
			{
				if ( playerPosters.ContainsKey( posterData ) )
				{
					playerPosters[ posterData ] = amount;
				}
				else
				{
					playerPosters.Add( posterData, amount );
				}
			}
		}
	}
	
	/// <summary>
	/// Same flow as SetPoster under tokenLock; MarkTokensAsUpdated runs after the lock is released
	/// and is called even when the name was unknown and nothing was written.
	/// </summary>
	private void SetToken( string tokenName, int amount )
	{
		amount = Math.Max(0, amount);
		lock(tokenLock)
		{
			Dictionary<TokenData, int> playerToken = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Tokens;
			TokenData tokenData = TokenDataManager.Instance.GetData(tokenName, true);
			if(tokenData != null)
			{
				if(playerToken.ContainsKey(tokenData))
				{
					playerToken[tokenData] = amount;
				}
				else
				{
					playerToken.Add(tokenData, amount);
				}
			}
		}
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.MarkTokensAsUpdated();
	}
	
	/// <summary>
	/// Negative amounts become 0, so -20 is stored as 0; the write goes through
	/// SetCurrencyToInventoryLocal tagged WPAnalyticsTransaction.IGNORE while holding currencyLock.
	/// </summary>
	private void SetCurrency( string currencyName, int amount ) {
		amount = Math.Max( 0, amount );
		lock( currencyLock ) {
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal( currencyName, amount, WPAnalyticsTransaction.IGNORE );
		}
	}
}
