using System.Collections.Generic;

/// <summary>
/// One row of the on-demand art table: a name the code uses ("Mystery") and the loose texture
/// downloaded for it.
/// </summary>
public class ODLMiscData : ILoadableData
{
	public string ID { get; private set; }

	public string Path { get; private set; }

	/// <summary>
	/// Reads "ID" and "Path".
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Path = TFUtils.LoadString(dict, "Path", string.Empty);
	}
}
