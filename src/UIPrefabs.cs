using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI prefabs (screens, tiles, cells) by short name. Each is loaded from Resources at
/// "UIPrefabs/" + short name the first time it is asked for (or preloaded) and kept until removed.
/// A screen prefab gets its short name written into its m_PrefabShortName when it is loaded.
/// </summary>
public static class UIPrefabs
{
	public const string ResourceFolder = "UIPrefabs/";

	/// <summary>
	/// The faction rework (UIManager.DevFactionV2_Active) keeps its versions of screens that it
	/// gives other classes under the same short names (the faction edit screen in place of the
	/// alliance create form) in this folder of ResourceFolder.
	/// </summary>
	public const string FactionV2Folder = "DevFactionV2/";

	private static readonly Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// The prefab itself (T = GameObject) or its component of type T; null when there is none.
	/// </summary>
	public static T GetPrefab<T>(string shortName) where T : Object
	{
		GameObject prefab = LoadPrefab(shortName, true);
		if (prefab == null)
		{
			return null;
		}
		if (typeof(T) == typeof(GameObject))
		{
			return prefab as T;
		}
		return prefab.GetComponent(typeof(T)) as T;
	}

	/// <summary>
	/// The prefab itself; null when there is none.
	/// </summary>
	public static GameObject GetPrefab(string shortName)
	{
		return GetPrefab<GameObject>(shortName);
	}

	/// <summary>
	/// The component of type T on the prefab's root object; null when there is none.
	/// </summary>
	public static T GetPrefabComponent<T>(string shortName) where T : Component
	{
		GameObject prefab = LoadPrefab(shortName, true);
		return prefab != null ? prefab.GetComponent<T>() : null;
	}

	/// <summary>
	/// Loads the prefab ahead of use, over frames (yield it from a coroutine).
	/// </summary>
	public static IEnumerator PreloadPrefab(string shortName)
	{
		if (string.IsNullOrEmpty(shortName) || Cached(shortName) != null)
		{
			yield break;
		}
		ResourceRequest request = Resources.LoadAsync<GameObject>(ResourceFolder + shortName);
		yield return request;
		GameObject prefab = request.asset as GameObject;
		if (prefab == null)
		{
			Debug.LogError("UIPrefabs: no prefab " + ResourceFolder + shortName);
			yield break;
		}
		Register(shortName, shortName, prefab);
	}

	/// <summary>
	/// Forgets the prefab; the next use loads it again.
	/// </summary>
	public static void RemovePrefab(string shortName)
	{
		if (!string.IsNullOrEmpty(shortName))
		{
			sPrefabs.Remove(shortName);
		}
	}

	/// <summary>
	/// The localization key of the screen's title (its prefab's m_TitleKey); null or empty for
	/// none.
	/// </summary>
	public static string GetTitle(string shortName)
	{
		GameObject prefab = LoadPrefab(shortName, false);
		if (prefab == null)
		{
			return null;
		}
		UIScreen screen = prefab.GetComponent<UIScreen>();
		return screen != null ? screen.m_TitleKey : null;
	}

	private static GameObject LoadPrefab(string shortName, bool complain)
	{
		if (string.IsNullOrEmpty(shortName))
		{
			return null;
		}
		// With the faction rework on, its version of a screen takes the short name's place.
		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevFactionV2_Active)
		{
			GameObject reworked = Cached(FactionV2Folder + shortName);
			if (reworked == null && (reworked = Resources.Load<GameObject>(ResourceFolder + FactionV2Folder + shortName)) != null)
			{
				Register(FactionV2Folder + shortName, shortName, reworked);
			}
			if (reworked != null)
			{
				return reworked;
			}
		}
		GameObject prefab = Cached(shortName);
		if (prefab != null)
		{
			return prefab;
		}
		prefab = Resources.Load<GameObject>(ResourceFolder + shortName);
		if (prefab == null)
		{
			if (complain)
			{
				Debug.LogError("UIPrefabs: no prefab " + ResourceFolder + shortName);
			}
			return null;
		}
		Register(shortName, shortName, prefab);
		return prefab;
	}

	private static GameObject Cached(string shortName)
	{
		GameObject prefab;
		if (sPrefabs.TryGetValue(shortName, out prefab) && prefab != null)
		{
			return prefab;
		}
		return null;
	}

	private static void Register(string key, string shortName, GameObject prefab)
	{
		UIScreen screen = prefab.GetComponent<UIScreen>();
		if (screen != null && string.IsNullOrEmpty(screen.m_PrefabShortName))
		{
			screen.m_PrefabShortName = shortName;
		}
		sPrefabs[key] = prefab;
	}
}
