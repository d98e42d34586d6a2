using System.Collections.Generic;

/// <summary>
/// One alliance (faction) as the server describes it: its name and text, level, members and
/// power. A placeholder with a blank name (" ") stands for "no alliance"; hasRealAllianceName
/// tells the two apart.
/// </summary>
public class AllianceData
{
	/// <summary>
	/// The server still calls factions syndicates: its alliance object's keys start with this.
	/// </summary>
	private const string KEY_PREFIX = "syndicate_";

	public AllianceData(string id, string name, int level = 1)
	{
		ID = id;
		Name = name;
		Level = level;
	}

	public string ID { get; set; }

	public string Name { get; set; }

	public int Level { get; set; }

	public string Description { get; set; }

	public string Headline { get; set; }

	/// <summary>
	/// The alliance logo's name.
	/// </summary>
	public string Symbol { get; set; }

	/// <summary>
	/// Who may join: "open", "request_only" or "closed".
	/// </summary>
	public string RecruitmentStatus { get; set; }

	public int MemberCount { get; set; }

	public int MaxMemberCount { get; set; }

	/// <summary>
	/// The members' user IDs.
	/// </summary>
	public List<string> MemberIds { get; set; } = new List<string>();

	/// <summary>
	/// User IDs of players who applied to join and wait for an officer's answer.
	/// </summary>
	public List<string> PendingJoinUserIds { get; set; } = new List<string>();

	/// <summary>
	/// User IDs of players this alliance has invited and who have not answered yet.
	/// </summary>
	public List<string> InvitedUserIds { get; set; } = new List<string>();

	/// <summary>
	/// The summed power of the members.
	/// </summary>
	public float Power { get; set; }

	/// <summary>
	/// The user ID of the alliance's owner (its leader).
	/// </summary>
	public string Owner { get; set; }

	/// <summary>
	/// The language the alliance chats in, as chosen by its officers.
	/// </summary>
	public string Language { get; set; }

	/// <summary>
	/// The colour of the alliance's logo.
	/// </summary>
	public string Color { get; set; }

	/// <summary>
	/// XP earned towards the next level.
	/// </summary>
	public int XP { get; set; }

	/// <summary>
	/// XP still needed for the next level; 0 at the top level.
	/// </summary>
	public int XPtoNext { get; set; }

	/// <summary>
	/// The alliance's funds.
	/// </summary>
	public float Funds { get; set; }

	/// <summary>
	/// The influence the members have earned in total.
	/// </summary>
	public long TotalInfluence { get; set; }

	/// <summary>
	/// The ID of the feud trophy the alliance holds (a FactionFeudTrophyData ID); empty without one.
	/// </summary>
	public string FactionFeudTrophy { get; set; }

	/// <summary>
	/// User IDs this alliance has blocked from applying.
	/// </summary>
	public List<string> BlockedUserIds { get; set; } = new List<string>();

	/// <summary>
	/// False for the blank placeholder that stands for "no alliance".
	/// </summary>
	public bool hasRealAllianceName()
	{
		return isRealAllianceName(Name);
	}

	/// <summary>
	/// A real name has at least one character other than white space.
	/// </summary>
	public static bool isRealAllianceName(string name)
	{
		return !string.IsNullOrEmpty(name) && name.Trim().Length > 0;
	}

	/// <summary>
	/// A copy whose lists are its own, so later changes to this alliance leave the copy as it was.
	/// </summary>
	public AllianceData Clone()
	{
		AllianceData copy = (AllianceData)MemberwiseClone();
		copy.MemberIds = new List<string>(MemberIds);
		copy.PendingJoinUserIds = new List<string>(PendingJoinUserIds);
		copy.InvitedUserIds = new List<string>(InvitedUserIds);
		copy.BlockedUserIds = new List<string>(BlockedUserIds);
		return copy;
	}

	/// <summary>
	/// Takes the fields present in the server's alliance object, whose keys carry the server's
	/// "syndicate_" prefix (syndicate_id, syndicate_display_name or else syndicate_name, level,
	/// description, headline, symbol, recruitment_status, member_count, max_member_count, power,
	/// owner, language, color, xp, xp_to_next, funds, total_influence, faction_feud_trophy,
	/// blocked_user_ids, members); missing ones keep their values. A member given as an object
	/// (with its "id") is also taken into the alliance manager's member data.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		ID = TFUtils.LoadString(dict, KEY_PREFIX + "id", ID);
		Name = TFUtils.LoadString(dict, KEY_PREFIX + "display_name", TFUtils.LoadString(dict, KEY_PREFIX + "name", Name));
		Level = TFUtils.LoadInt(dict, KEY_PREFIX + "level", Level);
		Description = TFUtils.LoadString(dict, KEY_PREFIX + "description", Description);
		Headline = TFUtils.LoadString(dict, KEY_PREFIX + "headline", Headline);
		Symbol = TFUtils.LoadString(dict, KEY_PREFIX + "symbol", Symbol);
		RecruitmentStatus = TFUtils.LoadString(dict, KEY_PREFIX + "recruitment_status", RecruitmentStatus);
		MemberCount = TFUtils.LoadInt(dict, KEY_PREFIX + "member_count", MemberCount);
		MaxMemberCount = TFUtils.LoadInt(dict, KEY_PREFIX + "max_member_count", MaxMemberCount);
		Power = TFUtils.LoadFloat(dict, KEY_PREFIX + "power", Power);
		Owner = TFUtils.LoadString(dict, KEY_PREFIX + "owner", Owner);
		Language = TFUtils.LoadString(dict, KEY_PREFIX + "language", Language);
		Color = TFUtils.LoadString(dict, KEY_PREFIX + "color", Color);
		XP = TFUtils.LoadInt(dict, KEY_PREFIX + "xp", XP);
		XPtoNext = TFUtils.LoadInt(dict, KEY_PREFIX + "xp_to_next", XPtoNext);
		Funds = TFUtils.LoadFloat(dict, KEY_PREFIX + "funds", Funds);
		TotalInfluence = TFUtils.LoadLong(dict, KEY_PREFIX + "total_influence", TotalInfluence);
		FactionFeudTrophy = TFUtils.LoadString(dict, KEY_PREFIX + "faction_feud_trophy", FactionFeudTrophy);

		List<object> blocked = TFUtils.LoadList<object>(dict, KEY_PREFIX + "blocked_user_ids");
		if (blocked != null)
		{
			BlockedUserIds = new List<string>();
			foreach (object id in blocked)
			{
				if (id != null)
				{
					BlockedUserIds.Add(id.ToString());
				}
			}
		}

		List<object> members = TFUtils.LoadList<object>(dict, KEY_PREFIX + "members");
		if (members != null)
		{
			MemberIds = new List<string>();
			foreach (object member in members)
			{
				Dictionary<string, object> memberDict = member as Dictionary<string, object>;
				if (memberDict != null)
				{
					AllianceUserData user = new AllianceUserData(string.Empty, string.Empty, 1, 0, 0, 0, 0);
					user.LoadFromDict(memberDict);
					MemberIds.Add(user.Id);
					Singleton<AllianceManager>.Instance.AddAllianceUserData(user);
				}
				else if (member != null)
				{
					MemberIds.Add(member.ToString());
				}
			}
		}
	}
}
