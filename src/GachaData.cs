using System;
using System.Xml;

public enum GachaRewardType
{
	Wrestler,
	TP,
	Evo,
	HealthPack,
	HardCurrency,
	SoftCurrency,
	GrabBag,
	Skin,
}

public enum GachaModeEnum
{
	Gacha,
	PostMatch,
	None,
}

public partial class GachaData : DuckableData 
{
	string _tints;
	public string[] tints;
	
	public string logoIconTexture;
	
	public new string Name;
	
	public GachaRewardType rewardType;
	
	#region Load XML Data
	
	new public static GachaData FromXml(XmlReader reader)
	{
		GachaData data = new GachaData();
		data.id = reader["id"];
		data.Name = reader["Name"];
		data._tints = reader["tint"];
		data.logoIconTexture = reader["logo_icon"];
		data.tints = data._tints != null ? data._tints.Split(',') : new string[0];
		data.rewardType = reader.FromAttribute("type", GachaRewardType.Wrestler);
		#if DEBUG
		data.EmitKeyValueLogs(data.GetType().ToString());
		#endif
		
		return data;
	}


	#endregion
}    
