/// <summary>
/// One item that came out of an opened grab bag, as the server reported it. A poster the player
/// could not use as it was may have been converted into another item, given by convertedToItemID
/// and convertedToAmount.
/// </summary>
public class GrabBagOpenData
{
	/// <summary>
	/// The ID of the bag opened.
	/// </summary>
	public string bagID;

	/// <summary>
	/// The item given; the part before a ':' is the row ID (e.g. "poster_a:3").
	/// </summary>
	public string itemID;

	public int amount;

	/// <summary>
	/// For a poster, what it became: a new wrestler, a fusion or training points.
	/// </summary>
	public PosterUsageType posterUsage = PosterUsageType.None;

	/// <summary>
	/// The player's amount of the item after the bag was opened.
	/// </summary>
	public int balance;

	/// <summary>
	/// Empty when the item was not converted.
	/// </summary>
	public string convertedToItemID;

	public int convertedToAmount;
}
