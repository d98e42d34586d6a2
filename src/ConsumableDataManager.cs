using System.IO;

/// <summary>
/// The consumables table, Blueprints/db_Consumable.json, loaded like the other tables; its rows
/// are also kept in ConsumableData.allDatas.
/// </summary>
public class ConsumableDataManager : DataManager<ConsumableData>
{
	private static ConsumableDataManager _instance;

	public ConsumableDataManager(string path)
	{
		FilePath = path;
	}

	public static ConsumableDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ConsumableDataManager(Path.Combine("Blueprints", "db_Consumable.json"));
			}
			return _instance;
		}
	}

	protected override void PostLoad()
	{
		ConsumableData.allDatas = DatabaseArray.ToArray();
	}

	/// <summary>
	/// The consumable whose currency (the count the player holds of it) has this ID, or null.
	/// </summary>
	public ConsumableData GetFromCurrencyId(string currencyID)
	{
		if (currencyID != null)
		{
			foreach (ConsumableData data in DatabaseArray)
			{
				if (data != null && data.ConsumableCurrency != null && data.ConsumableCurrency.ID == currencyID)
				{
					return data;
				}
			}
		}
		return null;
	}
}
