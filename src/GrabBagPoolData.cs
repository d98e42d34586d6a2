/// <summary>
/// One pool a grab bag draws its items from, found by its uniqueKey. allData holds the loaded
/// pools; it must be filled before the bag rows, which look their pools up there.
/// </summary>
public class GrabBagPoolData : DuckableData
{
	/// <summary>
	/// Null until the pools are loaded.
	/// </summary>
	public static GrabBagPoolData[] allData;

	public string uniqueKey;
}
