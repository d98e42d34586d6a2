using UnityEngine;

/// <summary>
/// Facts about the installed app.
/// </summary>
public static class KFFCSUtils
{
	/// <summary>
	/// The app's bundle identifier, e.g. "com.example.game".
	/// </summary>
	public static string GetBundleID()
	{
		return Application.identifier;
	}
}
