using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers of the XML tables: reading a gzipped text resource, letting it go again, and the dice
/// rolls the table data uses.
/// </summary>
public static class Utility
{
	/// <summary>
	/// The text resources read by LoadGZipResourceString, by path, until UnloadResource.
	/// </summary>
	private static Dictionary<string, TextAsset> s_LoadedResources = new Dictionary<string, TextAsset>();

	/// <summary>
	/// Loads the text resource at path (a Resources path, no extension) and returns its text,
	/// gunzipped when the bytes are gzip data and as UTF-8 otherwise. Returns null, with an error
	/// logged, when there is no such resource.
	/// </summary>
	public static string LoadGZipResourceString(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			Debug.LogError("Utility: no text resource at " + path);
			return null;
		}
		s_LoadedResources[path] = asset;

		byte[] bytes = asset.bytes;
		if (bytes.Length < 2 || bytes[0] != 0x1f || bytes[1] != 0x8b)
		{
			return asset.text;
		}

		using (MemoryStream compressed = new MemoryStream(bytes))
		using (GZipStream unzip = new GZipStream(compressed, CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(unzip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	/// <summary>
	/// Lets go of a resource read by LoadGZipResourceString; other paths are ignored.
	/// </summary>
	public static void UnloadResource(string path)
	{
		TextAsset asset;
		if (path != null && s_LoadedResources.TryGetValue(path, out asset))
		{
			s_LoadedResources.Remove(path);
			Resources.UnloadAsset(asset);
		}
	}

	/// <summary>
	/// True with the given chance in percent: RollDice(50) is a coin toss, 0 never, 100 always.
	/// </summary>
	public static bool RollDice(int percent)
	{
		return Random.Range(0, 100) < percent;
	}

	/// <summary>
	/// A random index from 0 up to but not including max; 0 when max is 0 or less.
	/// </summary>
	public static int NextRandom(int max)
	{
		if (max <= 0)
		{
			return 0;
		}
		return Random.Range(0, max);
	}
}
