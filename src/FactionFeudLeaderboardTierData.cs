/*
 * Describes one reward tier of a feud leaderboard, read from a blueprint row: the lowest rank it
 * covers, a trophy reward id, and the season-end rewards parsed from a ';'-separated text.
 */
using System.Collections.Generic;

public class FactionFeudLeaderboardTierData
{
    public int minimumRank { get; private set; }
    public string name { get; private set; }
    public string trophyImage { get; private set; }
    public string trophyReward { get; private set; }
    public RewardEntry[] seasonEndRewards { get; private set; }

    public FactionFeudLeaderboardTierData(Dictionary<string, object> dict)
    {
        // A missing MinimumRank gives 0.
        minimumRank = TFUtils.LoadInt(dict, "MinimumRank", 0);
        trophyReward = TFUtils.LoadString(dict, "TrophyReward", string.Empty);

        // name is a fixed placeholder and trophyImage is left empty, so neither comes from the
        // row.
        name = "TROPHY NAME HERE";
        trophyImage = string.Empty;

        string s = TFUtils.LoadString(dict, "TierSeasonEndReward", string.Empty);
        seasonEndRewards = GenerateRewards(s);
    }

    /// <summary>
    /// Splits the text on ';' into entries of the form "ItemId:Quantity". Example: "gem:5; coin"
    /// gives gem x5 and coin x1. Empty ';'-separated pieces are skipped.
    /// </summary>
    RewardEntry[] GenerateRewards(string s)
    {
        string[] entries = s.Split(';');
        List<RewardEntry> entry = new List<RewardEntry>();

        for (int i = 0; i < entries.Length; i++)
        {
            //Format: ItemId:Quantity
            string str = entries[i].Trim();
            if (str.Length == 0)
            {
                continue;
            }
            string[] parts = str.Split(':');
            int amount = 1;

            if (parts.Length > 1)
            {
                // On a bad number TryParse sets amount to 0, not the default 1, so "gem:abc" gives
                // gem x0, while "gem:2:9" uses 2 and ignores 9.
                int.TryParse(parts[1], out amount);
            }

            entry.Add(new RewardEntry(parts[0], amount, 0, -1, null));
        }

        return entry.ToArray();
    }
}
