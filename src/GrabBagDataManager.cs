using System.Collections.Generic;
using System.IO;

/// <summary>
/// The grab bag table (Blueprints/db_GrabBag.json), loaded like the other tables. Its rows are
/// also kept in GrabBagData.allData; the pools they draw from are the gacha pools, kept as
/// GrabBagPoolData.allData (one per gacha pool, by its ID) before the rows are read.
/// </summary>
public class GrabBagDataManager : DataManager<GrabBagData>
{
	private static GrabBagDataManager _instance;

	public GrabBagDataManager(string path)
	{
		FilePath = path;
		AddDependency(CurrencyDataManager.Instance);
		AddDependency(GachaPoolDataManager.Instance);
	}

	public static GrabBagDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GrabBagDataManager(Path.Combine("Blueprints", "db_GrabBag.json"));
			}
			return _instance;
		}
	}

	protected override void ParseRows(List<object> jlist)
	{
		List<GrabBagPoolData> pools = new List<GrabBagPoolData>();
		foreach (GachaPoolData gachaPool in GachaPoolDataManager.Instance.GetDatabase())
		{
			GrabBagPoolData pool = new GrabBagPoolData();
			pool.id = gachaPool.ID;
			pool.uniqueKey = gachaPool.ID;
			pools.Add(pool);
		}
		GrabBagPoolData.allData = pools.ToArray();
		base.ParseRows(jlist);
	}

	protected override void PostLoad()
	{
		GrabBagData.allData = DatabaseArray.ToArray();
	}

	public override void Unload()
	{
		base.Unload();
		GrabBagData.DisposeAllData();
	}
}
