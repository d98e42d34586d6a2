using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One gacha pool (weight table): what a pull from it can give and how likely each is. Each of its
/// table rows names an item (a badge, poster, token, currency or skin ID, or another pool's ID),
/// an amount and a weight; a pull picks an item with a chance of its weight over the sum of the
/// pool's weights, and a picked pool is pulled from in turn.
/// </summary>
public class GachaPoolData : ILoadableData
{
	private class Item
	{
		public string ItemID;
		public int Amount;
		public int Weight;
	}

	private List<Item> m_Items = new List<Item>();

	private List<RewardEntry> m_WeightEntries;

	private Dictionary<string, int> m_WeightEntriesDict;

	public string ID { get; private set; }

	/// <summary>
	/// The pool's rewards other than its sub-pools, each with its amount and weight; rewards whose
	/// ID no table knows are left out. Built on first use, once the item tables have loaded.
	/// </summary>
	public List<RewardEntry> WeightEntries
	{
		get
		{
			Build();
			return m_WeightEntries;
		}
	}

	/// <summary>
	/// The pool's sub-pools, by pool ID, with their weights (added up when a pool is named twice).
	/// </summary>
	public Dictionary<string, int> WeightEntriesDict
	{
		get
		{
			Build();
			return m_WeightEntriesDict;
		}
	}

	/// <summary>
	/// Every reward a pull can end in: the pool's own rewards, then those of its sub-pools and
	/// theirs, each pool taken once. A new list on each read.
	/// </summary>
	public List<RewardEntry> AllPossibleRewards
	{
		get
		{
			List<RewardEntry> rewards = new List<RewardEntry>();
			AddPossibleRewards(rewards, new HashSet<string>());
			return rewards;
		}
	}

	/// <summary>
	/// Reads one row of the pool: ID, Item, Amount (1 when empty) and Weight. The manager gives a
	/// pool each of its rows in turn; a row whose ID is "^" adds to the pool and keeps its ID.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		string id = TFUtils.LoadString(dict, "ID", string.Empty);
		if (ID == null || id != "^")
		{
			ID = id;
		}

		Item item = new Item();
		item.ItemID = TFUtils.LoadString(dict, "Item", string.Empty).Trim();
		item.Amount = TFUtils.LoadInt(dict, "Amount", 1);
		item.Weight = TFUtils.LoadInt(dict, "Weight", 0);
		if (item.ItemID.Length > 0)
		{
			m_Items.Add(item);
		}
		m_WeightEntries = null;
		m_WeightEntriesDict = null;
	}

	private void Build()
	{
		if (m_WeightEntries != null)
		{
			return;
		}

		m_WeightEntries = new List<RewardEntry>();
		m_WeightEntriesDict = new Dictionary<string, int>();
		foreach (Item item in m_Items)
		{
			if (GachaPoolDataManager.Instance.ContainsKey(item.ItemID))
			{
				int weight;
				m_WeightEntriesDict.TryGetValue(item.ItemID, out weight);
				m_WeightEntriesDict[item.ItemID] = weight + item.Weight;
				continue;
			}

			RewardEntry entry = new RewardEntry(item.ItemID, item.Amount, item.Weight, -1, string.Empty);
			if (entry.ItemRewarded == null)
			{
				Debug.LogWarning("GachaPoolData: pool " + ID + " names unknown item " + item.ItemID);
				continue;
			}
			m_WeightEntries.Add(entry);
		}
	}

	private void AddPossibleRewards(List<RewardEntry> rewards, HashSet<string> visited)
	{
		if (!visited.Add(ID))
		{
			return;
		}

		rewards.AddRange(WeightEntries);
		foreach (string poolID in WeightEntriesDict.Keys)
		{
			GachaPoolData pool = GachaPoolDataManager.Instance.GetData(poolID, true);
			if (pool != null)
			{
				pool.AddPossibleRewards(rewards, visited);
			}
		}
	}
}
