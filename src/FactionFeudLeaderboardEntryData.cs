/*
 * Holds one faction's row on a feud leaderboard, either as a blank placeholder or read from a
 * server dictionary by key.
 */
using UnityEngine;
using System.Collections.Generic;

public class FactionFeudLeaderboardEntryData
{
    //Faction-Related Data
    public string faction_id;
    public int rank;
    public string name;
    public string logo;
    public int level;
    public int membercount;

    //Score During the Event
    public int score;

    //Player's Faction Data
    public int playerRank;

    public FactionFeudLeaderboardEntryData()
    {
        // The placeholder uses "default" as its id rather than an empty string.
        this.faction_id = "default";
        this.rank = 0;
        this.name = string.Empty;
        this.logo = string.Empty;
        this.level = 0;
        this.membercount = 0;
        this.score = 0;
        this.playerRank = 0;
    }

    /// <summary>
    /// Reads rank, name, logo, level, member count and score from the dictionary. playerRank is not
    /// read here and keeps its default of 0 unless a caller sets it.
    /// </summary>
    public FactionFeudLeaderboardEntryData(Dictionary<string, object> dict)
    {
        faction_id = TFUtils.LoadString(dict, "name");
        rank = TFUtils.LoadInt(dict, "rank");
        name = TFUtils.LoadString(dict, "name");
        logo = TFUtils.LoadString(dict, "syndicate_symbol");
        level = TFUtils.LoadInt(dict, "syndicate_level");
        membercount = TFUtils.LoadInt(dict, "member_count");
        score = TFUtils.LoadInt(dict, "score");
    }
}
