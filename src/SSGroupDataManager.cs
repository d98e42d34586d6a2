using System.IO;

/// <summary>
/// The superstar groups (db_SSGroup.json), by group ID such as "SSG_Brawler"; wrestler rows name
/// theirs.
/// </summary>
public class SSGroupDataManager : DataManager<SSGroupData>
{
	private static SSGroupDataManager _instance;

	public SSGroupDataManager(string path)
	{
		FilePath = path;
	}

	public static SSGroupDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				string bluePrintPath = Path.Combine("Blueprints", "db_SSGroup.json");
				_instance = new SSGroupDataManager(bluePrintPath);
			}
			return _instance;
		}
	}
}
