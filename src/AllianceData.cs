using System.Collections.Generic;

/// <summary>
/// One alliance (faction) as the server describes it: its name and text, level, members and
/// power. A placeholder with a blank name (" ") stands for "no alliance"; hasRealAllianceName
/// tells the two apart.
/// </summary>
public class AllianceData
{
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
	/// Takes the fields present in the server's alliance object (id, name, level, description,
	/// headline, symbol, recruitment_status, member_count, max_member_count, members, power);
	/// missing ones keep their values.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		ID = TFUtils.LoadString(dict, "id", ID);
		Name = TFUtils.LoadString(dict, "name", Name);
		Level = TFUtils.LoadInt(dict, "level", Level);
		Description = TFUtils.LoadString(dict, "description", Description);
		Headline = TFUtils.LoadString(dict, "headline", Headline);
		Symbol = TFUtils.LoadString(dict, "symbol", Symbol);
		RecruitmentStatus = TFUtils.LoadString(dict, "recruitment_status", RecruitmentStatus);
		MemberCount = TFUtils.LoadInt(dict, "member_count", MemberCount);
		MaxMemberCount = TFUtils.LoadInt(dict, "max_member_count", MaxMemberCount);
		Power = TFUtils.LoadFloat(dict, "power", Power);

		List<object> members = TFUtils.LoadList<object>(dict, "members");
		if (members != null)
		{
			MemberIds = new List<string>();
			foreach (object member in members)
			{
				if (member != null)
				{
					MemberIds.Add(member.ToString());
				}
			}
		}
	}
}
