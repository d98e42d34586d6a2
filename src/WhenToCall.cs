/// <summary>
/// When a passive ability's script runs by itself: never (None), or once the match is made.
/// </summary>
public enum WhenToCall
{
	None,
	MatchMade,
}
