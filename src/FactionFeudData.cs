using System.Collections.Generic;

/// <summary>
/// One faction feud (a war between factions) as the server describes it: its ID and name.
/// </summary>
public class FactionFeudData
{
	public string ID;

	public string Name;

	/// <summary>
	/// Takes "id" and "name" from the server's feud object; missing ones keep their values.
	/// </summary>
	public void LoadFromDict(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		ID = TFUtils.LoadString(dict, "id", ID);
		Name = TFUtils.LoadString(dict, "name", Name);
	}
}
