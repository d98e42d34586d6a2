/*
 * Scroller data for one faction row; the controller fills FF_Entry and the fill callback.
 */
using UnityEngine;

public class FactionFeudLeaderboardFactionTileCell : ScrollerDataBase
{
	public AllianceData Entry;
	public FactionFeudLeaderboardEntryData FF_Entry;
}
