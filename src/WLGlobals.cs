/// <summary>
/// Flags shared across screens while an alliance request is on its way: set when the player asks
/// to create or join an alliance, cleared by the handler of the server's answer
/// (ICMultiplayer.ProcessPlayerAlliance), which reports the result the flag stands for.
/// </summary>
public static class WLGlobals
{
	public static bool CREATING_ALLIANCE;

	public static bool JOINING_ALLIANCE;
}
