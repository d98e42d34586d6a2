using System.Collections.Generic;

/// <summary>
/// The grab bag row's art, shown texts, pull counts, pools and price.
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

	/// <summary>
	/// Loose texture path of the opened bag.
	/// </summary>
	public string BagTextureOpen;

	/// <summary>
	/// The localization key of the bag's description (the description column).
	/// </summary>
	public string Description
	{
		get { return description; }
	}

	/// <summary>
	/// The fewest and most items one opening gives.
	/// </summary>
	public int PullCountMin;
	public int PullCountMax;

	/// <summary>
	/// The ids of the pools the bag draws from.
	/// </summary>
	public List<string> BagPoolIDs;

	/// <summary>
	/// The currency the bag is bought with, and its price in it.
	/// </summary>
	public CurrencyData Curency;
	public int Cost;

	/// <summary>
	/// How many of the bag are on sale.
	/// </summary>
	public int Stock;
}
