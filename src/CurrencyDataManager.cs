using System.IO;

/// <summary>
/// The currency table, Blueprints/db_Currency.json: one row per currency the player can hold.
/// </summary>
public class CurrencyDataManager : DataManager<CurrencyData>
{
	private static CurrencyDataManager _instance;

	public static CurrencyDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CurrencyDataManager(Path.Combine("Blueprints", "db_Currency.json"));
			}
			return _instance;
		}
	}

	public CurrencyDataManager(string path)
	{
		FilePath = path;
	}
}
