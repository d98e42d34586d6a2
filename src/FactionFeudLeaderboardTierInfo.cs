/*
 * Holds summary values for a faction shown in a leaderboard tier. They are filled either
 * explicitly through DebugPopulate or with sample values through Populate.
 */
using UnityEngine;
public class FactionFeudLeaderboardTierInfo
{
    public string factionName { get; private set; }
    public int memberCount { get; private set; }
    public int memberCountTotal { get; private set; }
    public int factionRank { get; private set; }
    public int factionLevel { get; private set; }
    public int factionWarScore { get; private set; }
    public string factionImageName { get; private set; }

    public void DebugPopulate(string newName, int newCount, int newTotal, int newRank, int newLevel, int newScore)
    {
        factionName = newName;
        memberCount = newCount;
        memberCountTotal = newTotal;
        factionRank = newRank;
        factionLevel = newLevel;
        factionWarScore = newScore;
    }

    public void Populate()
    {
        factionName = "FACTION NAME";
        // Populate sets only the name and a member count of 1 to 5, and all other values keep
        // whatever they held before.
        memberCount = Random.Range(1, 6);
    }
}
