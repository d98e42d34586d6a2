using System.Collections.Generic;

/// <summary>
/// One scoring rule of a feud, a row of the scoring table: the feud's scoring ID, what is scored
/// (Parameter, such as "FW_Damage", "FW_DefeatOpponent_StarRating" or "FW_GemMatchBonus"), the
/// amount or level it applies to (InValue, such as a star rating or a match size) and the war
/// score it gives (OutValue).
/// </summary>
public class FactionFeudScoringData : ILoadableData
{
	public string ID { get; private set; }

	public string Parameter { get; private set; }

	public int InValue { get; private set; }

	public int OutValue { get; private set; }

	/// <summary>
	/// Reads "ScoringID", "Parameter", "InValue" and "OutValue".
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ScoringID", string.Empty);
		Parameter = TFUtils.LoadString(dict, "Parameter", string.Empty);
		InValue = TFUtils.LoadInt(dict, "InValue", 0);
		OutValue = TFUtils.LoadInt(dict, "OutValue", 0);
	}

	/// <summary>
	/// Sets the scoring ID of a row that continues the previous row's group ("^").
	/// </summary>
	public void SetID(string id)
	{
		ID = id;
	}
}
