/*
 * Lazily creates one shared store table manager on the first read of Instance and returns it after
 * that. The constructor only records the path it is given.
 */
using System.IO;

/// <summary>
/// The store package table, Blueprints/db_Store.json.
/// </summary>
public class StoreDataManager : DataManager<StoreData>
{
	private static StoreDataManager _instance;

	public static StoreDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new StoreDataManager(Path.Combine("Blueprints", "db_Store.json"));
			}
			return _instance;
		}
	}

	public StoreDataManager(string path)
	{
		FilePath = path;
	}
}
