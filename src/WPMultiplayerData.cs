using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// The player's PVP line-ups: the offensive wrestlers (who fight the opponents the player picks)
/// and the defensive ones (whom other players fight). Both are kept in the save by row ID and hold
/// the player's own WrestlerItems; the defence is also sent to the server (SET_PVP).
/// </summary>
public class WPMultiplayerData
{
	private const string OFFENSIVE_KEY = "Offensive";
	private const string DEFENSIVE_KEY = "Defensive";

	private readonly WPResourceData mResources;

	public List<WrestlerItem> OffensiveSS = new List<WrestlerItem>();

	public List<WrestlerItem> DefensiveSS = new List<WrestlerItem>();

	internal WPMultiplayerData(WPResourceData resources)
	{
		mResources = resources;
	}

	/// <summary>
	/// Puts the wrestler in the offensive slot, the list growing with empty slots as needed; with
	/// save the player's save is sent afterwards.
	/// </summary>
	public void SetOffensiveSS(WrestlerItem wrestler, int slot, bool save = true)
	{
		SetSlot(OffensiveSS, wrestler, slot);
		if (save)
		{
			Singleton<PlayerInfoScript>.Instance.SaveWP();
		}
	}

	/// <summary>
	/// Puts the wrestler in the defensive slot, the list growing with empty slots as needed. The
	/// server hears of it with the next UpdatePvPData.
	/// </summary>
	public void SetDefensiveSS(WrestlerItem wrestler, int slot)
	{
		SetSlot(DefensiveSS, wrestler, slot);
	}

	/// <summary>
	/// Brings both line-ups up to date with the roster, then sends the defence (the wrestlers'
	/// entries) with the player's PVP name to the server. With showConfirm the screen waits for
	/// the server's answer (SET_PVP). Nothing is sent without a logged-in player.
	/// </summary>
	public void UpdatePvPData(bool showConfirm = false, MessageCallback callback = null)
	{
		RefreshWrestlers();

		Session session = SessionManager.HasInstance ? SessionManager.Instance.theSession : null;
		if (session == null || !session.PlayerIsLoggedIn())
		{
			return;
		}

		List<object> defense = new List<object>();
		foreach (WrestlerItem wrestler in DefensiveSS)
		{
			if (wrestler != null)
			{
				defense.Add(wrestler.ToDict());
			}
		}
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["player_name"] = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName ?? string.Empty;
		parameters["defense"] = Json.Serialize(defense);

		TFServerOp op = new TFServerOp(session, Multiplayer.ICUrls.SET_PVP, parameters, callback);
		if (showConfirm)
		{
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.SET_PVP, null, op);
		}
		op.Execute();
	}

	/// <summary>
	/// Points both line-ups at the roster's current items (a wrestler that evolved is found by its
	/// group) and empties slots whose wrestler is gone. An offence shorter than a full side is
	/// filled with owned wrestlers not in it yet.
	/// </summary>
	internal void RefreshWrestlers()
	{
		Refresh(OffensiveSS);
		Refresh(DefensiveSS);
		foreach (WrestlerItem wrestler in mResources.Wrestlers)
		{
			if (OffensiveSS.Count >= GameStateData.MAX_WRESTLERS_PER_SIDE)
			{
				break;
			}
			if (wrestler != null && !OffensiveSS.Contains(wrestler))
			{
				OffensiveSS.Add(wrestler);
			}
		}
	}

	/// <summary>
	/// The line-ups as row IDs ("" for an empty slot).
	/// </summary>
	internal Dictionary<string, object> ToSaveDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict[OFFENSIVE_KEY] = ToIDs(OffensiveSS);
		dict[DEFENSIVE_KEY] = ToIDs(DefensiveSS);
		return dict;
	}

	/// <summary>
	/// Takes the line-ups of a save, finding each row ID among the roster (already loaded).
	/// </summary>
	internal void LoadSaveDict(Dictionary<string, object> dict)
	{
		FromIDs(OffensiveSS, TFUtils.LoadList<object>(dict, OFFENSIVE_KEY));
		FromIDs(DefensiveSS, TFUtils.LoadList<object>(dict, DEFENSIVE_KEY));
	}

	private void Refresh(List<WrestlerItem> lineup)
	{
		for (int i = 0; i < lineup.Count; i++)
		{
			WrestlerItem wrestler = lineup[i];
			if (wrestler == null || mResources.Wrestlers.Contains(wrestler))
			{
				continue;
			}
			WrestlerItem current = mResources.GetWrestler(wrestler.FormID);
			if (current == null && wrestler.Form != null)
			{
				current = mResources.GetWrestlerBySSGroupID(wrestler.Form.GroupID);
			}
			lineup[i] = current;
		}
		while (lineup.Count > 0 && lineup[lineup.Count - 1] == null)
		{
			lineup.RemoveAt(lineup.Count - 1);
		}
	}

	private static void SetSlot(List<WrestlerItem> lineup, WrestlerItem wrestler, int slot)
	{
		if (slot < 0)
		{
			return;
		}
		while (lineup.Count <= slot)
		{
			lineup.Add(null);
		}
		lineup[slot] = wrestler;
	}

	private static List<object> ToIDs(List<WrestlerItem> lineup)
	{
		List<object> ids = new List<object>();
		foreach (WrestlerItem wrestler in lineup)
		{
			ids.Add(wrestler != null ? wrestler.FormID : string.Empty);
		}
		return ids;
	}

	private void FromIDs(List<WrestlerItem> lineup, List<object> ids)
	{
		lineup.Clear();
		if (ids == null)
		{
			return;
		}
		foreach (object id in ids)
		{
			lineup.Add(id as string != null ? mResources.GetWrestler((string)id) : null);
		}
	}
}
