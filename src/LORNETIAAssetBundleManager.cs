using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Holds the asset bundles the game has loaded, by name, and finds the bundle that holds a resource.
/// Bundles are downloaded from a base URL the caller gives (base URL + bundle name). A bundle that is
/// released with a queued unload stays loaded until the next safe point (a scene load or a memory
/// cleanup, through UnloadQueuedAssetBundles); a load of it before then takes it back from the queue.
/// </summary>
public class LORNETIAAssetBundleManager : LORNETIASingleton<LORNETIAAssetBundleManager>
{
	/// <summary>
	/// Where a resource lives: the bundle's name and the extension its asset name carries there.
	/// </summary>
	private class ResourceEntry
	{
		public string bundleName;
		public string extension;
	}

	/// <summary>
	/// A bundle download in flight.
	/// </summary>
	private class BundleLoad
	{
		public bool isODL;
		public bool showProgressBar;
		public AssetBundleType bundleType;
		public KFFWWWManager.WWWInfo info;

		public float Progress
		{
			get { return (info != null && info.www != null) ? info.www.progress : 0f; }
		}
	}

	private class QueuedUnload
	{
		public string bundleName;
		public AssetBundle assetBundle;
		public bool unloadAllLoadedObjects;
	}

	private Dictionary<string, AssetBundle> m_Bundles = new Dictionary<string, AssetBundle>();

	// Keyed by the resource path without its extension, in lower case.
	private Dictionary<string, ResourceEntry> m_Resources = new Dictionary<string, ResourceEntry>();

	private Dictionary<string, BundleLoad> m_Loads = new Dictionary<string, BundleLoad>();

	private List<QueuedUnload> m_UnloadQueue = new List<QueuedUnload>();

	/// <summary>
	/// True while the queued bundles are being unloaded; resource loads wait for it to end.
	/// </summary>
	public bool isUnloading { get; private set; }

	/// <summary>
	/// True while any bundle is downloading.
	/// </summary>
	public bool IsBusy
	{
		get { return m_Loads.Count > 0; }
	}

	/// <summary>
	/// The progress, 0 to 1, of the downloads in flight, averaged. On-demand loose downloads count
	/// only with includeODL, and downloads that show no progress bar only with includeHidden.
	/// 0 when none matches.
	/// </summary>
	public float GetLoadProgress(bool includeODL, bool includeHidden)
	{
		float total = 0f;
		int count = 0;
		foreach (BundleLoad load in m_Loads.Values)
		{
			if (load.isODL && !includeODL)
				continue;
			if (!load.showProgressBar && !includeHidden)
				continue;
			total += load.Progress;
			count++;
		}
		return (count > 0) ? Mathf.Clamp01(total / count) : 0f;
	}

	/// <summary>
	/// The loaded bundle of that name, or null.
	/// </summary>
	public AssetBundle GetAssetBundleByName(string assetBundleName)
	{
		AssetBundle assetBundle = null;
		if (!string.IsNullOrEmpty(assetBundleName) && m_Bundles.TryGetValue(assetBundleName, out assetBundle) && assetBundle != null)
			return assetBundle;
		return null;
	}

	/// <summary>
	/// The loaded bundle that holds the resource at path (given without its extension), or null.
	/// </summary>
	public AssetBundle GetAssetBundleForResource(string path)
	{
		ResourceEntry entry = FindResource(path);
		return (entry != null) ? GetAssetBundleByName(entry.bundleName) : null;
	}

	/// <summary>
	/// The extension the resource's asset name carries in its bundle (".prefab", ".png" ...), to
	/// append to the path before loading it; empty when the name has none or no loaded bundle holds it.
	/// </summary>
	public string GetResourceExtension(string path)
	{
		ResourceEntry entry = FindResource(path);
		return (entry != null) ? entry.extension : string.Empty;
	}

	/// <summary>
	/// Keeps a bundle loaded elsewhere (a smart-bundle download) under its name, so its resources are
	/// found like those of a downloaded bundle.
	/// </summary>
	public IEnumerator CacheAssetBundle(AssetBundle assetBundle, string assetBundleName)
	{
		if (assetBundle != null && !string.IsNullOrEmpty(assetBundleName))
		{
			RegisterAssetBundle(assetBundleName, assetBundle);
		}
		yield break;
	}

	/// <summary>
	/// Loads the named bundle: the one already loaded, the one queued for unload, or a download from
	/// bundleUrl + name. The callback gets (success, error message, bundle, param) once. With
	/// cacheAssetBundle the bundle is kept by name for later lookups; otherwise only the callback
	/// holds it.
	/// </summary>
	public IEnumerator LoadAssetBundleCoroutine(bool isODL, string bundleUrl, string assetBundleName, Action<bool, string, AssetBundle, object> loadAssetBundleCallback, object loadAssetBundleCallbackParam,
		bool cacheAssetBundle = true, bool showProgressBar = true, AssetBundleType bundleType = AssetBundleType.None)
	{
		if (string.IsNullOrEmpty(assetBundleName))
		{
			Finish(loadAssetBundleCallback, false, "No asset bundle name", null, loadAssetBundleCallbackParam);
			yield break;
		}

		// A download of the same bundle already running is waited for, so a bundle is never loaded
		// twice.
		while (m_Loads.ContainsKey(assetBundleName))
		{
			yield return null;
		}

		AssetBundle assetBundle = GetAssetBundleByName(assetBundleName);
		if (assetBundle == null)
		{
			assetBundle = TakeBackQueued(assetBundleName);
			if (assetBundle != null && cacheAssetBundle)
			{
				RegisterAssetBundle(assetBundleName, assetBundle);
			}
		}
		if (assetBundle != null)
		{
			Finish(loadAssetBundleCallback, true, null, assetBundle, loadAssetBundleCallbackParam);
			yield break;
		}

		if (string.IsNullOrEmpty(bundleUrl))
		{
			Finish(loadAssetBundleCallback, false, "No asset bundle URL for " + assetBundleName, null, loadAssetBundleCallbackParam);
			yield break;
		}

		BundleLoad load = new BundleLoad();
		load.isODL = isODL;
		load.showProgressBar = showProgressBar;
		load.bundleType = bundleType;
		load.info = LORNETIASingleton<KFFWWWManager>.Instance.newWWW(CombineURL(bundleUrl, assetBundleName));
		m_Loads[assetBundleName] = load;

		// The WWW manager drops a download that stalls, leaving info.www null.
		while (load.info.www != null && !load.info.www.isDone)
		{
			yield return null;
		}

		string error = null;
		WWW www = load.info.www;
		if (www == null)
		{
			error = "Download timed out";
		}
		else if (!string.IsNullOrEmpty(www.error))
		{
			error = www.error;
		}
		else
		{
			assetBundle = www.assetBundle;
			if (assetBundle == null)
				error = "Not an asset bundle";
		}

		if (www != null)
		{
			load.info.www = null;
			www.Dispose();
		}
		m_Loads.Remove(assetBundleName);

		if (assetBundle != null && cacheAssetBundle)
		{
			RegisterAssetBundle(assetBundleName, assetBundle);
		}

		if (error != null)
		{
			Debug.LogWarning("Asset bundle " + assetBundleName + " failed to load: " + error);
		}
		Finish(loadAssetBundleCallback, assetBundle != null, error, assetBundle, loadAssetBundleCallbackParam);
	}

	/// <summary>
	/// Downloads an on-demand loose bundle ahead of its use (a reward's image), without a progress
	/// bar. It is held until the next unload point, so a load before then needs no download.
	/// </summary>
	public void SGSLoadODLAsset(string baseURL, string assetBundleName)
	{
		if (string.IsNullOrEmpty(assetBundleName) || m_Loads.ContainsKey(assetBundleName) || GetAssetBundleByName(assetBundleName) != null)
			return;

		StartCoroutine(LoadAssetBundleCoroutine(true, baseURL, assetBundleName, ODLAssetLoaded, null, cacheAssetBundle: true, showProgressBar: false, bundleType: AssetBundleType.OnDemandLoose));
	}

	private void ODLAssetLoaded(bool success, string errMsg, AssetBundle assetBundle, object param)
	{
		if (success)
		{
			UnloadAssetBundle(assetBundle, false, true);
		}
	}

	/// <summary>
	/// Releases a bundle: it is forgotten by name at once, and unloaded now, or with queueUnload at
	/// the next UnloadQueuedAssetBundles. unloadAllLoadedObjects also destroys the assets taken out
	/// of it.
	/// </summary>
	public void UnloadAssetBundle(AssetBundle assetBundle, bool unloadAllLoadedObjects = false, bool queueUnload = false)
	{
		if (assetBundle == null)
			return;

		string bundleName = ForgetAssetBundle(assetBundle);

		if (queueUnload && !isUnloading)
		{
			if (!m_UnloadQueue.Any(q => q.assetBundle == assetBundle))
			{
				QueuedUnload queued = new QueuedUnload();
				queued.bundleName = bundleName ?? assetBundle.name;
				queued.assetBundle = assetBundle;
				queued.unloadAllLoadedObjects = unloadAllLoadedObjects;
				m_UnloadQueue.Add(queued);
			}
		}
		else
		{
			assetBundle.Unload(unloadAllLoadedObjects);
		}
	}

	/// <summary>
	/// Unloads every bundle queued for unload.
	/// </summary>
	public void UnloadQueuedAssetBundles()
	{
		if (isUnloading || m_UnloadQueue.Count == 0)
			return;

		isUnloading = true;
		try
		{
			List<QueuedUnload> queue = new List<QueuedUnload>(m_UnloadQueue);
			m_UnloadQueue.Clear();
			foreach (QueuedUnload queued in queue)
			{
				if (queued.assetBundle != null)
					queued.assetBundle.Unload(queued.unloadAllLoadedObjects);
			}
		}
		finally
		{
			isUnloading = false;
		}
	}

	private void Finish(Action<bool, string, AssetBundle, object> callback, bool success, string errMsg, AssetBundle assetBundle, object param)
	{
		if (callback != null)
			callback(success, errMsg, assetBundle, param);
	}

	private AssetBundle TakeBackQueued(string assetBundleName)
	{
		QueuedUnload queued = m_UnloadQueue.FirstOrDefault(q => q.bundleName == assetBundleName);
		if (queued == null)
			return null;

		m_UnloadQueue.Remove(queued);
		return queued.assetBundle;
	}

	/// <summary>
	/// Keeps the bundle by name and indexes its assets by path.
	/// </summary>
	private void RegisterAssetBundle(string assetBundleName, AssetBundle assetBundle)
	{
		AssetBundle old;
		if (m_Bundles.TryGetValue(assetBundleName, out old) && old != assetBundle)
		{
			ForgetAssetBundle(old);
		}
		m_Bundles[assetBundleName] = assetBundle;

		foreach (string assetName in assetBundle.GetAllAssetNames())
		{
			ResourceEntry entry = new ResourceEntry();
			entry.bundleName = assetBundleName;
			entry.extension = Path.GetExtension(assetName);
			m_Resources[ResourceKey(assetName.Substring(0, assetName.Length - entry.extension.Length))] = entry;
		}
	}

	/// <summary>
	/// Drops the bundle and its index entries; returns the name it was kept under, or null.
	/// </summary>
	private string ForgetAssetBundle(AssetBundle assetBundle)
	{
		string bundleName = null;
		foreach (KeyValuePair<string, AssetBundle> pair in m_Bundles)
		{
			if (pair.Value == assetBundle)
			{
				bundleName = pair.Key;
				break;
			}
		}
		if (bundleName == null)
			return null;

		m_Bundles.Remove(bundleName);
		List<string> keys = m_Resources.Where(pair => pair.Value.bundleName == bundleName).Select(pair => pair.Key).ToList();
		foreach (string key in keys)
		{
			m_Resources.Remove(key);
		}
		return bundleName;
	}

	private ResourceEntry FindResource(string path)
	{
		if (string.IsNullOrEmpty(path))
			return null;

		ResourceEntry entry;
		if (m_Resources.TryGetValue(ResourceKey(path), out entry) && GetAssetBundleByName(entry.bundleName) != null)
			return entry;
		return null;
	}

	private static string ResourceKey(string path)
	{
		return path.Replace('\\', '/').ToLowerInvariant();
	}

	private static string CombineURL(string baseURL, string assetBundleName)
	{
		return baseURL.EndsWith("/") ? baseURL + assetBundleName : baseURL + "/" + assetBundleName;
	}
}
