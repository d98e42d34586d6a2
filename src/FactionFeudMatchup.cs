using System.Collections.Generic;

/// <summary>
/// One side of a feud brawl: the team (its ID, the brawl it fights in, its faction) and the
/// members fighting for it, with their war scores as the brawl goes on.
/// </summary>
public class FactionFeudMatchup
{
	public string teamID;

	public string brawlID;

	public string factionName;

	public string factionLogo;

	public List<FactionFeudMember> members = new List<FactionFeudMember>();

	/// <summary>
	/// When the brawl started (server time, seconds since 1970); -1 while unknown.
	/// </summary>
	public long brawlStartTime = -1;

	/// <summary>
	/// Builds a side from the server's team object: "team_id", "brawl_id", "faction_name",
	/// "faction_logo" and "members" (a list of member objects).
	/// </summary>
	public static FactionFeudMatchup FromDict(Dictionary<string, object> dict)
	{
		FactionFeudMatchup matchup = new FactionFeudMatchup();
		matchup.teamID = TFUtils.LoadString(dict, "team_id", string.Empty);
		matchup.brawlID = TFUtils.LoadString(dict, "brawl_id", string.Empty);
		matchup.factionName = TFUtils.LoadString(dict, "faction_name", string.Empty);
		matchup.factionLogo = TFUtils.LoadString(dict, "faction_logo", string.Empty);
		List<object> members = TFUtils.LoadList<object>(dict, "members");
		if (members != null)
		{
			foreach (object member in members)
			{
				Dictionary<string, object> memberDict = member as Dictionary<string, object>;
				if (memberDict != null)
				{
					matchup.members.Add(FactionFeudMember.FromDict(memberDict));
				}
			}
		}
		return matchup;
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
