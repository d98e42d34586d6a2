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

    /// <summary>
    /// The placing a tier stands for: first, second and third place for the first three tiers.
    /// Titles for tiers past the top three show a rank range up to one below the next tier's
    /// minimum. With minimums 4 and 11 this gives "4 - 10". The last tier shows "4+".
    /// </summary>
    public string PlaceTitle(int i)
    {
        if (i == 0)
        {
            return LORNETIALocalization.Get("!!FF_FIRST_PLACE");
        }
        if (i == 1)
        {
            return LORNETIALocalization.Get("!!FF_SECOND_PLACE");
        }
        if (i == 2)
        {
            return LORNETIALocalization.Get("!!FF_THIRD_PLACE");
        }

        string title = _tiers[i].minimumRank.ToString();
        if (i < _tiers.Count - 1)
        {
            title += " - " + (_tiers[i + 1].minimumRank - 1).ToString();
        }
        else
        {
            title += "+";
        }
        return title + " " + LORNETIALocalization.Get("!!FF_NTH_PLACE");
    }
}
