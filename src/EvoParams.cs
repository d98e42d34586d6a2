using System;
using System.Collections.Generic;

/// <summary>
/// The soft currency costs of evolving a wrestler (Blueprints/db_EvoParams.json), in the
/// Parameter/Value rows of MiscParams: "EvoCost_&lt;stars&gt;Star_&lt;tier&gt;" is the cost of
/// evolving a wrestler of that star rarity (1 and up) and tier (a WrestlerTier name), e.g.
/// "EvoCost_2Star_Silver".
/// </summary>
public class EvoParams : DataManager<DummyData>
{
	private static EvoParams _instance;

	private Dictionary<string, long> m_Costs = new Dictionary<string, long>();

	public static EvoParams Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new EvoParams(System.IO.Path.Combine("Blueprints", "db_EvoParams.json"));
			}
			return _instance;
		}
	}

	public EvoParams(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// The cost of evolving a wrestler of the rarity index (star rarity - 1) and tier (a WrestlerTier
	/// value). A rarity or tier the table has no row for costs int.MaxValue, which no player holds.
	/// </summary>
	public long EvoCostInSoftCurrency(int rarityIndex, int tier)
	{
		long cost;
		if (m_Costs.TryGetValue(CostKey(rarityIndex + 1, (WrestlerTier)tier), out cost))
		{
			return cost;
		}
		return int.MaxValue;
	}

	public override void Unload()
	{
		base.Unload();
		m_Costs.Clear();
	}

	protected override void ParseRows(List<object> jlist)
	{
		m_Costs.Clear();
		foreach (object jrow in jlist)
		{
			Dictionary<string, object> row = jrow as Dictionary<string, object>;
			if (row == null)
			{
				continue;
			}
			string paramName = TFUtils.LoadString(row, "Parameter", string.Empty);
			if (!string.IsNullOrEmpty(paramName))
			{
				m_Costs[paramName] = TFUtils.LoadLong(row, "Value", int.MaxValue);
			}
		}
	}

	private static string CostKey(int stars, WrestlerTier tier)
	{
		return "EvoCost_" + stars + "Star_" + tier;
	}
}
