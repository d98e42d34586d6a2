using System.Collections.Generic;

/// <summary>
/// One era or stable a wrestler can belong to (including the colour classes, such as
/// "Color_Red"), with the logo shown for it.
/// </summary>
public class EraAndStableData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Resource name of the logo sprite.
	/// </summary>
	public string LogoTexture { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		LogoTexture = TFUtils.LoadString(dict, "LogoTexture", string.Empty);
	}
}
