/// <summary>
/// One criterion of a poster sort (see PosterComparer): what to sort by, and whether that
/// criterion's order is turned around.
/// </summary>
public class SortEntry
{
	public SortEntry(SortTypeEnum sortType, bool reversed)
	{
		SortType = sortType;
		Reversed = reversed;
	}

	public SortTypeEnum SortType { get; private set; }

	public bool Reversed { get; private set; }
}
