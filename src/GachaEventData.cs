using System.Collections.Generic;

/// <summary>
/// One gacha event row: its ID (such as "PremiumGacha") and the localization key of its name.
/// </summary>
public class GachaEventData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the event's name.
	/// </summary>
	public string Name { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
	}
}
