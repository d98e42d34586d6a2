using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fight card: a limited-time event over one league's quests, fought in order by a team the
/// player locks in when joining. It keeps the team (one place per slot position), the opponents
/// of each quest with the health they were left on, the wrestlers who won each quest, and the
/// reward tiers the team's talent picks from.
/// </summary>
public class FightCard
{
	/// <summary>
	/// The card's look and rules as the server describes them.
	/// </summary>
	public class CardData
	{
		/// <summary>
		/// The card's ID, which the server's join and exit calls name.
		/// </summary>
		public string ID = string.Empty;

		/// <summary>
		/// The card's colours, used to tint its screens and the map.
		/// </summary>
		public Color PrimaryColor_1 = Color.white;
		public Color PrimaryColor_2 = Color.white;
		public Color SecondaryColor_1 = Color.white;
		public Color SecondaryColor_2 = Color.white;

		/// <summary>
		/// Art downloaded on demand: the hub's edge art, the battle hub logo and the hub tile.
		/// </summary>
		public string CardHubImageOTA = string.Empty;
		public string BattleHubImageOTA = string.Empty;
		public string BattleHubTileArt = string.Empty;
	}

	private string mLeagueID;
	private DateTime mEndTime;

	// Form IDs of the team, one per place; null for an empty place. Kept so the team can be found
	// again in a reloaded roster.
	private string[] mWrestlerIDs = new string[0];

	// Quest ID -> the health (0 to 1) each opponent of that quest was left on.
	private Dictionary<string, float[]> mOpponentHealth = new Dictionary<string, float[]>();

	public CardData Data { get; private set; }

	/// <summary>
	/// The roster's slots, in order.
	/// </summary>
	public List<FightCardSlotTemplateData> Slots { get; private set; }

	/// <summary>
	/// The reward tiers, lowest talent first.
	/// </summary>
	public List<FightCardRewardsData> Rewards { get; private set; }

	/// <summary>
	/// The team: the places of all slots one after another (see Slots); null for an empty place.
	/// </summary>
	public WrestlerItem[] Wrestlers { get; private set; }

	/// <summary>
	/// Each quest's opponents, by quest ID.
	/// </summary>
	public Dictionary<string, List<WrestlerItem>> Opponents { get; private set; }

	/// <summary>
	/// The player's wrestlers who won each quest, by quest ID.
	/// </summary>
	public Dictionary<string, List<WrestlerItem>> VictoriousSuperStars { get; private set; }

	/// <summary>
	/// True while the player takes part in the card.
	/// </summary>
	public bool Joined { get; private set; }

	/// <summary>
	/// The team's talent when it was locked in; 0 when none was locked.
	/// </summary>
	public int LockedTotalTalent { get; private set; }

	/// <summary>
	/// The ID the server gave this run of the card, sent with each match's results.
	/// </summary>
	public string TransactionID { get; private set; }

	/// <summary>
	/// The league whose quests the card's matches are; null when the league table has no row.
	/// </summary>
	public LeagueData League
	{
		get { return LeagueDataManager.Instance.GetData(mLeagueID, true); }
	}

	/// <summary>
	/// Reads a card object sent by the server: "id", "league_id", "end_time" (seconds since 1970),
	/// "joined", "transaction_id", "locked_total_talent", the colours "primary_color_1",
	/// "primary_color_2", "secondary_color_1", "secondary_color_2" (HTML colours), the art
	/// "card_hub_art", "battle_hub_art" and "battle_hub_tile_art", "slots" (slot objects),
	/// "rewards" (tier objects), "wrestlers" (a form ID per place, empty for none), "opponents"
	/// ({quest ID: [wrestler objects]}), "victories" ({quest ID: [form IDs]}) and
	/// "opponent_health" ({quest ID: [0 to 1 per opponent]}).
	/// </summary>
	public FightCard(Dictionary<string, object> dict)
	{
		Data = new CardData();
		Slots = new List<FightCardSlotTemplateData>();
		Rewards = new List<FightCardRewardsData>();
		Opponents = new Dictionary<string, List<WrestlerItem>>();
		VictoriousSuperStars = new Dictionary<string, List<WrestlerItem>>();
		Wrestlers = new WrestlerItem[0];
		TransactionID = string.Empty;
		if (dict == null)
		{
			return;
		}

		Data.ID = TFUtils.LoadString(dict, "id", string.Empty);
		Data.PrimaryColor_1 = UnityUtils.LoadHtmlColor(dict, "primary_color_1", Data.PrimaryColor_1);
		Data.PrimaryColor_2 = UnityUtils.LoadHtmlColor(dict, "primary_color_2", Data.PrimaryColor_2);
		Data.SecondaryColor_1 = UnityUtils.LoadHtmlColor(dict, "secondary_color_1", Data.SecondaryColor_1);
		Data.SecondaryColor_2 = UnityUtils.LoadHtmlColor(dict, "secondary_color_2", Data.SecondaryColor_2);
		Data.CardHubImageOTA = TFUtils.LoadString(dict, "card_hub_art", string.Empty);
		Data.BattleHubImageOTA = TFUtils.LoadString(dict, "battle_hub_art", string.Empty);
		Data.BattleHubTileArt = TFUtils.LoadString(dict, "battle_hub_tile_art", string.Empty);

		mLeagueID = TFUtils.LoadString(dict, "league_id", string.Empty);
		mEndTime = TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, "end_time", 0L) * 1000L);
		Joined = TFUtils.LoadBool(dict, "joined", false);
		TransactionID = TFUtils.LoadString(dict, "transaction_id", string.Empty);
		LockedTotalTalent = TFUtils.LoadInt(dict, "locked_total_talent", 0);

		foreach (Dictionary<string, object> slot in LoadDicts(dict, "slots"))
		{
			Slots.Add(new FightCardSlotTemplateData(slot));
		}

		foreach (Dictionary<string, object> tier in LoadDicts(dict, "rewards"))
		{
			Rewards.Add(new FightCardRewardsData(tier));
		}
		Rewards.Sort((a, b) => a.MaxTalent.CompareTo(b.MaxTalent));

		int places = 0;
		foreach (FightCardSlotTemplateData slot in Slots)
		{
			places += slot.SlotCount;
		}
		List<object> wrestlerIDs = TFUtils.LoadList<object>(dict, "wrestlers");
		mWrestlerIDs = new string[Math.Max(places, wrestlerIDs != null ? wrestlerIDs.Count : 0)];
		for (int i = 0; wrestlerIDs != null && i < wrestlerIDs.Count; i++)
		{
			string id = wrestlerIDs[i] != null ? wrestlerIDs[i].ToString() : null;
			mWrestlerIDs[i] = string.IsNullOrEmpty(id) ? null : id;
		}
		Wrestlers = new WrestlerItem[mWrestlerIDs.Length];
		RefreshWrestlers();

		Dictionary<string, object> opponents = TFUtils.TryLoadDict(dict, "opponents");
		if (opponents != null)
		{
			foreach (KeyValuePair<string, object> quest in opponents)
			{
				List<WrestlerItem> list = new List<WrestlerItem>();
				foreach (Dictionary<string, object> wrestler in AsDicts(quest.Value))
				{
					list.Add(new WrestlerItem(wrestler, false));
				}
				Opponents[quest.Key] = list;
			}
		}

		Dictionary<string, object> victories = TFUtils.TryLoadDict(dict, "victories");
		if (victories != null)
		{
			foreach (KeyValuePair<string, object> quest in victories)
			{
				List<WrestlerItem> list = new List<WrestlerItem>();
				System.Collections.IEnumerable ids = quest.Value as System.Collections.IEnumerable;
				if (ids != null && !(quest.Value is string))
				{
					foreach (object id in ids)
					{
						WrestlerItem winner = FindTeamWrestler(Convert.ToString(id));
						list.Add(winner ?? new WrestlerItem(Convert.ToString(id)));
					}
				}
				VictoriousSuperStars[quest.Key] = list;
			}
		}

		Dictionary<string, object> health = TFUtils.TryLoadDict(dict, "opponent_health");
		if (health != null)
		{
			foreach (KeyValuePair<string, object> quest in health)
			{
				List<float> ratios = new List<float>();
				System.Collections.IEnumerable values = quest.Value as System.Collections.IEnumerable;
				if (values != null && !(quest.Value is string))
				{
					foreach (object value in values)
					{
						ratios.Add(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
					}
				}
				SetOpponentHealth(quest.Key, ratios.ToArray());
			}
		}
	}

	/// <summary>
	/// The index, in the league's quest order, of the first quest not won yet: the number of
	/// quests won in a row from the first. Equals the quest count once all are won.
	/// </summary>
	public int GetNextUnlockedQuestIndex()
	{
		LeagueData league = League;
		if (league == null)
		{
			return 0;
		}
		int index = 0;
		while (index < league.Quests.Count && VictoriousSuperStars.ContainsKey(league.Quests[index].ID))
		{
			index++;
		}
		return index;
	}

	/// <summary>
	/// Whole seconds until the card ends on the server's clock; 0 once it has ended.
	/// </summary>
	public uint GetTimeRemaining()
	{
		double seconds = (mEndTime - TFUtils.ServerTimeUtc).TotalSeconds;
		return seconds <= 0 ? 0u : (uint)seconds;
	}

	/// <summary>
	/// The reward tier of the team's talent (the locked talent when there is one): the lowest tier
	/// whose MaxTalent is above it, or the highest tier. Null when the card has no tiers.
	/// </summary>
	public FightCardRewardsData GetRewardTier()
	{
		if (Rewards.Count == 0)
		{
			return null;
		}
		int talent = GetTeamTalent();
		foreach (FightCardRewardsData tier in Rewards)
		{
			if (talent < tier.MaxTalent)
			{
				return tier;
			}
		}
		return Rewards[Rewards.Count - 1];
	}

	/// <summary>
	/// The number of the tier GetRewardTier picks; 0 when the card has no tiers.
	/// </summary>
	public int GetCurrentTier()
	{
		FightCardRewardsData tier = GetRewardTier();
		return tier != null ? tier.Tier : 0;
	}

	/// <summary>
	/// True when the team has someone and every wrestler on it is injured.
	/// </summary>
	public bool CheckAllWrestlersInjured()
	{
		bool any = false;
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler == null)
			{
				continue;
			}
			any = true;
			if (!wrestler.IsInjured())
			{
				return false;
			}
		}
		return any;
	}

	/// <summary>
	/// Takes the server's acknowledgement of leaving the card: the player is no longer in it and
	/// the team's places are emptied. A quit (isQuit) abandons the run, so its wins are dropped
	/// too; a finished run keeps them.
	/// </summary>
	public void ApplyQuitState(bool isQuit)
	{
		Joined = false;
		LockedTotalTalent = 0;
		TransactionID = string.Empty;
		for (int i = 0; i < mWrestlerIDs.Length; i++)
		{
			mWrestlerIDs[i] = null;
			Wrestlers[i] = null;
		}
		if (isQuit)
		{
			VictoriousSuperStars.Clear();
		}
	}

	/// <summary>
	/// Forgets the health the opponents were left on, so each quest's opponents are at full health
	/// again.
	/// </summary>
	public void FlushOpponentHealth()
	{
		mOpponentHealth.Clear();
		foreach (List<WrestlerItem> opponents in Opponents.Values)
		{
			foreach (WrestlerItem opponent in opponents)
			{
				if (opponent != null)
				{
					opponent.SetCurrentHP(opponent.HP);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the health (0 to 1) each opponent of the quest was left on and sets it on them.
	/// </summary>
	internal void SetOpponentHealth(string questID, float[] ratios)
	{
		if (questID == null || ratios == null)
		{
			return;
		}
		mOpponentHealth[questID] = ratios;

		List<WrestlerItem> opponents;
		if (Opponents.TryGetValue(questID, out opponents))
		{
			for (int i = 0; i < opponents.Count && i < ratios.Length; i++)
			{
				if (opponents[i] != null)
				{
					opponents[i].SetCurrentHP(Mathf.RoundToInt(Mathf.Clamp01(ratios[i]) * opponents[i].HP));
				}
			}
		}
	}

	/// <summary>
	/// Records the player's wrestlers who won the quest.
	/// </summary>
	internal void SetVictory(string questID, List<WrestlerItem> winners)
	{
		if (questID != null)
		{
			VictoriousSuperStars[questID] = winners != null ? new List<WrestlerItem>(winners) : new List<WrestlerItem>();
		}
	}

	/// <summary>
	/// Points the team's places at the player's current wrestler items (found by form ID), so a
	/// reloaded roster shows up on the card; a wrestler no longer owned leaves its place empty.
	/// </summary>
	internal void RefreshWrestlers()
	{
		List<WrestlerItem> roster = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;
		for (int i = 0; i < mWrestlerIDs.Length; i++)
		{
			string id = mWrestlerIDs[i];
			Wrestlers[i] = id == null ? null : roster.Find(w => w != null && w.Form != null && w.Form.ID == id);
		}
	}

	private int GetTeamTalent()
	{
		if (LockedTotalTalent != 0)
		{
			return LockedTotalTalent;
		}
		int talent = 0;
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler != null)
			{
				talent += wrestler.Talent;
			}
		}
		return talent;
	}

	private WrestlerItem FindTeamWrestler(string formID)
	{
		foreach (WrestlerItem wrestler in Wrestlers)
		{
			if (wrestler != null && wrestler.Form != null && wrestler.Form.ID == formID)
			{
				return wrestler;
			}
		}
		return null;
	}

	private static IEnumerable<Dictionary<string, object>> LoadDicts(Dictionary<string, object> dict, string key)
	{
		object value;
		dict.TryGetValue(key, out value);
		return AsDicts(value);
	}

	private static IEnumerable<Dictionary<string, object>> AsDicts(object value)
	{
		System.Collections.IEnumerable list = value as System.Collections.IEnumerable;
		if (list == null || value is string)
		{
			yield break;
		}
		foreach (object item in list)
		{
			Dictionary<string, object> itemDict = item as Dictionary<string, object>;
			if (itemDict != null)
			{
				yield return itemDict;
			}
		}
	}
}
