using System.IO;

/// <summary>
/// The move training cost table (Blueprints/db_TPTable.json), one row per wrestler rarity, looked
/// up by the rarity as text ("5").
/// </summary>
public class TPTableDataManager : DataManager<TPTableData>
{
	private static TPTableDataManager _instance;

	public TPTableDataManager(string path)
	{
		FilePath = path;
	}

	public static TPTableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TPTableDataManager(Path.Combine("Blueprints", "db_TPTable.json"));
			}
			return _instance;
		}
	}
}
