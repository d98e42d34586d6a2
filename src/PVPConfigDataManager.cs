using System.Collections.Generic;
using System.IO;

/// <summary>
/// The PvP settings (Blueprints/db_PVPConfig.json), a list of Parameter / Value rows like the misc
/// params: MaxWinStreak, the longest win streak that still raises the fame bonus, and
/// FameBonusPerWin, the fame each win of the streak adds.
/// </summary>
public class PVPConfigDataManager : DataManager<DummyData>
{
	private static PVPConfigDataManager _instance;

	/// <summary>
	/// The win streak past which the bonus stops growing (and the streak shows as MAX).
	/// </summary>
	public int maxWinStreak;

	/// <summary>
	/// Fame added for each win of the current streak.
	/// </summary>
	public int fameBonus;

	public PVPConfigDataManager(string path)
	{
		FilePath = path;
	}

	public static PVPConfigDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PVPConfigDataManager(Path.Combine("Blueprints", "db_PVPConfig.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// Reads the parameters by name; a missing one keeps its default (a streak of 5, 10 fame).
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		Dictionary<string, object> values = new Dictionary<string, object>();
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}
			string name = TFUtils.LoadString(dict, "Parameter", string.Empty);
			object value;
			if (name.Length > 0 && dict.TryGetValue("Value", out value))
			{
				values[name] = value;
			}
		}

		maxWinStreak = TFUtils.LoadInt(values, "MaxWinStreak", 5);
		fameBonus = TFUtils.LoadInt(values, "FameBonusPerWin", 10);
	}
}
