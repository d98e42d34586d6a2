using System.IO;

/// <summary>
/// The training point multiplier table (Blueprints/db_TPModifier.json), looked up by name:
/// TPColorBonus, TPWrestlerBonus and TPColorAndWrestler.
/// </summary>
public class TPModifierDataManager : DataManager<TPModifierData>
{
	private static TPModifierDataManager _instance;

	public TPModifierDataManager(string path)
	{
		FilePath = path;
	}

	public static TPModifierDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TPModifierDataManager(Path.Combine("Blueprints", "db_TPModifier.json"));
			}
			return _instance;
		}
	}
}
