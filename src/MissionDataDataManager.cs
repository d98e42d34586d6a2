/*
 * Keeps one shared loader for the mission table, made with its file path the first time Instance
 * is read; MissionInfo.Data looks rows up through it by ID.
 */
using System.IO;

/// <summary>
/// The mission table, Blueprints/db_MissionData.json.
/// </summary>
public class MissionDataDataManager : DataManager<MissionDataData>
{
	private static MissionDataDataManager _instance;

	public static MissionDataDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MissionDataDataManager(Path.Combine("Blueprints", "db_MissionData.json"));
			}
			return _instance;
		}
	}

	public MissionDataDataManager(string path)
	{
		FilePath = path;
	}
}
