/// <summary>
/// A heading row of the alliance roster (such as "Officers"), shown by an
/// AllianceMemberHeaderTileController.
/// </summary>
public class AllianceHeaderTileCell : MultiViewScrollerData
{
	public const string PREFAB_NAME = "frontEnd_tile_alliance_member_header";

	/// <summary>
	/// The heading's text.
	/// </summary>
	public string name;

	public override string GetPrefabName()
	{
		return PREFAB_NAME;
	}
}
