/// <summary>
/// Scroller data for a header row above a group of move tiles.
/// </summary>
public class MoveTileSection : MultiViewScrollerData
{
	/// <summary>
	/// The text shown, already localized.
	/// </summary>
	public string sectionName;

	public override string GetPrefabName()
	{
		return "frontEnd_tile_move_section";
	}
}
