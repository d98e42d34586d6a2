using System;
using System.Collections.Generic;

/// <summary>
/// The grab bag row's art, shown texts, pull counts, pools and price.
/// </summary>
public partial class GrabBagData : ILoadableData
{
	/// <summary>
	/// Loose texture path of the closed bag.
	/// </summary>
	public string BagTexture;

	/// <summary>
	/// Loose texture path of the bag as the store and reward lists show it.
	/// </summary>
	public string BagTextureStore;

	/// <summary>
	/// The localization key of the bag's name (the name column).
	/// </summary>
	public string DisplayName
	{
		get { return Name; }
	}

	/// <summary>
	/// Loose texture path of the opened bag.
	/// </summary>
	public string BagTextureOpen;

	/// <summary>
	/// The localization key of the bag's description (the description column).
	/// </summary>
	public string Description
	{
		get { return description; }
	}

	/// <summary>
	/// The fewest and most items one opening gives.
	/// </summary>
	public int PullCountMin;
	public int PullCountMax;

	/// <summary>
	/// The ids of the pools the bag draws from.
	/// </summary>
	public List<string> BagPoolIDs;

	/// <summary>
	/// The currency the bag is bought with, and its price in it.
	/// </summary>
	public CurrencyData Curency;
	public int Cost;

	/// <summary>
	/// How many of the bag are on sale.
	/// </summary>
	public int Stock;

	/// <summary>
	/// Reads a row of db_GrabBag.json: ID, Name and Description (localization keys), BagTexture,
	/// BagTextureOpen, BagTextureStore, PullCountMin, PullCountMax, Pools (the gacha pools drawn
	/// from, "poolID:weight" comma separated), Currency (the bag's token, or what it is bought
	/// with), Cost and Stock; the columns Init reads are handed to it.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		BagPoolIDs = new List<string>();
		List<object> pools = new List<object>();
		foreach (string pool in TFUtils.LoadString(dict, "Pools", string.Empty).Split(','))
		{
			string[] parts = pool.Split(':');
			if (parts[0].Trim().Length == 0)
			{
				continue;
			}
			BagPoolIDs.Add(parts[0].Trim());
			pools.Add(new Dictionary<string, object> { { "id", parts[0].Trim() }, { "weight", parts.Length > 1 ? int.Parse(parts[1].Trim()) : 1 } });
		}
		Init(new Dictionary<string, object>
		{
			{ "id", TFUtils.LoadString(dict, "ID", string.Empty) },
			{ "name", TFUtils.LoadString(dict, "Name", string.Empty) },
			{ "description", TFUtils.LoadString(dict, "Description", string.Empty) },
			{ "logo_icon", null },
			{ "pools", pools },
		});
		BagTexture = TFUtils.LoadString(dict, "BagTexture", string.Empty);
		BagTextureOpen = TFUtils.LoadString(dict, "BagTextureOpen", string.Empty);
		BagTextureStore = TFUtils.LoadString(dict, "BagTextureStore", string.Empty);
		PullCountMin = TFUtils.LoadInt(dict, "PullCountMin", 1);
		PullCountMax = Math.Max(PullCountMin, TFUtils.LoadInt(dict, "PullCountMax", PullCountMin));
		Curency = CurrencyDataManager.Instance.GetData(TFUtils.LoadString(dict, "Currency", string.Empty), true);
		Cost = TFUtils.LoadInt(dict, "Cost", 0);
		Stock = TFUtils.LoadInt(dict, "Stock", 0);
	}
}
