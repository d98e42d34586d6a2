/// <summary>
/// How an asset bundle row is fetched and unpacked.
/// </summary>
public partial class AssetBundleData
{
	/// <summary>
	/// The format cell of the table: "WWW" for a bundle fetched by download, "GZ" for a
	/// gzip-compressed one. Empty when the row gives none.
	/// </summary>
	public string format = string.Empty;

	/// <summary>
	/// True when the bundle is unloaded again once its assets are taken out, rather than kept in
	/// memory.
	/// </summary>
	public bool isDisposable;

	/// <summary>
	/// True when the bundle file is gzip-compressed and must be inflated before loading.
	/// </summary>
	public bool useGZip;
}
