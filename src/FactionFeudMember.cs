using System.Collections.Generic;

/// <summary>
/// One player on a feud team (the player's or the opponent's), or the player's own feud roster:
/// who they are (with their standing in their faction), the war score they have earned in the
/// current brawl, the wrestlers they fight with (one per roster slot; null for an empty slot), and
/// who has claimed them as an opponent.
/// </summary>
public class FactionFeudMember
{
	public string ID;

	public string name;

	public int warScore;

	/// <summary>
	/// The member's standing in their faction (role, level, place, last time online).
	/// </summary>
	public AllianceUserData data;

	/// <summary>
	/// The wrestlers in the member's feud roster, slot by slot; the player's own are the player's
	/// WrestlerItems, so they compare equal to the roster's.
	/// </summary>
	public WrestlerItem[] wrestlers = new WrestlerItem[0];

	/// <summary>
	/// The summed talent of the member's roster.
	/// </summary>
	public int totalTalent;

	/// <summary>
	/// The ID of the player on the other team who has claimed this member as their opponent; empty
	/// when unclaimed.
	/// </summary>
	public string claimedByID = string.Empty;

	/// <summary>
	/// How many fights the claiming player has had against this member.
	/// </summary>
	public int numberOfFightsByClaimed;

	/// <summary>
	/// Builds a member from the server's member object: "user_id", "name", "war_score", the
	/// standing fields AllianceUserData reads ("role", "rank", "power", "level", "last_online",
	/// "rank_in_faction"), "wrestlers" (wrestler objects or IDs, one per slot), "total_talent" (the
	/// roster's talent summed when absent), "claimed_by" and "fights_by_claimed".
	/// </summary>
	public static FactionFeudMember FromDict(Dictionary<string, object> dict)
	{
		FactionFeudMember member = new FactionFeudMember();
		member.ID = TFUtils.LoadString(dict, "user_id", null);
		member.name = TFUtils.LoadString(dict, "name", string.Empty);
		member.warScore = TFUtils.LoadInt(dict, "war_score", 0);
		member.claimedByID = TFUtils.LoadString(dict, "claimed_by", string.Empty);
		member.numberOfFightsByClaimed = TFUtils.LoadInt(dict, "fights_by_claimed", 0);

		member.data = new AllianceUserData(member.name, member.ID, 1, 0, 0, -1L, int.MaxValue);
		AllianceUserData known = Singleton<AllianceManager>.Instance.GetAllianceUserData(member.ID);
		if (known != null)
		{
			member.data.Rank = known.Rank;
			member.data.Role = known.Role;
			member.data.PlayerPower = known.PlayerPower;
			member.data.PlayerLevel = known.PlayerLevel;
			member.data.LastOnline = known.LastOnline;
			member.data.PlayerRankInFaction = known.PlayerRankInFaction;
			member.data.Avatar = known.Avatar;
		}
		member.data.LoadFromDict(dict);
		member.data.Id = member.ID;
		member.data.Name = member.name;

		bool isPlayer = member.ID != null && member.ID == Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
		List<object> wrestlerList = TFUtils.LoadList<object>(dict, "wrestlers");
		if (wrestlerList != null)
		{
			member.wrestlers = new WrestlerItem[wrestlerList.Count];
			for (int i = 0; i < wrestlerList.Count; i++)
			{
				member.wrestlers[i] = LoadWrestler(wrestlerList[i], isPlayer);
			}
		}

		int talent = 0;
		foreach (WrestlerItem wrestler in member.wrestlers)
		{
			if (wrestler != null)
			{
				talent += wrestler.Talent;
			}
		}
		member.totalTalent = TFUtils.LoadInt(dict, "total_talent", talent);
		return member;
	}

	/// <summary>
	/// The member's place among their faction's members.
	/// </summary>
	public int GetRank()
	{
		return data != null ? data.PlayerRankInFaction : 0;
	}

	/// <summary>
	/// The member's player level; 0 when unknown.
	/// </summary>
	public int GetLevel()
	{
		return data != null ? data.PlayerLevel : 0;
	}

	/// <summary>
	/// The ID of the member's role in their faction, or null.
	/// </summary>
	public string GetRole()
	{
		return data != null ? data.Role : null;
	}

	/// <summary>
	/// "Online" or how long ago the member was last online.
	/// </summary>
	public string GetLastOnline()
	{
		return data != null ? data.GetLastOnlineText() : LORNETIALocalization.Get("!!OFFLINE");
	}

	/// <summary>
	/// How many roster slots hold a wrestler.
	/// </summary>
	public int GetTotalWrestlerCount()
	{
		int count = 0;
		foreach (WrestlerItem wrestler in wrestlers)
		{
			if (wrestler != null)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// How many of the roster's wrestlers can fight (are not injured).
	/// </summary>
	public int GetUninjuredWrestlerCount()
	{
		int count = 0;
		foreach (WrestlerItem wrestler in wrestlers)
		{
			if (wrestler != null && !wrestler.IsInjured())
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// A roster slot: a wrestler object or a wrestler ID; null or "" is an empty slot. The player's
	/// own wrestlers are looked up among the player's, so they are the same items.
	/// </summary>
	private static WrestlerItem LoadWrestler(object entry, bool isPlayer)
	{
		Dictionary<string, object> wrestlerDict = entry as Dictionary<string, object>;
		string wrestlerId = wrestlerDict != null ? TFUtils.LoadString(wrestlerDict, "ID", null) : entry as string;
		if (string.IsNullOrEmpty(wrestlerId))
		{
			return null;
		}
		if (isPlayer)
		{
			WrestlerItem owned = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestler(wrestlerId);
			if (owned != null)
			{
				return owned;
			}
		}
		return wrestlerDict != null ? new WrestlerItem(wrestlerDict, false) : new WrestlerItem(wrestlerId);
	}
}
