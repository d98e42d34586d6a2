using UnityEngine;

/// <summary>
/// Empty component.
/// </summary>
public class PVEMapScript : MonoBehaviour
{
	private LeagueData mLeague;

	/// <summary>
	/// Shows the league's map: remembers the league its nodes stand for.
	/// </summary>
	public void PopulateMap(LeagueData league)
	{
		mLeague = league;
	}
}
