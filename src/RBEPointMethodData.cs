using System.Collections.Generic;

/// <summary>
/// One way of scoring in a rules-based event (e.g. winning a match): the points each completion
/// is worth.
/// </summary>
public class RBEPointMethodData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Points given for each completion.
	/// </summary>
	public int Score { get; private set; }

	/// <summary>
	/// Reads a row or a server entry: ID and Score.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Score = TFUtils.LoadInt(dict, "Score", 0);
	}
}
