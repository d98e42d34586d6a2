/// <summary>
/// The older name of the holder of all loaded table rows, kept for the XML rows that still use it;
/// the moves it offers are the rows of AbilityDataManager.
/// </summary>
public class GameData
{
	private static GameData _instance;

	public static GameData Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameData();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Every move card row in table order, as a new array.
	/// </summary>
	public AbilityData[] allMoves
	{
		get { return AbilityDataManager.Instance.GetDatabase().ToArray(); }
	}
}
