/// <summary>
/// Scroller data for one poster tile: the poster it shows and whether it is selected.
/// </summary>
public class PosterTileCell : ScrollerDataBase
{
	public PosterData poster;

	public bool Selected;
}
