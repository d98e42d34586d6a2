using System.IO;

/// <summary>
/// The on-demand art table (Blueprints/db_ODLMisc.json): the loose textures of shared art the code
/// names, such as the mystery wrestler portrait and the generic feud trophy.
/// </summary>
public class ODLMiscDataManager : DataManager<ODLMiscData>
{
	private static ODLMiscDataManager _instance;

	public ODLMiscDataManager(string path)
	{
		FilePath = path;
	}

	public static ODLMiscDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ODLMiscDataManager(Path.Combine("Blueprints", "db_ODLMisc.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The texture of the named art; empty (with a warning) when the table has no such row.
	/// </summary>
	public string GetODLPath(string name)
	{
		ODLMiscData data = GetData(name);
		return data != null ? data.Path : string.Empty;
	}
}
