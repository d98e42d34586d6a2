using System.IO;

/// <summary>
/// The in-app purchase row's store key and the table's path, which the XML table holder reads by
/// reflection to unload the table after parsing.
/// </summary>
public partial class InAppPurchaseData
{
	/// <summary>
	/// The store's product key of this purchase (the row's "key" column).
	/// </summary>
	public string iapPackageName;

	public static string TextAssetPath()
	{
		return UI.X.XML + XmlConfig.IAPDataPath + Path.DirectorySeparatorChar + XmlConfig.IAPDataXml;
	}
}
