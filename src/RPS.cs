/// <summary>
/// The rock-paper-scissors advantage between wrestler classes. A wrestler's class is its base
/// stable (WrestlerData.Stables[RPSWrestlerData.StableIndex.BaseStable]), one of the colour
/// classes Color_Black, Color_Red, Color_Blue, Color_Green, Color_Yellow and Color_Purple. In that
/// order each class is strong against the next one, and the last against the first. The damage
/// bonus the advantage gives is the attacker's base stable row of RPSDataManager.
/// </summary>
public static class RPS
{
	private static readonly string[] s_ClassCycle =
	{
		"Color_Black",
		"Color_Red",
		"Color_Blue",
		"Color_Green",
		"Color_Yellow",
		"Color_Purple",
	};

	/// <summary>
	/// Whether the wrestler is strong against the opponent; false when either is missing or has no
	/// colour class as its base stable.
	/// </summary>
	public static bool IsStrongAgainst(WrestlerItem wrestler, WrestlerItem opponent)
	{
		if (wrestler == null || opponent == null)
		{
			return false;
		}
		return IsStrongAgainst(wrestler.Form, opponent.Form);
	}

	/// <summary>
	/// The same against a PVP opponent's wrestler, looked up by its ID.
	/// </summary>
	public static bool IsStrongAgainst(WrestlerItem wrestler, WPOpponentWrestlerData opponent)
	{
		if (wrestler == null || opponent == null || string.IsNullOrEmpty(opponent.ID))
		{
			return false;
		}
		return IsStrongAgainst(wrestler.Form, WrestlerDataManager.Instance.GetData(opponent.ID, true));
	}

	private static bool IsStrongAgainst(WrestlerData wrestler, WrestlerData opponent)
	{
		int attacker = ClassIndex(wrestler);
		int defender = ClassIndex(opponent);
		if (attacker < 0 || defender < 0)
		{
			return false;
		}
		return (attacker + 1) % s_ClassCycle.Length == defender;
	}

	/// <summary>
	/// The position of the wrestler's base stable in the class cycle; -1 when it has none there.
	/// </summary>
	private static int ClassIndex(WrestlerData data)
	{
		if (data == null || data.Stables == null)
		{
			return -1;
		}
		int slot = (int)RPSWrestlerData.StableIndex.BaseStable;
		if (slot >= data.Stables.Length || data.Stables[slot] == null)
		{
			return -1;
		}
		return System.Array.IndexOf(s_ClassCycle, data.Stables[slot].ID);
	}
}
