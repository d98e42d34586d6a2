using System.IO;

/// <summary>
/// The XP tables (db_XPTable.json), by ID such as "XP_1Star"; wrestler rows name theirs.
/// </summary>
public class XPTableDataManager : DataManager<XPTableData>
{
	private static XPTableDataManager _instance;

	public XPTableDataManager(string path)
	{
		FilePath = path;
	}

	public static XPTableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				string bluePrintPath = Path.Combine("Blueprints", "db_XPTable.json");
				_instance = new XPTableDataManager(bluePrintPath);
			}
			return _instance;
		}
	}
}
