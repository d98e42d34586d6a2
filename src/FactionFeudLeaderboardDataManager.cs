/*
 * Loads feud leaderboard definitions from a JSON blueprint into a keyed database and an ordered
 * array, and each leaderboard carries a list of reward tiers. Rows are read in order. A row either
 * starts or reuses a leaderboard by its ID, or, with the ID "^", adds another tier to the
 * leaderboard from the row before it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FactionFeudLeaderboardDataManager : DataManager<FactionFeudLeaderboardData>
{
    private static FactionFeudLeaderboardDataManager _instance;

    public FactionFeudLeaderboardDataManager(string path)
    {
        FilePath = path;
        AddDependency(BoostDataManager.Instance);
        AddDependency(BadgeDataManager.Instance);
        AddDependency(PosterDataManager.Instance);
        AddDependency(TokenDataManager.Instance);
        AddDependency(CurrencyDataManager.Instance);
        AddDependency(GachaPoolDataManager.Instance);
    }

    public static FactionFeudLeaderboardDataManager Instance
    {
        get
        {
            // The manager is created lazily on first access from the blueprint path, and later
            // calls return the same instance.
            if (_instance == null)
            {
                string path = System.IO.Path.Combine("Blueprints", "db_FactionWarsLeaderboards.json");
                _instance = new FactionFeudLeaderboardDataManager(path);
            }

            return _instance;
        }
    }

    protected override void ParseRows(List<object> jlist)
    {
        FactionFeudLeaderboardData data = null;
        foreach (Dictionary<string, object> dict in jlist)
        {
            string leaderboardID = TFUtils.LoadString(dict, FactionFeudLeaderboardData.IDKey, string.Empty);
            // For example, rows "A", "^", "^", "B" give A three tiers and B one. A "^" row before
            // any named row has no leaderboard to join and is skipped.
            if (leaderboardID == "^")
            {
                //If we have a special id that denotes we need to add the information to a standing data group
                if (data == null)
                {
                    continue;
                }
            }
            else if (!Database.TryGetValue(leaderboardID, out data))
            {
                //Parse and Populate Leaderboard Entry
                string gateKey = TFUtils.TryLoadString(dict, FactionFeudLeaderboardData.gateKey);
                data = new FactionFeudLeaderboardData(leaderboardID, gateKey);
                Database.Add(leaderboardID, data);
                DatabaseArray.Add(data);
            }

            if (data != null)
            {
                data.AddTier(dict); //<-This is the per-tier data grouping with rewards
            }
        }
    }
}
