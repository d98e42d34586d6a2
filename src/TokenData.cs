using System.Collections.Generic;

/// <summary>
/// One evolution token row: an item spent to raise a wrestler's tier or rarity.
/// </summary>
public class TokenData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the token's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Localization key of the token's description.
	/// </summary>
	public string Desc { get; private set; }

	/// <summary>
	/// Resource name of the token's icon.
	/// </summary>
	public string TokenTexture { get; private set; }

	public int Rarity { get; private set; }

	/// <summary>
	/// The colour group the token belongs to; a grab bag's pool shows one tile per colour.
	/// </summary>
	public string TokenColor { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		Desc = TFUtils.LoadString(dict, "Desc", string.Empty);
		TokenTexture = TFUtils.LoadString(dict, "TokenTexture", string.Empty);
		Rarity = TFUtils.LoadInt(dict, "Rarity", 0);
		TokenColor = TFUtils.LoadString(dict, "TokenColor", string.Empty);
	}
}
