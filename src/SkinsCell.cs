/// <summary>
/// Scroller data for one skin tile on the poster details.
/// </summary>
public class SkinsCell : MultiViewScrollerData
{
	public SkinVisualData visualData;

	public override string GetPrefabName()
	{
		return "frontEnd_tile_skin_select";
	}
}
