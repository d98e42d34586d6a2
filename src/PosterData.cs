using System.Collections.Generic;

/// <summary>
/// One poster row: a card that recruits a wrestler (WrestlerID) or, used on one the player
/// already has, gives training points. Rarity is its star count.
/// </summary>
public class PosterData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the poster's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Resource name of the poster art.
	/// </summary>
	public string PosterTexture { get; private set; }

	public int Rarity { get; private set; }

	/// <summary>
	/// The wrestler row the poster recruits; empty for a poster that only gives training points.
	/// </summary>
	public string WrestlerID { get; private set; }

	/// <summary>
	/// Training points the poster gives.
	/// </summary>
	public int TrainingPoint { get; private set; }

	/// <summary>
	/// The wrestler the poster recruits, or null when it recruits none.
	/// </summary>
	public WrestlerData WrestlerToRecruit
	{
		get { return string.IsNullOrEmpty(WrestlerID) ? null : WrestlerDataManager.Instance.GetData(WrestlerID, true); }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		PosterTexture = TFUtils.LoadString(dict, "PosterTexture", string.Empty);
		Rarity = TFUtils.LoadInt(dict, "Rarity", 0);
		WrestlerID = TFUtils.LoadString(dict, "WrestlerID", string.Empty);
		TrainingPoint = TFUtils.LoadInt(dict, "TrainingPoint", 0);
	}
}
