/// <summary>
/// Scroller data for one link tile on the poster details: the link's name key, its bonus text and
/// its logo.
/// </summary>
public class LinksCell : MultiViewScrollerData
{
	public string linkName;
	public string linkDesc;
	public string linkIconPath;

	public override string GetPrefabName()
	{
		return "frontEnd_tile_link";
	}
}
