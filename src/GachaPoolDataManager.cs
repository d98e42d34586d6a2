using System.Collections.Generic;
using System.IO;

/// <summary>
/// The gacha pool table (Blueprints/db_GachaPool.json): one row per item of a pool, a pool's first
/// row giving its ID and the rows under it that continue it having the ID "^". Pools are looked up
/// by ID; gacha events name theirs as WeightTable, and a pool may name other pools as items.
/// </summary>
public class GachaPoolDataManager : DataManager<GachaPoolData>
{
	private static GachaPoolDataManager _instance;

	public GachaPoolDataManager(string path)
	{
		FilePath = path;
	}

	public static GachaPoolDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GachaPoolDataManager(Path.Combine("Blueprints", "db_GachaPool.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// Groups the rows into pools: a row with an ID other than "^" starts a pool, and a "^" row
	/// adds to the pool above (a leading "^" row starts a pool named "^"). A pool ID used twice
	/// starts a second pool that only the file order reaches.
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		GachaPoolData pool = null;
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}

			string id = TFUtils.LoadString(dict, "ID", string.Empty);
			if (pool == null || id != "^")
			{
				pool = new GachaPoolData();
				pool.Populate(dict);
				if (!Database.ContainsKey(pool.ID))
				{
					Database.Add(pool.ID, pool);
				}
				DatabaseArray.Add(pool);
			}
			else
			{
				pool.Populate(dict);
			}
		}
	}
}
