/// <summary>
/// Resource folders and names used by the XML tables and their icons. Paths are Resources paths,
/// without file extensions.
/// </summary>
public static class XmlConfig
{
	/// <summary>
	/// Folder of the consumable icon textures; the row's icon name is appended.
	/// </summary>
	public const string consumableIconPath = "UI/Consumables/";

	/// <summary>
	/// Folder of the store icon textures of in-app purchase items; the row's icon name is appended.
	/// </summary>
	public const string IAPitemIconPath = "UI/Store/";

	/// <summary>
	/// Folder of the in-app purchase table, joined to IAPDataXml with a directory separator.
	/// </summary>
	public const string IAPDataPath = "Store";

	/// <summary>
	/// Name of the gzipped in-app purchase table resource.
	/// </summary>
	public const string IAPDataXml = "InAppPurchase";
}
