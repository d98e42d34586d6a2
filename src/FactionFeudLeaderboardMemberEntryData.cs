/*
 * Holds one member's row on a feud leaderboard: rank, name, level, role and score, either blank
 * for a placeholder or read from a dictionary by key.
 */
using UnityEngine;
using System.Collections.Generic;

public class FactionFeudLeaderboardMemberEntryData
{
    public int rank;
    public string name;
    public int level;
    public string role;
    public int score;

    public FactionFeudLeaderboardMemberEntryData()
    {
        this.rank = 0;
        this.name = string.Empty;
        this.level = 0;
        this.role = string.Empty;
        this.score = 0;
    }

    /// <summary>
    /// Each field is read from the key of the same name.
    /// </summary>
    public FactionFeudLeaderboardMemberEntryData(Dictionary<string, object> dict)
    {
        rank = TFUtils.LoadInt(dict, "rank");
        name = TFUtils.LoadString(dict, "name");
        level = TFUtils.LoadInt(dict, "level");
        role = TFUtils.LoadString(dict, "role");
        score = TFUtils.LoadInt(dict, "score");
    }
}
