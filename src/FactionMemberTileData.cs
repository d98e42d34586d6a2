/*
 * Scroller data for one roster tile. It carries the member's alliance data and flags, names the
 * tile prefab, and forwards clicks to the optional onClick delegate.
 */
using EnhancedUI.EnhancedScroller;

public class FactionMemberTileData : MultiViewScrollerData
{
	public AllianceUserData UserData;
	public FactionRosterController rosterController;
	public bool myEntry = false;
	public bool Invited = false;

	public delegate void OnClickCallback(FactionMemberTileData cell);
	public OnClickCallback onClick;

    public FactionMemberTileData()
    {

    }

	public void OnClick(){
		// With no delegate assigned, a click does nothing.
		if (onClick != null) {
			onClick (this);
		}
	}

	public override string GetPrefabName ()
	{
		return "frontEnd_tile_faction_member";
	}
}
