using UnityEngine;

/// <summary>
/// Log entries for failures the player is told about (failed server calls, missing data).
/// </summary>
public static class LORNETIADebug
{
	public static void LogCriticalError(string message)
	{
		Debug.LogError("CRITICAL: " + message);
	}
}
