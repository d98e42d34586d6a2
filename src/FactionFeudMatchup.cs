using System.Collections.Generic;

/// <summary>
/// One side of a feud brawl: the team (its ID and name, the brawl it fights in, its faction with
/// the faction's level, size and feud war score) and the members fighting for it, slot by slot,
/// with their war scores as the brawl goes on. A slot nobody fills holds a member without an ID.
/// </summary>
public class FactionFeudMatchup
{
	public string teamID;

	/// <summary>
	/// The team's name (its faction's name unless the server names the team).
	/// </summary>
	public string name;

	public string brawlID;

	public string factionName;

	public string factionLogo;

	public int factionLevel;

	/// <summary>
	/// How many members the team's faction has.
	/// </summary>
	public int factionCount;

	/// <summary>
	/// The war score the team's faction has earned in the feud so far.
	/// </summary>
	public int factionWarScore;

	public FactionFeudMember[] members = new FactionFeudMember[0];

	/// <summary>
	/// When the brawl started (server time, seconds since 1970); -1 while unknown.
	/// </summary>
	public long brawlStartTime = -1;

	/// <summary>
	/// Builds a side from the server's team object: "team_id", "name", "brawl_id", "faction_name",
	/// "faction_logo", "faction_level", "faction_member_count", "faction_war_score" and "members"
	/// (a list of member objects).
	/// </summary>
	public static FactionFeudMatchup FromDict(Dictionary<string, object> dict)
	{
		FactionFeudMatchup matchup = new FactionFeudMatchup();
		matchup.teamID = TFUtils.LoadString(dict, "team_id", string.Empty);
		matchup.brawlID = TFUtils.LoadString(dict, "brawl_id", string.Empty);
		matchup.factionName = TFUtils.LoadString(dict, "faction_name", string.Empty);
		matchup.name = TFUtils.LoadString(dict, "name", matchup.factionName);
		matchup.factionLogo = TFUtils.LoadString(dict, "faction_logo", string.Empty);
		matchup.factionLevel = TFUtils.LoadInt(dict, "faction_level", 0);
		matchup.factionCount = TFUtils.LoadInt(dict, "faction_member_count", 0);
		matchup.factionWarScore = TFUtils.LoadInt(dict, "faction_war_score", 0);
		List<object> members = TFUtils.LoadList<object>(dict, "members");
		if (members != null)
		{
			List<FactionFeudMember> loaded = new List<FactionFeudMember>();
			foreach (object member in members)
			{
				Dictionary<string, object> memberDict = member as Dictionary<string, object>;
				if (memberDict != null)
				{
					loaded.Add(FactionFeudMember.FromDict(memberDict));
				}
			}
			matchup.members = loaded.ToArray();
		}
		return matchup;
	}

	/// <summary>
	/// How many slots hold a member (a member with an ID).
	/// </summary>
	public int GetMemberCount()
	{
		int count = 0;
		foreach (FactionFeudMember member in members)
		{
			if (member != null && !string.IsNullOrEmpty(member.ID))
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// The member with this user ID, or null.
	/// </summary>
	public FactionFeudMember GetMemberByID(string memberId)
	{
		if (string.IsNullOrEmpty(memberId))
		{
			return null;
		}
		foreach (FactionFeudMember member in members)
		{
			if (member != null && member.ID == memberId)
			{
				return member;
			}
		}
		return null;
	}

	/// <summary>
	/// The member of this side that the player with claimerId (on the other side) has claimed as
	/// their opponent, or null.
	/// </summary>
	public FactionFeudMember GetClaimingMember(string claimerId)
	{
		if (string.IsNullOrEmpty(claimerId))
		{
			return null;
		}
		foreach (FactionFeudMember member in members)
		{
			if (member != null && member.claimedByID == claimerId)
			{
				return member;
			}
		}
		return null;
	}

	/// <summary>
	/// The ID of the member the player with claimerId has claimed (see GetClaimingMember), or null.
	/// </summary>
	public string GetMemberIDClaimedByMemberID(string claimerId)
	{
		FactionFeudMember member = GetClaimingMember(claimerId);
		return member != null ? member.ID : null;
	}

	/// <summary>
	/// Takes the members' war scores from a brawl progress reply, which holds one object per team
	/// under the team's ID mapping user IDs to scores. Both sides (the player's, and the opponent's
	/// with isOpponent) read the object under their own teamID.
	/// </summary>
	public void UpdateMatchupProgress(Dictionary<string, object> progress, bool isOpponent)
	{
		if (progress == null || teamID == null)
		{
			return;
		}
		Dictionary<string, object> teamProgress = progress.ContainsKey(teamID) ? progress[teamID] as Dictionary<string, object> : null;
		if (teamProgress == null)
		{
			return;
		}
		foreach (FactionFeudMember member in members)
		{
			if (member != null && member.ID != null && teamProgress.ContainsKey(member.ID))
			{
				member.warScore = TFUtils.LoadInt(teamProgress, member.ID, member.warScore);
			}
		}
	}

	public void SetBrawlStartTime(long startTime)
	{
		brawlStartTime = startTime;
	}
}
