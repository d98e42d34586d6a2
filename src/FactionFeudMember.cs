using System.Collections.Generic;

/// <summary>
/// One player on a feud team (the player's or the opponent's): who they are and the war score
/// they have earned in the current brawl.
/// </summary>
public class FactionFeudMember
{
	public string ID;

	public string name;

	public int warScore;

	/// <summary>
	/// Takes "user_id", "name" and "war_score" from the server's member object.
	/// </summary>
	public static FactionFeudMember FromDict(Dictionary<string, object> dict)
	{
		FactionFeudMember member = new FactionFeudMember();
		member.ID = TFUtils.LoadString(dict, "user_id", null);
		member.name = TFUtils.LoadString(dict, "name", string.Empty);
		member.warScore = TFUtils.LoadInt(dict, "war_score", 0);
		return member;
	}
}
