using System.Collections.Generic;

/// <summary>
/// The reward tiers of one rules-based event leaderboard (RBELeaderboardDataManager groups the
/// table's rows by RBELeaderboardID).
/// </summary>
public class RBELeaderboardData : ILoadableData
{
	private readonly List<RBELeaderboardEntry> m_Entries = new List<RBELeaderboardEntry>();

	public string ID { get; private set; }

	public RBELeaderboardData(string id)
	{
		ID = id;
	}

	/// <summary>
	/// Adds a tier; the tiers are kept in rising MinimumRank.
	/// </summary>
	public void AddLeaderboardEntry(RBELeaderboardEntry entry)
	{
		if (entry == null)
		{
			return;
		}
		int index = m_Entries.FindIndex(e => e.MinimumRank > entry.MinimumRank);
		if (index < 0)
		{
			m_Entries.Add(entry);
		}
		else
		{
			m_Entries.Insert(index, entry);
		}
	}

	/// <summary>
	/// One table row: sets the ID from RBELeaderboardID and adds the row as a tier.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "RBELeaderboardID", string.Empty);
		AddLeaderboardEntry(new RBELeaderboardEntry(dict));
	}
}
