/// <summary>
/// Scroller data for one row of the credits list; each row gives its own height.
/// </summary>
public class CreditsTileData : ScrollerDataBase
{
	public float height;
}
