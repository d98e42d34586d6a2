using System.Collections.Generic;

/// <summary>
/// One word of the profanity filter table; the ID is the word itself, kept in lower case.
/// </summary>
public class ProfanityFilterData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Reads "ID", trimmed and lower-cased; an empty ID stays empty and matches nothing.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty).Trim().ToLowerInvariant();
	}
}
