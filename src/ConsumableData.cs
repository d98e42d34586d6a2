using UnityEngine;

public partial class ConsumableData  : DuckableData
{
	static protected ConsumableData[] _allDatas = new ConsumableData[0];

	static new public ConsumableData[] allDatas
	{
		get
		{
			return _allDatas;
		}
		set
		{
			_allDatas = value;
		}
	}

	public int consumableCounterIndex;
	public int consumableCounterValue;
	public string iconTexturePath;
	public new Texture2D icon;
	public string soundEffectName;

	public static int Count
	{
		get
		{
			return ConsumableData.allDatas.Length;
		}
	}
	
	#region Load XML Data
	
	new public static ConsumableData FromXml(XmlReader reader)
	{
		var data = new ConsumableData();
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		data.consumableCounterIndex = reader.TryGetInt("consumable_counter_index");
		data.consumableCounterValue = reader.TryGetInt("consumable_counter_amount");
		data.iconTexturePath = reader.TryGetString("icon_texture");
		data.soundEffectName = reader.TryGetString("sound_effect_name");

		if(data.iconTexturePath != null)
		{
			data.icon = Resources.Load<Texture2D>(XmlConfig.consumableIconPath + data.iconTexturePath);
		}

		data.description = reader["description"];
		
		#if DEBUG
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}

	#endregion
}
