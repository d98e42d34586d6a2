/// <summary>
/// The grab bag row's art and shown name.
/// </summary>
public partial class GrabBagData
{
	/// <summary>
	/// Loose texture path of the closed bag.
	/// </summary>
	public string BagTexture;

	/// <summary>
	/// Loose texture path of the bag as the store and reward lists show it.
	/// </summary>
	public string BagTextureStore;

	/// <summary>
	/// The localization key of the bag's name (the name column).
	/// </summary>
	public string DisplayName
	{
		get { return Name; }
	}
}
