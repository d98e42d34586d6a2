using System.IO;

/// <summary>
/// The passive ability table (Blueprints/db_PassiveAbility.json): rows of the same form as the move
/// cards, looked up by a wrestler row's e0 cell.
/// </summary>
public class PassiveAbilityDataManager : DataManager<AbilityData>
{
	private static PassiveAbilityDataManager _instance;

	public PassiveAbilityDataManager(string path)
	{
		FilePath = path;
	}

	public static PassiveAbilityDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PassiveAbilityDataManager(Path.Combine("Blueprints", "db_PassiveAbility.json"));
			}
			return _instance;
		}
	}
}
