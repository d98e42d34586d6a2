/// <summary>
/// Counts read from a match type.
/// </summary>
public static class SpecialMatchTypeExtensions
{
	/// <summary>
	/// How many opponents a match of this type has, as the battle counts them.
	/// </summary>
	public static int GetOpponentCount(this SpecialMatchType matchType)
	{
		return WPGame.GetOpponentWrestlerCount(matchType);
	}
}
