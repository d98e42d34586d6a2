using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MiniJSON;
using UnityEngine;

/// <summary>
/// What the player owns: wrestlers, currencies, posters, tokens, badges, skins and colour training
/// points, and what the wrestlers wear. The server's replies fill it at login and after each
/// change; the save keeps the wrestlers, currencies, colour pools, badges, skins and bought
/// wrestler slots too, so a player's tutorial grants outlive the session.
/// </summary>
public class WPResourceData
{
	public const string SOFT_CURRENCY = "SoftCurrency";
	public const string HARD_CURRENCY = "HardCurrency";
	public const string HEALTH_PACK = "HealthPack";

	private readonly WPPlayerData mPlayerData;

	public List<WrestlerItem> Wrestlers = new List<WrestlerItem>();

	/// <summary>
	/// Currency ID to amount, e.g. "SoftCurrency", "HardCurrency", "HealthPack".
	/// </summary>
	public Dictionary<string, ObscuredInt> CurrencyInventory = new Dictionary<string, ObscuredInt>();

	/// <summary>
	/// Training points per move colour, keyed by the colour name ("Red", "Blue", ...).
	/// </summary>
	public Dictionary<string, int> Color_TP_Pools = new Dictionary<string, int>();

	/// <summary>
	/// Per regenerating currency, the server time (seconds) its regeneration clock last started;
	/// the next unit comes one regeneration period later.
	/// </summary>
	public Dictionary<string, uint> RegenerationCurrencyTimers = new Dictionary<string, uint>();

	public Dictionary<PosterData, int> Posters = new Dictionary<PosterData, int>();

	public Dictionary<TokenData, int> Tokens = new Dictionary<TokenData, int>();

	/// <summary>
	/// The server time (seconds) the health packs were last topped up.
	/// </summary>
	public uint HealthPackUpdatedAt { get; private set; }

	/// <summary>
	/// The selected wrestler is kept by row ID in the player data of the same save.
	/// </summary>
	internal WPResourceData(WPPlayerData playerData)
	{
		mPlayerData = playerData;
	}

	/// <summary>
	/// Setting it changes the amount here only, with no analytics.
	/// </summary>
	public int SoftCurrency
	{
		get { return GetCurrencyAmount(SOFT_CURRENCY); }
		set { CurrencyInventory[SOFT_CURRENCY] = value; }
	}

	public int HardCurrency
	{
		get { return GetCurrencyAmount(HARD_CURRENCY); }
	}

	public int HealthPack
	{
		get { return GetCurrencyAmount(HEALTH_PACK); }
	}

	/// <summary>
	/// 0 for a currency the player has never had.
	/// </summary>
	public int GetCurrencyAmount(string currencyID)
	{
		ObscuredInt amount;
		if (currencyID != null && CurrencyInventory.TryGetValue(currencyID, out amount))
		{
			return amount;
		}
		return 0;
	}

	/// <summary>
	/// Sets the amount here only (the server is not told). A real change is reported to analytics
	/// under the given transaction; an IGNORE transaction reports nothing.
	/// </summary>
	public void SetCurrencyToInventoryLocal(string currencyID, int amount, WPAnalyticsTransaction transaction)
	{
		int previous = GetCurrencyAmount(currencyID);
		CurrencyInventory[currencyID] = amount;

		int change = amount - previous;
		if (change != 0)
		{
			Singleton<WPAnalyticsManager>.Instance.TrackCurrencyTransaction(currencyID, change, amount, transaction);
		}
	}

	public int GetPosterCount(PosterData poster)
	{
		int count;
		if (poster != null && Posters.TryGetValue(poster, out count))
		{
			return count;
		}
		return 0;
	}

	/// <summary>
	/// Generic fight card tickets held.
	/// </summary>
	public int FightCardGenericCurrency
	{
		get { return GetCurrencyAmount("FightCardGenericTicket"); }
	}

	/// <summary>
	/// All posters held, counting each copy.
	/// </summary>
	public int GetTotalPosterCount()
	{
		int total = 0;
		foreach (int count in Posters.Values)
		{
			total += count;
		}
		return total;
	}

	/// <summary>
	/// All tokens held, counting each copy.
	/// </summary>
	public int GetAllTokenCount()
	{
		int total = 0;
		foreach (int count in Tokens.Values)
		{
			total += count;
		}
		return total;
	}

	/// <summary>
	/// The owned wrestler with the highest talent score (the first on a tie), or null when there
	/// is none.
	/// </summary>
	public WrestlerItem GetHighestTalentSS()
	{
		WrestlerItem best = null;
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler != null && (best == null || wrestler.Talent > best.Talent))
			{
				best = wrestler;
			}
		}
		return best;
	}

	/// <summary>
	/// Tokens are read straight from Tokens, so there is no derived view to refresh; the token
	/// handlers call this after each change.
	/// </summary>
	public void MarkTokensAsUpdated()
	{
	}

	public void UpdateHealthPackUpdatedTime(uint serverTime)
	{
		HealthPackUpdatedAt = serverTime;
	}

	/// <summary>
	/// The owned wrestler of this row ID, or null.
	/// </summary>
	public WrestlerItem GetWrestler(string formID)
	{
		return Wrestlers.Find(w => w.FormID == formID);
	}

	/// <summary>
	/// The selected wrestler; the first owned one when none is selected or the selected one is gone.
	/// </summary>
	public WrestlerItem GetCurrentWrestler()
	{
		WrestlerItem current = null;
		if (!string.IsNullOrEmpty(mPlayerData.SelectedWrestlerID))
		{
			current = GetWrestler(mPlayerData.SelectedWrestlerID);
		}
		if (current == null && Wrestlers.Count > 0)
		{
			current = Wrestlers[0];
		}
		return current;
	}

	/// <summary>
	/// Null clears the selection.
	/// </summary>
	public void SetCurrentWrestler(WrestlerItem wrestler)
	{
		mPlayerData.SelectedWrestlerID = wrestler != null ? wrestler.FormID : string.Empty;
	}

	/// <summary>
	/// Replaces the whole roster with the server's list; the list object itself stays the same.
	/// </summary>
	public void DeserializeWrestlers(List<object> wrestlerList)
	{
		Wrestlers.Clear();
		if (wrestlerList == null)
		{
			return;
		}
		foreach (object entry in wrestlerList)
		{
			Dictionary<string, object> dict = entry as Dictionary<string, object>;
			if (dict != null)
			{
				WrestlerItem wrestler = new WrestlerItem(dict, true);
				wrestler.ResolveBadges(Badges);
				Wrestlers.Add(wrestler);
			}
		}
	}

	/// <summary>
	/// Applies one wrestler entry from the server: the owned wrestler of that row (or, after an
	/// evolution, of the same group) takes its values, and an unknown one is added. Returns whether
	/// the roster changed.
	/// </summary>
	public bool ProcessUpdateWrestler(Dictionary<string, object> dict)
	{
		string formID = TFUtils.LoadString(dict, "ID", string.Empty);
		WrestlerItem wrestler = GetWrestler(formID);
		if (wrestler == null)
		{
			WrestlerData form = WrestlerDataManager.Instance.GetData(formID, true);
			if (form != null)
			{
				wrestler = Wrestlers.Find(w => w.Form != null && w.Form.SSGroup == form.SSGroup);
			}
		}

		if (wrestler == null)
		{
			wrestler = new WrestlerItem(dict, true);
			wrestler.ResolveBadges(Badges);
			Wrestlers.Add(wrestler);
			RaiseWrestlerUpdated(wrestler);
			return true;
		}
		bool changed = wrestler.Load(dict);
		wrestler.ResolveBadges(Badges);
		if (changed)
		{
			RaiseWrestlerUpdated(wrestler);
		}
		return changed;
	}

	/// <summary>
	/// A recruited wrestler from the server joins the roster (or updates the one already there).
	/// </summary>
	public void ProcessRecruitWrestler(Dictionary<string, object> dict, WPAnalyticsTransaction transaction)
	{
		ProcessUpdateWrestler(dict);
	}

	/// <summary>
	/// Drops the owned wrestler named by the entry's "ID"; the selection moves on if it was that one.
	/// </summary>
	public void ProcessRemoveWrestler(Dictionary<string, object> dict, WPAnalyticsTransaction transaction)
	{
		WrestlerItem wrestler = GetWrestler(TFUtils.LoadString(dict, "ID", string.Empty));
		if (wrestler == null)
		{
			return;
		}
		Wrestlers.Remove(wrestler);
		if (mPlayerData.SelectedWrestlerID == wrestler.FormID)
		{
			mPlayerData.SelectedWrestlerID = string.Empty;
		}
	}

	/// <summary>
	/// Puts the given wrestler in place of any wrestler of its group in the current match line-up.
	/// </summary>
	public void OverwritePlayerWrestlers(WrestlerItem wrestler)
	{
		if (wrestler == null || wrestler.Form == null)
		{
			return;
		}
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		for (int i = 0; i < lineup.Length; i++)
		{
			if (lineup[i] != null && lineup[i].Form != null && lineup[i].Form.SSGroup == wrestler.Form.SSGroup)
			{
				lineup[i] = wrestler;
			}
		}
	}

	/// <summary>
	/// Asks the server to turn one of the player's posters into its wrestler; the reply
	/// (RECRUIT_WRESTLER) adds the wrestler, then the callback runs.
	/// </summary>
	public void RecruitWrestler(string posterID, MessageCallback callback)
	{
		TFServerOp op = Multiplayer.Multiplayer.RecruitWrestler(Singleton<SessionManager>.Instance.theSession, posterID, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.RECRUIT_WRESTLER, null, op);
		op.Execute();
	}

	/// <summary>
	/// Raised with a wrestler whose values changed (from the server or here).
	/// </summary>
	public event Action<WrestlerItem> onWrestlerUpdated;

	/// <summary>
	/// The badges the player owns, worn or not.
	/// </summary>
	public List<BadgeItem> Badges = new List<BadgeItem>();

	/// <summary>
	/// The skins the player owns.
	/// </summary>
	public List<SkinData> Skins = new List<SkinData>();

	/// <summary>
	/// Wrestler slots bought on top of MiscParams.StartingWrestlerInventorySpace.
	/// </summary>
	private int mExtraWrestlerSlots;

	#region Currencies

	/// <summary>
	/// Adds to a currency here and tells the server (ADD_CURRENCY, whose reply sets the amount the
	/// server holds). The change is reported to analytics under the transaction (the last one set
	/// when null).
	/// </summary>
	public void AddCurrencyToInventory(string currencyID, int amount, WPAnalyticsTransaction transaction = null)
	{
		AddCurrencyToInventoryLocal(currencyID, amount, transaction);
		if (amount != 0)
		{
			SendToServer(Multiplayer.ICUrls.ADD_CURRENCY, "currency", currencyID, "amount", amount);
		}
	}

	/// <summary>
	/// Adds to a currency here only; the amount never goes below 0.
	/// </summary>
	public void AddCurrencyToInventoryLocal(string currencyID, int amount, WPAnalyticsTransaction transaction)
	{
		SetCurrencyToInventoryLocal(currencyID, Math.Max(0, GetCurrencyAmount(currencyID) + amount), transaction);
	}

	/// <summary>
	/// Takes from a currency here (never below 0) and, with updateServer, on the server too. Pass
	/// false when the server has already charged it.
	/// </summary>
	public void ConsumeCurrencyFromInventory(string currencyID, int amount, bool updateServer = true)
	{
		ConsumeCurrencyFromInventoryLocal(currencyID, amount, null);
		if (updateServer && amount != 0)
		{
			SendToServer(Multiplayer.ICUrls.ADD_CURRENCY, "currency", currencyID, "amount", -amount);
		}
	}

	public void ConsumeCurrencyFromInventoryLocal(string currencyID, int amount, WPAnalyticsTransaction transaction)
	{
		AddCurrencyToInventoryLocal(currencyID, -amount, transaction);
	}

	public void ConsumeHardCurrency(int amount)
	{
		ConsumeCurrencyFromInventory(HARD_CURRENCY, amount);
	}

	/// <summary>
	/// Adds training points to a colour pool ("Red", ...), reported as a "color_tp" transaction.
	/// </summary>
	public void AddColorTPToInventory(string color, int amount, WPAnalyticsTransaction transaction)
	{
		int current;
		Color_TP_Pools.TryGetValue(color, out current);
		int total = Math.Max(0, current + amount);
		Color_TP_Pools[color] = total;
		if (total != current)
		{
			Singleton<WPAnalyticsManager>.Instance.TrackGameTransaction("color_tp", color, total - current, total, null, transaction);
		}
	}

	/// <summary>
	/// The training points in the pool of this colour.
	/// </summary>
	public int GetColorTP(GemType color)
	{
		int amount;
		return Color_TP_Pools.TryGetValue(color.ToString(), out amount) ? amount : 0;
	}

	/// <summary>
	/// How many health packs the bank holds: one per 1/HealthPackBankRatio wrestlers owned, kept
	/// between HealthPackBankMin and HealthPackBankMax.
	/// </summary>
	public int GetHealthPackCapacity()
	{
		int capacity = (int)(Wrestlers.Count * MiscParams.HealthPackBankRatio);
		return Math.Max(MiscParams.HealthPackBankMin, Math.Min(MiscParams.HealthPackBankMax, capacity));
	}

	public bool IsHealthPackBankMax()
	{
		return HealthPack >= GetHealthPackCapacity();
	}

	/// <summary>
	/// Seconds until the next health pack: one comes every HealthPackReplenishRate seconds from
	/// the server time of the last one. Below 0 once it is due (the caller then asks the server).
	/// </summary>
	public int GetTimeToRefillHealthPack()
	{
		if (HealthPackUpdatedAt == 0)
		{
			return 0;
		}
		return (int)((long)HealthPackUpdatedAt + MiscParams.HealthPackReplenishRate - ServerNow());
	}

	/// <summary>
	/// Seconds until the next unit of a regenerating currency, one every regenerationMinutes from
	/// the server time of its timer; 0 without a timer, below 0 once it is due.
	/// </summary>
	public int GetTimeToRefillRegenerationCurrency(string currencyID, int regenerationMinutes)
	{
		uint startedAt;
		if (currencyID == null || !RegenerationCurrencyTimers.TryGetValue(currencyID, out startedAt) || startedAt == 0)
		{
			return 0;
		}
		return (int)((long)startedAt + regenerationMinutes * 60L - ServerNow());
	}

	public bool IsFightTicketBankMax()
	{
		return FightCardGenericCurrency >= MiscParams.FightCardTicketMax;
	}

	/// <summary>
	/// Seconds until the weekly fight ticket restore (MiscParams.FightCardTicketRestoreDate).
	/// </summary>
	public int GetTimeToRefillFightTickets()
	{
		return (int)((long)MiscParams.FightCardTicketRestoreDate.UnixTimestamp() - ServerNow());
	}

	#endregion

	#region Items

	public int GetTokenCount(TokenData token)
	{
		int count;
		if (token != null && Tokens.TryGetValue(token, out count))
		{
			return count;
		}
		return 0;
	}

	/// <summary>
	/// Removes copies of a poster (never below 0); with trackTransaction the removal is reported to
	/// analytics under the transaction last set.
	/// </summary>
	public void RemovePoster(PosterData poster, int count, bool trackTransaction = false)
	{
		if (poster == null)
		{
			return;
		}
		int held = GetPosterCount(poster);
		int left = Math.Max(0, held - count);
		Posters[poster] = left;
		if (left == held)
		{
			return;
		}
		SendToServer(Multiplayer.ICUrls.ADD_POSTERS, "poster_id", poster.ID, "amount", left - held);
		if (trackTransaction)
		{
			Singleton<WPAnalyticsManager>.Instance.TrackGameTransaction(poster.ID, poster.Name, left - held, left);
		}
	}

	/// <summary>
	/// Gives the player a reward: currency, posters, tokens, a badge or a skin. With updateServer
	/// the server is told of currencies and posters (pass false when the server granted the reward
	/// itself); with trackTransaction the gain is reported to analytics.
	/// </summary>
	public void AddRewardInventoryItem(RewardEntry entry, bool updateServer = true, bool trackTransaction = true)
	{
		if (entry == null || entry.ItemRewarded == null)
		{
			return;
		}
		InventoryItem item = entry.ItemRewarded;
		int amount = entry.Amount;
		switch (item.ItemType)
		{
			case InventoryItemType.Currency:
			{
				WPAnalyticsTransaction transaction = trackTransaction ? null : WPAnalyticsTransaction.IGNORE;
				AddCurrencyToInventoryLocal(item.Currency.ID, amount, transaction);
				if (updateServer)
				{
					SendToServer(Multiplayer.ICUrls.ADD_CURRENCY, "currency", item.Currency.ID, "amount", amount);
				}
				return;
			}
			case InventoryItemType.Poster:
			{
				int total = GetPosterCount(item.Poster) + amount;
				Posters[item.Poster] = total;
				if (updateServer)
				{
					SendToServer(Multiplayer.ICUrls.ADD_POSTERS, "poster_id", item.Poster.ID, "amount", amount);
				}
				Track(trackTransaction, item.Poster.ID, item.Poster.Name, amount, total);
				return;
			}
			case InventoryItemType.Token:
			{
				int total = GetTokenCount(item.Token) + amount;
				Tokens[item.Token] = total;
				MarkTokensAsUpdated();
				Track(trackTransaction, item.Token.ID, item.Token.Name, amount, total);
				return;
			}
			case InventoryItemType.Badge:
			{
				for (int i = 0; i < Math.Max(1, amount); i++)
				{
					BadgeItem badge = new BadgeItem(item.Badge.Form);
					badge.BadgeLevel = item.Badge.BadgeLevel;
					badge.AssignUniqueId();
					Badges.Add(badge);
				}
				Track(trackTransaction, item.GetItemID(), item.GetItemName(), amount, Badges.Count);
				return;
			}
			case InventoryItemType.Skin:
			{
				if (item.Skin != null && !Skins.Contains(item.Skin))
				{
					Skins.Add(item.Skin);
				}
				Track(trackTransaction, item.GetItemID(), item.GetItemName(), 1, Skins.Count);
				return;
			}
		}
	}

	/// <summary>
	/// Takes the amounts of an inventory update from the server (INVENTORY_UPDATE_FULL or
	/// _PARTIAL): each key is a currency, poster or token ID or a "TP_Color_" colour pool, with the
	/// amount the player now holds; "wrestlers" is a list of wrestler entries. Currency changes are
	/// reported under the transaction.
	/// </summary>
	public void ProcessUpdateInventory(Dictionary<string, object> inventory, WPAnalyticsTransaction transaction)
	{
		if (inventory == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> pair in inventory)
		{
			List<object> list = pair.Value as List<object>;
			if (pair.Key == "wrestlers" && list != null)
			{
				foreach (object wrestler in list)
				{
					Dictionary<string, object> dict = wrestler as Dictionary<string, object>;
					if (dict != null)
					{
						ProcessUpdateWrestler(dict);
					}
				}
				continue;
			}
			if (pair.Value == null || pair.Value is Dictionary<string, object> || list != null)
			{
				continue;
			}
			int amount = Math.Max(0, Convert.ToInt32(pair.Value));
			if (pair.Key.StartsWith("TP_Color_", StringComparison.Ordinal))
			{
				Color_TP_Pools[pair.Key.Substring("TP_Color_".Length)] = amount;
				continue;
			}
			if (CurrencyDataManager.Instance.GetData(pair.Key, true) != null)
			{
				SetCurrencyToInventoryLocal(pair.Key, amount, transaction);
				continue;
			}
			PosterData poster = PosterDataManager.Instance.GetData(pair.Key, true);
			if (poster != null)
			{
				Posters[poster] = amount;
				continue;
			}
			TokenData token = TokenDataManager.Instance.GetData(pair.Key, true);
			if (token != null)
			{
				Tokens[token] = amount;
				MarkTokensAsUpdated();
			}
		}
	}

	/// <summary>
	/// Orders the posters: by the order picked in the sort menu, if any, then those whose wrestler
	/// the player lacks first, then by rarity and training points (highest first).
	/// </summary>
	public void SortPosterInventory()
	{
		List<SortEntry> entries = new List<SortEntry>();
		SortTypeEnum chosen;
		bool reversed;
		if (SortPopupController.TryGetChosenSort(SortPopupController.Category.Poster, out chosen, out reversed))
		{
			entries.Add(new SortEntry(chosen, reversed));
		}
		entries.Add(new SortEntry(SortTypeEnum.WrestlerToRecruit, false));
		entries.Add(new SortEntry(SortTypeEnum.Rarity, false));
		entries.Add(new SortEntry(SortTypeEnum.TrainingPoint, false));
		List<KeyValuePair<PosterData, int>> sorted = SortPosters(new PosterComparer(entries));
		Posters.Clear();
		foreach (KeyValuePair<PosterData, int> pair in sorted)
		{
			Posters.Add(pair.Key, pair.Value);
		}
	}

	/// <summary>
	/// The posters held, ordered by the training points each gives the move being upgraded: the
	/// wrestler, colour and combined modifiers apply to posters of the wrestler's group, of the
	/// move's colour, or both.
	/// </summary>
	public Dictionary<PosterData, int> GetSortedPosterListBasedonActiveTP(int colorModifier, int wrestlerModifier, int colorWrestlerModifier, GemType abilityGemType, string wrestlerGroupID, string abilityID)
	{
		List<SortEntry> entries = new List<SortEntry>();
		entries.Add(new SortEntry(SortTypeEnum.TrainingPointForMoveUpgrade, false));
		entries.Add(new SortEntry(SortTypeEnum.Rarity, false));
		PosterComparer comparer = new PosterComparer(entries);
		comparer.SetTPSortParameters(colorModifier, wrestlerModifier, colorWrestlerModifier, abilityGemType, wrestlerGroupID, abilityID);
		Dictionary<PosterData, int> result = new Dictionary<PosterData, int>();
		foreach (KeyValuePair<PosterData, int> pair in SortPosters(comparer))
		{
			if (pair.Value > 0)
			{
				result.Add(pair.Key, pair.Value);
			}
		}
		return result;
	}

	/// <summary>
	/// The posters in the comparer's order; equal ones keep their order.
	/// </summary>
	private List<KeyValuePair<PosterData, int>> SortPosters(PosterComparer comparer)
	{
		List<KeyValuePair<PosterData, int>> list = new List<KeyValuePair<PosterData, int>>(Posters);
		List<KeyValuePair<PosterData, int>> original = new List<KeyValuePair<PosterData, int>>(list);
		list.Sort(delegate(KeyValuePair<PosterData, int> a, KeyValuePair<PosterData, int> b)
		{
			int result = comparer.Compare(a, b);
			return result != 0 ? result : original.IndexOf(a).CompareTo(original.IndexOf(b));
		});
		return list;
	}

	#endregion

	#region Wrestlers

	/// <summary>
	/// Wrestlers the player can own: the starting space plus the slots bought, up to
	/// MiscParams.MaxWrestlerInventorySpace.
	/// </summary>
	public int WrestlerInventorySpace
	{
		get { return Math.Min(MiscParams.MaxWrestlerInventorySpace, MiscParams.StartingWrestlerInventorySpace + mExtraWrestlerSlots); }
	}

	public bool IsWrestlerInventorySpaceFull()
	{
		return Wrestlers.Count >= WrestlerInventorySpace;
	}

	public void AddWrestlerInventorySlots(int count)
	{
		mExtraWrestlerSlots = Math.Max(0, mExtraWrestlerSlots + count);
	}

	/// <summary>
	/// The hard currency the next slot purchase costs: the base price, raised by the increment for
	/// each purchase made.
	/// </summary>
	public int GetWrestlerInventoryPurchaseCost()
	{
		int purchases = mExtraWrestlerSlots / Math.Max(1, MiscParams.InventorySpacePerPurchase);
		return MiscParams.InventorySpacePurchaseCost + purchases * MiscParams.WrestlerInventoryCostIncrement;
	}

	/// <summary>
	/// Adds a wrestler the player got; it takes the place of an owned wrestler of its group.
	/// </summary>
	public void AddWrestler(WrestlerItem wrestler)
	{
		if (wrestler == null)
		{
			return;
		}
		wrestler.IsPlayerOwned = true;
		if (wrestler.Form != null)
		{
			WrestlerItem sameGroup = GetWrestlerBySSGroupID(wrestler.Form.GroupID);
			if (sameGroup != null)
			{
				Wrestlers.Remove(sameGroup);
			}
		}
		Wrestlers.Add(wrestler);
		RaiseWrestlerUpdated(wrestler);
	}

	public WrestlerItem GetWrestlerFromFormId(string formID)
	{
		return GetWrestler(formID);
	}

	/// <summary>
	/// The owned wrestler of this SS group, or null.
	/// </summary>
	public WrestlerItem GetWrestlerBySSGroupID(string groupID)
	{
		return Wrestlers.Find(w => w != null && w.Form != null && w.Form.GroupID == groupID);
	}

	/// <summary>
	/// The partner for a tag match: the first owned wrestler other than the current one, a healthy
	/// one if there is one.
	/// </summary>
	public WrestlerItem GetSecondWrestler()
	{
		WrestlerItem current = GetCurrentWrestler();
		return PickWrestler(w => w != current);
	}

	/// <summary>
	/// The third of a team: the first owned wrestler other than the current one and the one of
	/// this row ID, a healthy one if there is one.
	/// </summary>
	public WrestlerItem GetThirdWrestler(string secondFormID)
	{
		WrestlerItem current = GetCurrentWrestler();
		return PickWrestler(w => w != current && w.FormID != secondFormID);
	}

	private WrestlerItem PickWrestler(Predicate<WrestlerItem> allowed)
	{
		WrestlerItem fallback = null;
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler == null || !allowed(wrestler))
			{
				continue;
			}
			if (!wrestler.IsInjured())
			{
				return wrestler;
			}
			if (fallback == null)
			{
				fallback = wrestler;
			}
		}
		return fallback;
	}

	/// <summary>
	/// The talent of the match's line-up of one side (the player's or the opponent's).
	/// </summary>
	public int GetTotalTalentOfWrestlersOnTeam(bool userTeam)
	{
		GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
		WrestlerItem[] team = userTeam ? state.PlayerWrestlers : state.OpponentWrestlers;
		int total = 0;
		if (team != null)
		{
			foreach (WrestlerItem wrestler in team)
			{
				if (wrestler != null)
				{
					total += wrestler.Talent;
				}
			}
		}
		return total;
	}

	/// <summary>
	/// Orders the roster by the player's choice: the order picked in the sort menu (talent, level,
	/// or name; highest first), ties and the other orders by
	/// stardom (RosterSortType: rarity and tier, then talent, then level, highest first); reversed
	/// as the sort menu says, or else when RosterReverseSort is set.
	/// </summary>
	public void SortWrestlerInventory()
	{
		SortTypeEnum chosen;
		bool reverse;
		if (!SortPopupController.TryGetChosenSort(SortPopupController.Category.Wrestler, out chosen, out reverse))
		{
			reverse = mPlayerData.rosterReverseSort;
		}
		List<WrestlerItem> original = new List<WrestlerItem>(Wrestlers);
		Wrestlers.Sort(delegate(WrestlerItem a, WrestlerItem b)
		{
			int result = CompareChosen(chosen, a, b);
			if (result == 0)
			{
				result = CompareStardom(a, b);
			}
			if (reverse)
			{
				result = -result;
			}
			return result != 0 ? result : original.IndexOf(a).CompareTo(original.IndexOf(b));
		});
	}

	private static int CompareChosen(SortTypeEnum sortType, WrestlerItem a, WrestlerItem b)
	{
		switch (sortType)
		{
			case SortTypeEnum.Talent:
				return b.Talent.CompareTo(a.Talent);
			case SortTypeEnum.Level:
				return b.Level.CompareTo(a.Level);
			case SortTypeEnum.Alphabetical:
				return string.Compare(LORNETIALocalization.Get(a.Form.Name), LORNETIALocalization.Get(b.Form.Name), StringComparison.CurrentCulture);
			default:
				return 0;
		}
	}

	private static int CompareStardom(WrestlerItem a, WrestlerItem b)
	{
		int rankA = a != null && a.Form != null ? a.Form.TierRarityToInt() : -1;
		int rankB = b != null && b.Form != null ? b.Form.TierRarityToInt() : -1;
		if (rankA != rankB)
		{
			return rankB.CompareTo(rankA);
		}
		int talentA = a != null ? a.Talent : 0;
		int talentB = b != null ? b.Talent : 0;
		if (talentA != talentB)
		{
			return talentB.CompareTo(talentA);
		}
		return (b != null ? b.Level : 0).CompareTo(a != null ? a.Level : 0);
	}

	/// <summary>
	/// Sends the wrestler's entry (level, moves, equipped cards and badges) to the server
	/// (UPDATE_WRESTLER) and tells the listeners it changed.
	/// </summary>
	public void UpdateWrestlerOnServer(WrestlerItem wrestler)
	{
		if (wrestler == null)
		{
			return;
		}
		SendWrestlerChange(wrestler, true);
		RaiseWrestlerUpdated(wrestler);
	}

	/// <summary>
	/// The wrestlers changed in this frame, to be sent at its end: true when the whole entry is to
	/// be sent, false for only its moves.
	/// </summary>
	private readonly Dictionary<WrestlerItem, bool> mWrestlerChanges = new Dictionary<WrestlerItem, bool>();

	/// <summary>
	/// Sends a change of a wrestler when a player is logged in: its whole entry (UPDATE_WRESTLER)
	/// or its equipped moves, an empty ID for an empty slot (ASSIGN_MOVES). The changes of one
	/// frame (a swap of two moves is several) go at its end as one request a wrestler, as the
	/// wrestler then is.
	/// </summary>
	private void SendWrestlerChange(WrestlerItem wrestler, bool wholeEntry)
	{
		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (wrestler == null || session == null || !session.PlayerIsLoggedIn())
		{
			return;
		}
		bool sending = mWrestlerChanges.Count > 0;
		bool whole;
		mWrestlerChanges.TryGetValue(wrestler, out whole);
		mWrestlerChanges[wrestler] = whole || wholeEntry;
		if (!sending)
		{
			Singleton<PlayerInfoScript>.Instance.StartCoroutine(SendWrestlerChangesAtEndOfFrame(session));
		}
	}

	private IEnumerator SendWrestlerChangesAtEndOfFrame(Session session)
	{
		yield return new WaitForEndOfFrame();
		foreach (KeyValuePair<WrestlerItem, bool> change in new List<KeyValuePair<WrestlerItem, bool>>(mWrestlerChanges))
		{
			WrestlerItem wrestler = change.Key;
			TFServerOp op = change.Value
				? Multiplayer.Multiplayer.UpdateWrestler(session, wrestler.FormID, Json.Serialize(wrestler.ToDict()))
				: Multiplayer.Multiplayer.AssignMoves(session, wrestler.FormID, new List<object>(Array.ConvertAll(wrestler.AbilitySet, a => (object)(a != null && a.Form != null ? a.Form.ID : string.Empty))));
			op.Execute();
		}
		mWrestlerChanges.Clear();
	}

	/// <summary>
	/// Selects the wrestler for the line-up slot the caller manages (RosterSuperstarFullViewController
	/// keeps the slot); the selection itself is one wrestler for every slot.
	/// </summary>
	public void SetCurrentWrestler(WrestlerItem wrestler, int slot)
	{
		SetCurrentWrestler(wrestler);
	}

	#endregion

	#region Equipment

	/// <summary>
	/// Whether the move is in one of the wrestler's card slots (the current wrestler's when null).
	/// </summary>
	public bool IsCardEquiped(AbilityItem card, WrestlerItem wrestler)
	{
		return GetEquipedSlotForCard(card, wrestler) >= 0;
	}

	/// <summary>
	/// The card slot holding the move, or -1.
	/// </summary>
	public int GetEquipedSlotForCard(AbilityItem card, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (card == null || wrestler == null)
		{
			return -1;
		}
		return Array.FindIndex(wrestler.AbilitySet, a => a != null && a.Equals(card));
	}

	/// <summary>
	/// The first empty card slot of the wrestler's row (Form.AbilitySlot slots), or -1.
	/// </summary>
	public int GetAvailableSlot(WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (wrestler == null)
		{
			return -1;
		}
		int slots = UsableCardSlots(wrestler);
		for (int i = 0; i < slots; i++)
		{
			if (wrestler.AbilitySet[i] == null)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Puts the move in the slot (moving it out of any other); a null move empties the slot. The
	/// slot holds the wrestler's own item of the move, so it keeps the move's level. The server is
	/// told the wrestler's moves (as for each change of them below).
	/// </summary>
	public void EquipCard(AbilityItem card, int slot, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (wrestler == null || slot < 0 || slot >= wrestler.AbilitySet.Length)
		{
			return;
		}
		wrestler.MarkAbilitySetGiven();
		AbilityItem own = card != null && card.Form != null ? (wrestler.GetAbility(card.Form.ID) ?? card) : null;
		int previous = GetEquipedSlotForCard(own, wrestler);
		if (previous >= 0)
		{
			wrestler.AbilitySet[previous] = null;
		}
		wrestler.AbilitySet[slot] = own;
		SendWrestlerChange(wrestler, false);
	}

	/// <summary>
	/// Takes the move out of its slot (the given one, or wherever it is).
	/// </summary>
	public void UnequipCard(AbilityItem card, int slot, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (wrestler == null || card == null)
		{
			return;
		}
		if (slot < 0 || slot >= wrestler.AbilitySet.Length || wrestler.AbilitySet[slot] == null || !wrestler.AbilitySet[slot].Equals(card))
		{
			slot = GetEquipedSlotForCard(card, wrestler);
		}
		if (slot >= 0)
		{
			wrestler.MarkAbilitySetGiven();
			wrestler.AbilitySet[slot] = null;
			SendWrestlerChange(wrestler, false);
		}
	}

	public void UnequipCardOnSlot(int slot, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (wrestler == null || slot < 0 || slot >= wrestler.AbilitySet.Length)
		{
			return;
		}
		wrestler.MarkAbilitySetGiven();
		wrestler.AbilitySet[slot] = null;
		SendWrestlerChange(wrestler, false);
	}

	/// <summary>
	/// Puts one of the player's badges in the wrestler's badge slot (the current wrestler's when
	/// null), taking it off any wrestler wearing it; the server is told each wrestler that changed.
	/// </summary>
	public void EquipBadge(BadgeItem badge, int slot, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (badge == null || wrestler == null || slot < 0 || slot >= wrestler.BadgeSet.Length)
		{
			return;
		}
		foreach (WrestlerItem owned in Wrestlers)
		{
			if (owned == null)
			{
				continue;
			}
			for (int i = 0; i < owned.BadgeSet.Length; i++)
			{
				if (owned.BadgeSet[i] == badge)
				{
					owned.BadgeSet[i] = null;
					if (owned != wrestler)
					{
						SendWrestlerChange(owned, true);
					}
				}
			}
		}
		wrestler.BadgeSet[slot] = badge;
		SendWrestlerChange(wrestler, true);
	}

	/// <summary>
	/// Takes the badge off the wrestler's slot (the given one, or wherever the wrestler wears it).
	/// </summary>
	public void UnequipBadge(BadgeItem badge, int slot, WrestlerItem wrestler)
	{
		wrestler = wrestler ?? GetCurrentWrestler();
		if (badge == null || wrestler == null)
		{
			return;
		}
		if (slot < 0 || slot >= wrestler.BadgeSet.Length || wrestler.BadgeSet[slot] != badge)
		{
			slot = Array.IndexOf(wrestler.BadgeSet, badge);
		}
		if (slot >= 0)
		{
			wrestler.BadgeSet[slot] = null;
			SendWrestlerChange(wrestler, true);
		}
	}

	/// <summary>
	/// The player's badges no wrestler wears, of this slot shape (all shapes for 0).
	/// </summary>
	public List<BadgeItem> GetAllUnequipedBadges(int shape)
	{
		HashSet<BadgeItem> worn = new HashSet<BadgeItem>();
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler != null)
			{
				foreach (BadgeItem badge in wrestler.BadgeSet)
				{
					if (badge != null)
					{
						worn.Add(badge);
					}
				}
			}
		}
		return Badges.FindAll(b => b != null && b.Form != null && !worn.Contains(b) && (shape == 0 || b.IsThisBadgeWearable(shape)));
	}

	private static int UsableCardSlots(WrestlerItem wrestler)
	{
		int slots = wrestler.Form != null ? wrestler.Form.AbilitySlot : wrestler.AbilitySet.Length;
		return Math.Max(0, Math.Min(slots, wrestler.AbilitySet.Length));
	}

	#endregion

	private void RaiseWrestlerUpdated(WrestlerItem wrestler)
	{
		if (onWrestlerUpdated != null)
		{
			onWrestlerUpdated(wrestler);
		}
	}

	private void Track(bool track, string itemID, string itemName, int change, int total)
	{
		if (track && change != 0)
		{
			Singleton<WPAnalyticsManager>.Instance.TrackGameTransaction(itemID, itemName, change, total);
		}
	}

	private static long ServerNow()
	{
		return TFUtils.ServerTimeUtc.UnixTimestamp();
	}

	/// <summary>
	/// Posts to a route of the game server with its parameters as name, value pairs, when a player
	/// is logged in; the replies' handlers (ICMultiplayer) take in what the server now holds.
	/// </summary>
	private static void SendToServer(string route, params object[] nameValuePairs)
	{
		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (session == null || !session.PlayerIsLoggedIn())
		{
			return;
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
		{
			parameters[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
		}
		new TFServerOp(session, route, parameters, null).Execute();
	}

	/// <summary>
	/// The saved part: "Wrestlers" (entries as WrestlerItem reads them), "Currencies", "ColorTP",
	/// "HealthPackUpdatedAt", "Badges" (as BadgeItem saves them), "Skins" (skin IDs) and
	/// "ExtraWrestlerSlots". Posters and tokens come from the server at every login.
	/// </summary>
	internal Dictionary<string, object> ToSaveDict()
	{
		List<object> wrestlers = new List<object>();
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			wrestlers.Add(wrestler.ToDict());
		}

		Dictionary<string, object> currencies = new Dictionary<string, object>();
		foreach (KeyValuePair<string, ObscuredInt> pair in CurrencyInventory)
		{
			currencies[pair.Key] = (int)pair.Value;
		}

		Dictionary<string, object> colorTP = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> pair in Color_TP_Pools)
		{
			colorTP[pair.Key] = pair.Value;
		}

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["Wrestlers"] = wrestlers;
		dict["Currencies"] = currencies;
		dict["ColorTP"] = colorTP;
		dict["HealthPackUpdatedAt"] = HealthPackUpdatedAt;

		List<object> badges = new List<object>();
		foreach (BadgeItem badge in Badges)
		{
			if (badge != null && badge.Form != null)
			{
				Dictionary<string, object> badgeDict = new Dictionary<string, object>();
				badge.SaveToDict(badgeDict);
				badges.Add(badgeDict);
			}
		}
		dict["Badges"] = badges;

		List<object> skins = new List<object>();
		foreach (SkinData skin in Skins)
		{
			if (skin != null)
			{
				skins.Add(skin.ID);
			}
		}
		dict["Skins"] = skins;
		dict["ExtraWrestlerSlots"] = mExtraWrestlerSlots;
		return dict;
	}

	internal void LoadSaveDict(Dictionary<string, object> dict)
	{
		Badges.Clear();
		List<object> badges = TFUtils.LoadList<object>(dict, "Badges");
		if (badges != null)
		{
			foreach (object entry in badges)
			{
				Dictionary<string, object> badgeDict = entry as Dictionary<string, object>;
				BadgeItem badge = badgeDict != null ? new BadgeItem(badgeDict) : null;
				if (badge != null && badge.Form != null)
				{
					Badges.Add(badge);
				}
			}
		}

		Skins.Clear();
		List<object> skins = TFUtils.LoadList<object>(dict, "Skins");
		if (skins != null)
		{
			foreach (object id in skins)
			{
				SkinData skin = id as string != null ? SkinDataManager.Instance.GetData((string)id) : null;
				if (skin != null)
				{
					Skins.Add(skin);
				}
			}
		}

		mExtraWrestlerSlots = TFUtils.LoadInt(dict, "ExtraWrestlerSlots", 0);

		DeserializeWrestlers(TFUtils.LoadList<object>(dict, "Wrestlers"));

		CurrencyInventory.Clear();
		Dictionary<string, object> currencies = TFUtils.TryLoadDict(dict, "Currencies");
		if (currencies != null)
		{
			foreach (string key in currencies.Keys)
			{
				CurrencyInventory[key] = Convert.ToInt32(currencies[key]);
			}
		}

		Color_TP_Pools.Clear();
		Dictionary<string, object> colorTP = TFUtils.TryLoadDict(dict, "ColorTP");
		if (colorTP != null)
		{
			foreach (string key in colorTP.Keys)
			{
				Color_TP_Pools[key] = Convert.ToInt32(colorTP[key]);
			}
		}

		HealthPackUpdatedAt = TFUtils.LoadUint(dict, "HealthPackUpdatedAt", 0);
	}
}
