using UnityEngine;


public partial class InAppPurchaseData : DuckableData 
{
	public new Texture2D icon;


	#region Load XML Data
	
	new public static InAppPurchaseData FromXml(XmlReader reader)
	{
		InAppPurchaseData data = new InAppPurchaseData();
		data.id = reader["id"];
		data.sortOrder = reader["sort_order"];
		data.Name = reader["fc_name"];

		data.iapPackageName = reader["key"];

		string texturePath = reader.TryGetString("store_icon_texture");

		if(texturePath != null && texturePath != "")
		{
			data.icon = Resources.Load<Texture2D>(XmlConfig.IAPitemIconPath + reader["store_icon_texture"]);
		}
		
		#if DEBUG
		data.EmitKeyValueLogs(data.GetType().ToString());
		#endif
		
		return data;
	}
	#endregion
}
