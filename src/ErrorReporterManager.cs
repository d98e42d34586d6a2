using System.Collections.Generic;

/// <summary>
/// Deliberate crashes for testing the crash reports (from the debug menu).
/// </summary>
public static class ErrorReporterManager
{
	/// <summary>
	/// Throws an out-of-range exception on purpose, by reading past the end of a list, the way a
	/// native Android crash of that kind starts.
	/// </summary>
	public static void CauseAndroidOutOfRangeException()
	{
		List<int> values = new List<int>();
		int value = values[1];
		UnityEngine.Debug.Log("ErrorReporterManager: read " + value);
	}
}
