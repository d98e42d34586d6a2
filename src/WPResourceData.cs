using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// What the player owns: wrestlers, currencies, posters, tokens and colour training points. The
/// server's replies fill it at login and after each change; the save keeps the wrestlers,
/// currencies and colour pools too, so a player's tutorial grants outlive the session.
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
	/// Per regenerating currency, the server time (seconds) its next unit is due.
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
				Wrestlers.Add(new WrestlerItem(dict, true));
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
			Wrestlers.Add(new WrestlerItem(dict, true));
			return true;
		}
		return wrestler.Load(dict);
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
	/// The saved part: "Wrestlers" (entries as WrestlerItem reads them), "Currencies", "ColorTP" and
	/// "HealthPackUpdatedAt". Posters and tokens come from the server at every login.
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
		return dict;
	}

	internal void LoadSaveDict(Dictionary<string, object> dict)
	{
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
