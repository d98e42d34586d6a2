/*
 * Holds one boosts-table manager, made with its file path the first time Instance is read and
 * returned as is on every later read.
 */
using System.IO;

/// <summary>
/// The boosts table, Blueprints/db_Boost.json.
/// </summary>
public class BoostDataManager : DataManager<BoostData>
{
	private static BoostDataManager _instance;

	public BoostDataManager(string path)
	{
		FilePath = path;
	}

	public static BoostDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BoostDataManager(Path.Combine("Blueprints", "db_Boost.json"));
			}
			return _instance;
		}
	}
}
