using System.Collections.Generic;

/// <summary>
/// One row of db_TriggerScript.json: a trigger script (a move's or a gem trap's) with the text
/// that describes what it does.
/// </summary>
public class TriggerScriptData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The localization key of the script's description.
	/// </summary>
	public string Description { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", null);
		Description = TFUtils.LoadString(dict, "Description", string.Empty);
	}
}
