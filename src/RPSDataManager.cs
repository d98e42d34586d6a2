using System.IO;

/// <summary>
/// The stable advantage table (Blueprints/db_RPS.json), one row per base stable (colour class):
/// the bonus a wrestler of the stable gets against an opponent it is strong against (see RPS).
/// </summary>
public class RPSDataManager : DataManager<RPSData>
{
	private static RPSDataManager _instance;

	public RPSDataManager(string path)
	{
		FilePath = path;
	}

	public static RPSDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RPSDataManager(Path.Combine("Blueprints", "db_RPS.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The stable's advantage bonus in whole percent (25 for 25%); 0 for a stable with no row.
	/// </summary>
	public float GetRPSBonus(string stableID)
	{
		RPSData data = GetData(stableID, true);
		return data != null ? data.Bonus : 0f;
	}
}
