using System;
using System.Collections.Generic;

/// <summary>
/// One tip of the loading slide show: its number, title and text (localization keys), the picture
/// under UI/Tips/ and, optionally, the superstar art shown beside it.
/// </summary>
public class TipsData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The set the tip belongs to (Common when the row names none).
	/// </summary>
	public TipsType Type { get; private set; }

	/// <summary>
	/// The number shown on the tip.
	/// </summary>
	public int TipNum { get; private set; }

	/// <summary>
	/// Localization key of the title.
	/// </summary>
	public string Title { get; private set; }

	/// <summary>
	/// Localization key of the text.
	/// </summary>
	public string Description { get; private set; }

	/// <summary>
	/// The tip picture's name under UI/Tips/.
	/// </summary>
	public string TipImage { get; private set; }

	/// <summary>
	/// The superstar art shown with the tip; empty when a random superstar is shown instead.
	/// </summary>
	public string SuperstarTexturePath { get; private set; }

	/// <summary>
	/// Reads a row: ID, TipsType (a TipsType name), TipNum, Title, Description, TipImage and
	/// SuperstarTexturePath. An unknown tips type throws.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		TipNum = TFUtils.LoadInt(dict, "TipNum", 0);
		Title = TFUtils.LoadString(dict, "Title", string.Empty);
		Description = TFUtils.LoadString(dict, "Description", string.Empty);
		TipImage = TFUtils.LoadString(dict, "TipImage", string.Empty);
		SuperstarTexturePath = TFUtils.LoadString(dict, "SuperstarTexturePath", string.Empty);

		Type = TipsType.Common;
		string type = TFUtils.LoadString(dict, "TipsType", string.Empty);
		if (!string.IsNullOrEmpty(type))
		{
			Type = (TipsType)Enum.Parse(typeof(TipsType), type);
		}
	}
}
