/*
 * Holds one shared manager for the era and stable table, created on first use of Instance with the
 * table's blueprint path.
 */
using System.IO;

/// <summary>
/// The era and stable table, Blueprints/db_EraAndStable.json.
/// </summary>
public class EraAndStableDataManager : DataManager<EraAndStableData>
{
	private static EraAndStableDataManager _instance;

	public static EraAndStableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				// Path.Combine joins the parts with the platform's directory separator.
				_instance = new EraAndStableDataManager(Path.Combine("Blueprints", "db_EraAndStable.json"));
			}
			return _instance;
		}
	}

	public EraAndStableDataManager(string path)
	{
		FilePath = path;
	}
}
