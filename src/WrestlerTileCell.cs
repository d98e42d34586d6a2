/// <summary>
/// Scroller data for one wrestler tile: the wrestler, or null for an empty slot.
/// </summary>
public class WrestlerTileCell : ScrollerDataBase
{
	public WrestlerItem wrester;
}
