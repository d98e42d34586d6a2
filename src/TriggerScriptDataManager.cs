using System.IO;

/// <summary>
/// The trigger script table (Blueprints/db_TriggerScript.json), looked up by a move's
/// TriggerScript or by the script a trap gem names.
/// </summary>
public class TriggerScriptDataManager : DataManager<TriggerScriptData>
{
	private static TriggerScriptDataManager _instance;

	public TriggerScriptDataManager(string path)
	{
		FilePath = path;
	}

	public static TriggerScriptDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TriggerScriptDataManager(Path.Combine("Blueprints", "db_TriggerScript.json"));
			}
			return _instance;
		}
	}
}
