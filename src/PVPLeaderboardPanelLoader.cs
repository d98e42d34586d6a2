/*
 * Two scroller data types, each carrying one leaderboard entry for a tile.
 */
using UnityEngine;


public class PVPLeaderboardTileCell : ScrollerDataBase
{
    public WPLeaderboardEntry Entry;
}


public class PVPLeaderboardRewardTileCell : ScrollerDataBase
{
    public PVPLeaderboardEntry Entry;
}
