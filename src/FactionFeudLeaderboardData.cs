using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A leaderboard from the blueprint file, with its tiers in row order. Populate does nothing,
/// because the data arrives through the constructor and AddTier.
/// </summary>
public class FactionFeudLeaderboardData : ILoadableData
{
    public const string IDKey = "LeaderboardID";
    public const string gateKey = "gate";

    private string _ID;
    public string ID { get { return _ID; } }
    public string gate { get; private set; }

    private List<FactionFeudLeaderboardTierData> _tiers = new List<FactionFeudLeaderboardTierData>();
    public List<FactionFeudLeaderboardTierData> tiers { get { return _tiers; } }

    public FactionFeudLeaderboardData(string aID, string aGate)
    {
        _ID = aID;
        gate = aGate;
    }

    public void Populate(Dictionary<string, object> dict)
    {
    }

    /// <summary>
    /// Tiers are kept in the order they are added, with no sorting and no duplicate check.
    /// </summary>
    public void AddTier(Dictionary<string, object> dict)
    {
        _tiers.Add(new FactionFeudLeaderboardTierData(dict));
    }
}
