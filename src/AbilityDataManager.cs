using System.IO;

/// <summary>
/// The move card table (Blueprints/db_Ability.json): the moves wrestlers hold, looked up by the
/// ids in the wrestler rows' c0..c9 cells.
/// </summary>
public class AbilityDataManager : DataManager<AbilityData>
{
	private static AbilityDataManager _instance;

	public AbilityDataManager(string path)
	{
		FilePath = path;
	}

	public static AbilityDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AbilityDataManager(Path.Combine("Blueprints", "db_Ability.json"));
			}
			return _instance;
		}
	}
}
