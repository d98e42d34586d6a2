using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups over the consumable rows held in ConsumableData.allDatas. The rows are loaded there;
/// this manager only finds them.
/// </summary>
public class ConsumableDataManager
{
	private static ConsumableDataManager _instance;

	public static ConsumableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ConsumableDataManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Every consumable row in table order, as a new list.
	/// </summary>
	public List<ConsumableData> GetDatabase()
	{
		return new List<ConsumableData>(ConsumableData.allDatas);
	}

	/// <summary>
	/// The consumable whose currency (the count the player holds of it) has this ID, or null.
	/// </summary>
	public ConsumableData GetFromCurrencyId(string currencyID)
	{
		if (currencyID != null)
		{
			foreach (ConsumableData data in ConsumableData.allDatas)
			{
				if (data != null && data.ConsumableCurrency != null && data.ConsumableCurrency.ID == currencyID)
				{
					return data;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The first consumable row with this ID, or null; a miss is logged unless silent.
	/// </summary>
	public ConsumableData GetData(string id, bool silent = false)
	{
		if (id != null)
		{
			foreach (ConsumableData data in ConsumableData.allDatas)
			{
				if (data != null && data.ID == id)
				{
					return data;
				}
			}
		}
		if (!silent)
		{
			Debug.LogWarning("ConsumableDataManager: no consumable '" + id + "'");
		}
		return null;
	}
}
