/// <summary>
/// Finds the map a league is played on for each difficulty (the map template table gives each
/// league its maps as it loads).
/// </summary>
public class LeagueManager : Singleton<LeagueManager>
{
	/// <summary>
	/// The league's map on the difficulty, or null when the league or its map for that difficulty
	/// is missing.
	/// </summary>
	public MapNodeTemplateData GetLeagueMapTemplateData(string leagueID, int difficulty)
	{
		LeagueData league = LeagueDataManager.Instance.GetData(leagueID, true);
		return league != null ? league.GetMapTemplate(difficulty) : null;
	}

	/// <summary>
	/// The ID of the league's map on the difficulty; empty when it has none, i.e. the league is
	/// not played on that difficulty.
	/// </summary>
	public string GetLeagueMapTemplateID(string leagueID, int difficulty)
	{
		MapNodeTemplateData template = GetLeagueMapTemplateData(leagueID, difficulty);
		return template != null ? template.ID : string.Empty;
	}
}
