using UnityEngine;

public enum CurrencyCategoryEnum
{
	NormalCurrency,
	GachaToken,
	Stamina,
	HealthPack,
	PVP,
	InventorySlot,
	PlayerRankXP,
	Gem,
	BagToken,				//grab bag
	FightCardToken,
	Consumable,
	Faction,
	CashContractToken,
	SkinShardToken,
}

public partial class CurrencyData : DuckableData 
{
	static protected CurrencyData[] _allDatas = new CurrencyData[0];
	static new public CurrencyData[] allDatas{ get{ return _allDatas;} set{ _allDatas = value; } }
	
	public new Texture2D icon;	
	
	#region Load XML Data
	
	new public static CurrencyData FromXml(XmlReader reader)
	{
		CurrencyData data = new CurrencyData();
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		
		#if DEBUG
		data.EmitKeyValueLogs(data.GetType().ToString());
		#endif
		
		return data;
	}


	#endregion
}
