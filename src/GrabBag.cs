/// <summary>
/// A grab bag the player can get: bought from the store (Count is the stock left, until
/// EndTime), opened with the bag's token (UseToken), or held in the inventory unopened (Count is
/// how many).
/// </summary>
public class GrabBag
{
	public string ID { get; private set; }

	public GrabBagData Data { get; private set; }

	public int Count;

	/// <summary>
	/// When the bag leaves the store (the server's seconds since 1970); 0 when it does not.
	/// </summary>
	public long EndTime;

	/// <summary>
	/// Whether the bag is opened with its token instead of being bought.
	/// </summary>
	public bool UseToken;

	public void Populate(string id, GrabBagData data, int count)
	{
		ID = id;
		Data = data;
		Count = count;
	}
}
