using System.Collections.Generic;

/// <summary>
/// The row type of tables that read their rows themselves (MiscParams keeps its values in fields),
/// so it carries nothing.
/// </summary>
public class DummyData : ILoadableData
{
	public string ID
	{
		get { return string.Empty; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
	}
}
