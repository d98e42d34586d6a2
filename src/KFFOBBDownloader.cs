using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Makes sure the expansion files (the game's streaming assets) are in place before the game starts.
/// The result comes back a frame later through the callback: success, or false with the error.
/// </summary>
public class KFFOBBDownloader : LORNETIASingleton<KFFOBBDownloader>
{
	public void DownloadOBB(Action<bool, string> callback)
	{
		StartCoroutine(CheckExpansionFiles(callback));
	}

	private IEnumerator CheckExpansionFiles(Action<bool, string> callback)
	{
		yield return null;
		string path = Application.streamingAssetsPath;
		if (Directory.Exists(path))
		{
			callback(true, null);
		}
		else
		{
			callback(false, "Expansion files not found: " + path);
		}
	}
}
