using System.Collections.Generic;

/// <summary>
/// One logo a faction can choose, a row of the logo table: its ID and its name, which is the
/// symbol a faction stores and the name of the logo's sprite.
/// </summary>
public class AllianceLogoData : ILoadableData
{
	public string ID { get; private set; }

	public string Name { get; private set; }

	/// <summary>
	/// Reads "ID" and "Name"; a row without a name is named by its ID.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", ID);
	}
}
