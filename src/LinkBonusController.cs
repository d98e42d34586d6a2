using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The link bonuses of a match. Two wrestlers linked to each other (see WrestlerLinksDataManager)
/// on one team give that team the link's bonus; p1_active_link is the player's team's, and
/// p2_active_link the opponent's (null when none). The Get and Apply members give a side's share
/// of one kind of bonus, which BoostController adds to the boosts' share when trainers are off.
/// </summary>
public class LinkBonusController : Singleton<LinkBonusController>
{
	/// <summary>
	/// Six link categories, as WrestlerLink keeps them (TagTeam to Era).
	/// </summary>
	private const int LINK_CATEGORY_COUNT = 6;

	public LinkBonusItem p1_active_link;
	public LinkBonusItem p2_active_link;

	/// <summary>
	/// The groups of the wrestlers that form each side's active link.
	/// </summary>
	private List<string> mP1LinkedGroups = new List<string>();
	private List<string> mP2LinkedGroups = new List<string>();

	/// <summary>
	/// Finds each team's active link: the first pair of team mates (in team order) with a link
	/// between them whose row exists. Null entries are empty slots.
	/// </summary>
	public void UpdateLinkBonuses(WrestlerItem[] team1, WrestlerItem[] team2)
	{
		p1_active_link = FindActiveLink(team1, mP1LinkedGroups);
		p2_active_link = FindActiveLink(team2, mP2LinkedGroups);
	}

	private LinkBonusItem FindActiveLink(WrestlerItem[] team, List<string> linkedGroups)
	{
		linkedGroups.Clear();
		if (team == null)
		{
			return null;
		}
		for (int i = 0; i < team.Length; i++)
		{
			if (team[i] == null || team[i].Form == null)
			{
				continue;
			}
			for (int j = i + 1; j < team.Length; j++)
			{
				if (team[j] == null || team[j].Form == null)
				{
					continue;
				}
				string linkID = FindLink(team[i].Form.GroupID, team[j].Form.GroupID);
				if (linkID == null)
				{
					continue;
				}
				EraAndStableData data = EraAndStableDataManager.Instance.GetData(linkID, true);
				if (data == null)
				{
					continue;
				}
				LinkBonusItem link = new LinkBonusItem();
				link.RegisterData(data);
				linkedGroups.Add(team[i].Form.GroupID);
				linkedGroups.Add(team[j].Form.GroupID);
				return link;
			}
		}
		return null;
	}

	/// <summary>
	/// The ID of a link between the two groups, or null.
	/// </summary>
	private string FindLink(string groupA, string groupB)
	{
		if (groupA == groupB)
		{
			return null;
		}
		for (int i = 0; i < LINK_CATEGORY_COUNT; i++)
		{
			Dictionary<string, string> links = WrestlerLinksDataManager.Instance.GetSSListForCategory(groupA, (SSLinkCategory)i);
			string linkID;
			if (links != null && links.TryGetValue(groupB, out linkID))
			{
				return linkID;
			}
		}
		return null;
	}

	/// <summary>
	/// The boost entry for the wrestler's side's active link (logo and description), when the
	/// wrestler is one of the two linked wrestlers; else null.
	/// </summary>
	public Boost GetLinkBoostWithWrestler(WrestlerItem wrestler, bool isOpponent)
	{
		LinkBonusItem link = isOpponent ? p2_active_link : p1_active_link;
		List<string> linkedGroups = isOpponent ? mP2LinkedGroups : mP1LinkedGroups;
		if (link == null || wrestler == null || wrestler.Form == null || !linkedGroups.Contains(wrestler.Form.GroupID))
		{
			return null;
		}
		Sprite icon = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(link.link_logo, typeof(Sprite)) as Sprite;
		return new Boost(icon, link.link_description);
	}

	/// <summary>
	/// Health raised by the side's Health link: value1 is a whole percent, so 1000 with a 10 link
	/// gives 1100. With return_raw_value it returns the percent (0 without such a link).
	/// </summary>
	public int ApplyLinkHealth(PlayerType player, int health, bool return_raw_value = false)
	{
		int percent = GetValue1(GetLink(player), Link_Bonus_Types.Health);
		if (return_raw_value)
		{
			return percent;
		}
		return Mathf.CeilToInt(health * (1 + percent * 0.01f));
	}

	/// <summary>
	/// The health the player's ChanceToRegainHealth link gives back this turn: value1 when a roll
	/// of 0 to 100 is at most its chance (value2 percent; 0 never fires), else 0. An injured
	/// wrestler regains nothing.
	/// </summary>
	public int GetLinkHealthRegen()
	{
		int amount = GetValue1(p1_active_link, Link_Bonus_Types.ChanceToRegainHealth);
		if (amount == 0)
		{
			return 0;
		}
		if (WPGame.Instance.Players[0].Wrestler.IsInjured())
		{
			return 0;
		}
		int chance = p1_active_link.link_value2 is int ? (int)p1_active_link.link_value2 : 0;
		if (chance == 0 || Random.Range(0, 100 + 1) > chance)
		{
			return 0;
		}
		return amount;
	}

	/// <summary>
	/// The extra starting mana the side's ExtraMP link gives for this gem colour: value1 when its
	/// colour (value2) is this colour or Rainbow, else 0.
	/// </summary>
	public int GetLinkExtraMP(PlayerType player, GemType gem_color)
	{
		LinkBonusItem link = GetLink(player);
		int amount = GetValue1(link, Link_Bonus_Types.ExtraMP);
		if (amount == 0 || !(link.link_value2 is GemType))
		{
			return 0;
		}
		GemType color = (GemType)link.link_value2;
		return (color == gem_color || color == GemType.Rainbow) ? amount : 0;
	}

	/// <summary>
	/// A move cost lowered by the side's AbilityCostReduce link (value1 percent, at most 100); the
	/// cost stays at least 1, so 7 with 30 gives 5. With return_raw_value it returns the percent.
	/// </summary>
	public int ApplyLinkAbilityCostReduce(PlayerType player, int cost, bool return_raw_value = false)
	{
		int percent = Mathf.Clamp(GetValue1(GetLink(player), Link_Bonus_Types.AbilityCostReduce), 0, 100);
		if (return_raw_value)
		{
			return percent;
		}
		int reduced = Mathf.CeilToInt(cost * ((100 - percent) * 0.01f));
		return reduced <= 1 ? 1 : reduced;
	}

	/// <summary>
	/// The turns the player's side's TagCounterReduce link takes off the tag counter.
	/// </summary>
	public int GetLinkTagCounterReduce(PlayerState player)
	{
		LinkBonusItem link = (WPGame.HasInstance && player == WPGame.Instance.Players[0]) ? p1_active_link : p2_active_link;
		return GetValue1(link, Link_Bonus_Types.TagCounterReduce);
	}

	/// <summary>
	/// The extra pin bar movement of a PinBarMovementModifier link. The sign of notchCount picks
	/// the side (positive the player's, else the opponent's) and the result has the sign of the
	/// movement: notch -2 with a 3 link gives -3.
	/// </summary>
	public int GetLinkPinMovementModifier(int notchCount)
	{
		LinkBonusItem link = notchCount > 0 ? p1_active_link : p2_active_link;
		int amount = GetValue1(link, Link_Bonus_Types.PinBarMovementModifier);
		return notchCount <= 0 ? -amount : amount;
	}

	private LinkBonusItem GetLink(PlayerType player)
	{
		return player == PlayerType.User ? p1_active_link : p2_active_link;
	}

	/// <summary>
	/// The link's value1 when it is a link of this kind with an int value, else 0.
	/// </summary>
	private static int GetValue1(LinkBonusItem link, Link_Bonus_Types type)
	{
		if (link == null || link.link_type != type || !(link.link_value1 is int))
		{
			return 0;
		}
		return (int)link.link_value1;
	}
}
