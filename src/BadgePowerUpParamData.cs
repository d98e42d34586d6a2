using System.Collections.Generic;

/// <summary>
/// One row of the badge power-up table (see BadgePowerUpParamDataManager): what powering a badge
/// up to the row's level costs in soft currency, and the chance in percent that it succeeds.
/// </summary>
public class BadgePowerUpParamData : ILoadableData
{
	public string ID { get; private set; }

	public int CurrencyCost { get; private set; }

	/// <summary>
	/// From 0 to 100: 30 succeeds on 30 rolls of 100.
	/// </summary>
	public int SuccessChance { get; private set; }

	/// <summary>
	/// Reads the columns ID, CurrencyCost and SuccessChance.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		CurrencyCost = TFUtils.LoadInt(dict, "CurrencyCost", 0);
		SuccessChance = TFUtils.LoadInt(dict, "SuccessChance", 0);
	}
}
