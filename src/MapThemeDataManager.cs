using System.IO;

/// <summary>
/// The map theme table (Blueprints/db_MapTheme.json): the path and tour tile colours of each
/// skyline, looked up by the BGTheme that map templates and leagues name.
/// </summary>
public class MapThemeDataManager : DataManager<MapThemeData>
{
	private static MapThemeDataManager _instance;

	public MapThemeDataManager(string path)
	{
		FilePath = path;
	}

	public static MapThemeDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MapThemeDataManager(Path.Combine("Blueprints", "db_MapTheme.json"));
			}
			return _instance;
		}
	}
}
