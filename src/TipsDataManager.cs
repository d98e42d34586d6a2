using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The loading screen tips table (Blueprints/db_Tips.json): the tips of each kind, numbered in the
/// order they are shown.
/// </summary>
public class TipsDataManager : DataManager<TipsData>
{
	private static TipsDataManager _instance;

	public TipsDataManager(string path)
	{
		FilePath = path;
	}

	public static TipsDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TipsDataManager(Path.Combine("Blueprints", "db_Tips.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The tips of this kind ordered by TipNum (tips of equal number in table order); a new list.
	/// </summary>
	public List<TipsData> GetTipsList(TipsType tipsType)
	{
		// OrderBy keeps the table order of tips with equal numbers.
		return DatabaseArray.Where(data => data.Type == tipsType).OrderBy(data => data.TipNum).ToList();
	}
}
