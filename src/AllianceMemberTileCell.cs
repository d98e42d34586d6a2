/// <summary>
/// A member row of the alliance roster (or a player asking to join), shown by an
/// AllianceMemberTileController: the name shown, the user ID, the rank, the last-online text, the
/// roster it belongs to and whether it is the player's own row.
/// </summary>
public class AllianceMemberTileCell : MultiViewScrollerData
{
	public const string PREFAB_NAME = "frontEnd_tile_alliance_member";

	public string name;

	public string id;

	public int rank;

	public string lastOnline;

	public AllianceRosterController rosterController;

	public bool myEntry;

	public override string GetPrefabName()
	{
		return PREFAB_NAME;
	}
}
