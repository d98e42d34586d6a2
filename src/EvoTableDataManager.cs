using System.IO;

/// <summary>
/// The evolution table (Blueprints/db_EvoTable.json), keyed by evolution parameter: the tokens a
/// wrestler needs to evolve.
/// </summary>
public class EvoTableDataManager : DataManager<EvoTableData>
{
	private static EvoTableDataManager _instance;

	public EvoTableDataManager(string path)
	{
		FilePath = path;
	}

	public static EvoTableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new EvoTableDataManager(Path.Combine("Blueprints", "db_EvoTable.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The tokens an evolution with this parameter needs; no tokens at all when the parameter has
	/// no row (never null).
	/// </summary>
	public EvoRequiredTokenInfo GetEvoRequiredTokenInfo(string evoParameter)
	{
		EvoRequiredTokenInfo info = new EvoRequiredTokenInfo();
		EvoTableData data = string.IsNullOrEmpty(evoParameter) ? null : GetData(evoParameter, true);
		if (data != null)
		{
			info.MainToken = data.MainToken;
			info.SecondaryToken = data.SecondaryToken;
		}
		return info;
	}
}
