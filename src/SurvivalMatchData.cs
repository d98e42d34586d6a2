using System.Collections.Generic;

/// <summary>
/// Survival rules of one quest (one row of the survival match table, keyed by quest ID like the other
/// per-quest rule tables): how many turns the user must last, and the meter charge every move of the user
/// gets once at the start of the match.
/// </summary>
public class SurvivalMatchData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The number of turns to survive.
	/// </summary>
	public int TurnCount { get; private set; }

	/// <summary>
	/// The charge added to each of the user's moves on the first turn.
	/// </summary>
	public int InitialMP { get; private set; }

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "QuestID");
		TurnCount = TFUtils.LoadInt(dict, "a1", 0);
		InitialMP = TFUtils.LoadInt(dict, "b1", 0);
	}
}
