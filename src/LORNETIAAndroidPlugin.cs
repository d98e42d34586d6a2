using UnityEngine;

/// <summary>
/// The game's bridge to its Android package. This build runs on no Android device, so there is no
/// package manifest to read: the version name is the application's version and the version code is
/// 0, as a device without one reports.
/// </summary>
public static class LORNETIAAndroidPlugin
{
	/// <summary>
	/// The manifest's version name, e.g. "1.0.0".
	/// </summary>
	public static string GetManifestVersionName()
	{
		return Application.version;
	}

	/// <summary>
	/// The manifest's version code; 0 without a manifest.
	/// </summary>
	public static int GetManifestVersionCode()
	{
		return 0;
	}
}
