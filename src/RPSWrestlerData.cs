/// <summary>
/// Where a wrestler's rock-paper-scissors facts sit in its data.
/// </summary>
public static class RPSWrestlerData
{
	/// <summary>
	/// Positions in WrestlerData.Stables. BaseStable is the class stable the advantage and its bonus
	/// (RPSDataManager) are read from.
	/// </summary>
	public enum StableIndex
	{
		BaseStable = 0,
	}
}
