/*
 * Scroller data for one member row; the controller sets FF_Entry and the fill callback.
 */
using UnityEngine;

public class FactionFeudLeaderboardMemberTileCell : ScrollerDataBase
{
	public FactionFeudMember Entry;
	public FactionFeudLeaderboardMemberEntryData FF_Entry;
	
}
