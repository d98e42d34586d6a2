using System.Collections.Generic;

/// <summary>
/// One row of the training point multipliers: how many times its TP a poster gives a move when
/// it matches the move's colour ("TPColorBonus"), the wrestler ("TPWrestlerBonus") or both
/// ("TPColorAndWrestler").
/// </summary>
public class TPModifierData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The multiplier; 1 when the row gives none.
	/// </summary>
	public int MODIFIER { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		MODIFIER = TFUtils.LoadInt(dict, "MODIFIER", 1);
	}
}
