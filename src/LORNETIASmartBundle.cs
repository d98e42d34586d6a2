/*
 * Downloads asset bundles listed in a JSON super manifest into a local cache folder and loads
 * them. Init reads the build number and base URL from the streaming-assets settings, then keeps
 * fetching the manifest until it parses, showing a retry dialog after each failure. Every other
 * lookup dereferences m_SuperManifest, so Init must finish first (see IsReady). Stages expand to
 * batches and batches to bundles. LoadRequest fetches each bundle: EnsureFileIsInCache resumes
 * partial files over HTTP on a worker thread, then AssetBundle.LoadFromFileAsync opens the file.
 * Cache files are named by each bundle's m_MD5Hash, which must resolve to a direct child of the
 * cache folder.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class LORNETIASmartBundle : MonoBehaviour
{
	/// <summary>
	/// Created lazily on first access, on its own GameObject that survives scene loads.
	/// </summary>
	public static LORNETIASmartBundle Instance
	{
		get {
			if (null == m_Instance)
			{
				GameObject oGO = new GameObject("LORNETIASmartBundle");
				DontDestroyOnLoad(oGO);
				m_Instance = oGO.AddComponent<LORNETIASmartBundle>();
			}
			
			return m_Instance;
		}
	}
	
	private void Awake()
	{
		if ((m_Instance == null) || (m_Instance != this)) 
		{
			m_Instance = this;
		}
		else
		{
			Destroy(this);
		}
	}
	
	public bool IsReady()
	{
		return (null != m_SuperManifest);
	}

	/// <summary>
	/// The result is cached in m_SmartBundleCapable (-1 not yet read, 0 no, 1 yes), so the settings
	/// file is parsed only once; capable means sb_build_number is a non-empty string.
	/// </summary>
	public static bool SmartBundleCapable()
	{
		if (m_SmartBundleCapable < 0)
		{
			string sJSON = string.Empty;
			string sJSONPath = TFUtils.GetStreamingAssetsFile("asset_bundle_settings.json");
			// Paths with a URL scheme cannot be read with File, so they go through
			// SQSettings.getJsonPath instead.
			if (sJSONPath.Contains("://"))
			{
				sJSON = SQSettings.getJsonPath(sJSONPath);
			}
			else
			{
				sJSON = File.ReadAllText(sJSONPath);
			}
			var oGlobals = Json.Deserialize(sJSON) as Dictionary<string, object>;

			string sBuildNumber = null;
			object oBuildObj = null;
			if (oGlobals.TryGetValue("sb_build_number", out oBuildObj))
			{
				sBuildNumber = oBuildObj as string;
			}

			m_SmartBundleCapable	= (string.IsNullOrEmpty(sBuildNumber)) ? 0 : 1;
		}
		return (m_SmartBundleCapable != 0);
	}
	
	/// <summary>
	/// Returns the build number to use, or empty when smart bundles are off; sBaseURL is set from
	/// sb_url only when the result is non-empty.
	/// </summary>
	private string GetSmartBundleBuildNumber(out string sBaseURL)
	{
		sBaseURL = null;

		string sJSON = string.Empty;
		string sJSONPath = TFUtils.GetStreamingAssetsFile("asset_bundle_settings.json");
		if (sJSONPath.Contains("://"))
		{
			sJSON = SQSettings.getJsonPath(sJSONPath);
		}
		else
		{
			sJSON = File.ReadAllText(sJSONPath);
		}

		var oGlobals = Json.Deserialize(sJSON) as Dictionary<string, object>;
		
		string sBuildNumber = null;
		object oBuildObj = null;
		if (oGlobals.TryGetValue("sb_build_number", out oBuildObj))
		{
			sBuildNumber = oBuildObj as string;
		}
		
		if (sBuildNumber == null)
		{
			sBuildNumber = string.Empty;
		}

		// If the sb_build_number has changed in asset_bundle_settings.json, then that indicates we have overwritten the APK.
		string sCachedBuildNumber = PlayerPrefs.GetString("sb_build_number", string.Empty);
		if (sCachedBuildNumber != sBuildNumber)
		{
			PlayerPrefs.SetString	("sb_build_number", sBuildNumber);
			// A new non-empty build number re-enables smart bundles and an empty one disables
			// them; a missing flag also counts as disabled.
			PlayerPrefs.SetInt		("SmartBundleDisabled", (string.IsNullOrEmpty(sBuildNumber)) ? 1 : 0);
			PlayerPrefs.Save		();
		}

		// server-side kill switch (i.e. an update happened and we wish to force-download assetbundles everywhere)
		if (PlayerPrefs.GetInt("SmartBundleDisabled", 1) != 0)
		{
			sBuildNumber = string.Empty;
		}
		
		if (!string.IsNullOrEmpty(sBuildNumber))
		{
			sBaseURL = oGlobals["sb_url"] as string;
		}
		
		return sBuildNumber;
	}

	public IEnumerator Init()
	{
		string sBaseURL;
		string sBuildNumber = GetSmartBundleBuildNumber(out sBaseURL);
		if (!string.IsNullOrEmpty(sBuildNumber) || !string.IsNullOrEmpty(sBaseURL))
		{
			// Both the manifest URL and every bundle URL are built from this platform folder,
			// stored in m_BasePlatformURL.
			sBaseURL += "Android/FINAL/";
		
			// Wait if another coroutine is loading the super manifest
			while (m_LoadingSuperManifest)
			{
				yield return null;
			}
			// The flag serialises concurrent Init calls: a second caller waits above and, once the
			// first has set m_SuperManifest, skips the fetch loop.
			m_LoadingSuperManifest = true;
		
			m_BasePlatformURL = sBaseURL;
			while (m_SuperManifest == null)
			{
				// For example, build 512 on a low-end device requests
				// {base}Android/FINAL/512_supermanifest_lowrez.json.
				string sURLManifest = string.Format("{0}{1}_supermanifest{2}.json", m_BasePlatformURL, sBuildNumber, KFFLODManager.IsLowEndDevice() ? "_lowrez" : "_hirez");
				KFFWWWManager.WWWInfo wwwInfoManifest = LORNETIASingleton<KFFWWWManager>.Instance.newWWW(sURLManifest);
				yield return LORNETIASingleton<KFFWWWManager>.Instance.StartCoroutine(LORNETIASingleton<KFFWWWManager>.Instance.WaitForWWWCoroutine(wwwInfoManifest));
				
				WWW oManifestWWW = wwwInfoManifest.www;
				// The text is read before disposal; a timed-out request has www null, which yields
				// null JSON and leads to the retry dialog.
				string sJSON = (wwwInfoManifest.www != null && wwwInfoManifest.www.error == null) ? wwwInfoManifest.www.text : null;
				
				if (oManifestWWW != null)
				{
					wwwInfoManifest.www = null;
					oManifestWWW.Dispose();
				}
				
				if (!string.IsNullOrEmpty(sJSON))
				{
					try
					{
						m_SuperManifest = JSONSerializer.Deserialize(typeof(SuperManifest), sJSON) as SuperManifest;
					}
					catch (Exception)
					{
					}
				}
				
				// Any fetch or parse failure waits for the player to press Retry, then the loop
				// requests the manifest again.
				if (m_SuperManifest == null)
				{
					yield return StartCoroutine(DisplayDownloadErrorAndWaitForRetry(null, "Manifest"));
				}
			} //while (m_SuperManifest == null)
			m_LoadingSuperManifest = false;
		}
	}
	
	/// <summary>
	/// Shows an error popup whose body is the localized sBodyTextKey text, or the generic error
	/// text when null, followed by sTitleMarker. It completes only after Retry is pressed and
	/// SimplePopupController reports no popup showing, so the caller's retry starts with the screen
	/// clear.
	/// </summary>
	private IEnumerator DisplayDownloadErrorAndWaitForRetry(string sBodyTextKey, string sTitleMarker)
	{
		bool bWaitForUI	= true;
		
		string sBodyText = LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY");
		if (sBodyTextKey != null)
		{
			sBodyText = LORNETIALocalization.Get(sBodyTextKey);
		}
		
		LORNETIASingleton<WPAssetBundleDownloader>.Instance.ShowMessage
		(
			LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"), sBodyText + "\n\n" + sTitleMarker, () => 
			{
				bWaitForUI = false;
			}, 
			LORNETIALocalization.Get("!!Btn_Retry")
		);
		
		while (bWaitForUI)
		{
			yield return null;
		}
		
		while (Singleton<SimplePopupController>.HasInstance && Singleton<SimplePopupController>.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.NONE)
		{
			yield return null;
		}
	}
	
	public void LoadStage(string sStageName, Action<bool> oOnComplete, Action<string, float> oProgressCallback)
	{
		StartCoroutine(LoadStageEnumerator(sStageName, oOnComplete, oProgressCallback));
	}
	
	/// <summary>
	/// Progress is reported in bytes across the whole stage; a failed batch ends the stage with
	/// false, and later batches are not attempted.
	/// </summary>
	private IEnumerator LoadStageEnumerator(string sStageName, Action<bool> oOnComplete, Action<string, float> oProgressCallback)
	{ 
		List<string> oBatchList;
		
		if (!m_SuperManifest.m_DownloadStages.TryGetValue(sStageName, out oBatchList))
		{
			oOnComplete(false);
			yield break;
		}
		
		uint nTotalToDownload = 0u;
		for (int i = 0; i < oBatchList.Count; ++i)
		{
			nTotalToDownload += BatchSizeInBytes(oBatchList[i]);
		}
		
		uint nAccumulator = 0u;
		
		// The stage total is fixed in the format string; each callback fills in only the amount
		// downloaded so far.
		string sFmtStr = LORNETIALocalization.Get("!!DOWNLOADING") + "\n{0}/" + ToMB(nTotalToDownload) + "MB";
		
		for (int i = 0; i < oBatchList.Count; ++i)
		{
			SuperManifest.BatchInfo	oBatchInfo	= m_SuperManifest.m_Batches[oBatchList[i]];
			bool bDownloadSucceeded				= false;
			uint nBytesToDownload				= 0;
			
			yield return StartCoroutine(LoadBatch(
				oBatchInfo,
				(bool bSuccess) => { bDownloadSucceeded = bSuccess; },
				(float nProgress, uint nTotal) =>
				{
					nBytesToDownload = nTotal;
					
					// nProgress is the fraction of the current batch and nTotal its size. With 30
					// MB from earlier batches, a 20 MB batch at 0.5 gives 40 MB; against a 100 MB
					// stage total, the combined progress is 0.4.
					uint	nMBSoFar 		= nAccumulator + (uint)((float)nProgress * (float)nBytesToDownload);
					float	nCombinedProgress	= (float)nMBSoFar / (float)nTotalToDownload;
					string	sMessage		= string.Format(sFmtStr, ToMB(nMBSoFar));
					oProgressCallback(sMessage, nCombinedProgress);
				}
			));
			
			if (!bDownloadSucceeded)
			{
				oOnComplete(false);
				yield break;
			}
			
			// nBytesToDownload is learned only from the progress callback, so a batch that never
			// reports progress adds nothing here.
			nAccumulator += nBytesToDownload;
		}
		
		oOnComplete(true);
	}
	
	private string ToMB(uint bytes)
	{
		// Integer division truncates: 1,572,864 bytes (1.5 MB) shows as 1.
		return (bytes / (1024u * 1024u)).ToString();
	}
	
	
	/// <summary>
	/// Sums the manifest sizes of the batch's bundles; a batch or bundle name missing from the
	/// manifest throws KeyNotFoundException.
	/// </summary>
	private uint BatchSizeInBytes(string sBatchName)
	{
		uint nTotalInBytes					= 0u;
		SuperManifest.BatchInfo	oBatchInfo	= m_SuperManifest.m_Batches[sBatchName];
		
		for (int i = 0; i < oBatchInfo.m_AssetBundles.Count; ++i)
		{
			string sFriendlyName			= oBatchInfo.m_AssetBundles[i];
			SuperManifest.ABDesc oABDesc	= m_SuperManifest.m_ABDesciptions[sFriendlyName];
			nTotalInBytes					+= oABDesc.m_SizeBytes;
		}
		return nTotalInBytes;
	}
	
	/// <summary>
	/// Loads each bundle in order through LoadBundle without an oOnComplete, so every bundle goes
	/// to LORNETIAAssetBundleManager's cache; bundle progress is rescaled to batch progress.
	/// </summary>
	private IEnumerator LoadBatch(SuperManifest.BatchInfo oBatchInfo, Action<bool> oOnComplete, Action<float, uint> oProgressCallback)
	{
		uint nTotalToDownload 		= BatchSizeInBytes(oBatchInfo.m_Name);
		uint nAccumulator			= 0u;
		
		for (int i = 0; i < oBatchInfo.m_AssetBundles.Count; ++i)
		{
			string sAssetBundleFriendlyName = oBatchInfo.m_AssetBundles[i];
			
			uint nBundleSizeInBytes = 0u;
			
			// Report what % of every downloaded asset bundle
			yield return LoadBundle(sAssetBundleFriendlyName, 
			                        (float nProgress, uint nSizeInBytes) => 
			                        {
										// Worked example: a 4 MB bundle at 0.25, after 6 MB of
										// earlier bundles in a 20 MB batch, gives (6 + 1) / 20 =
										// 0.35.
										float nDownloaded	= (float)(uint)((float)(nSizeInBytes) * nProgress);
										float nBatchProgress= (float)((float)(nAccumulator) + nDownloaded) / (float)nTotalToDownload;
										oProgressCallback(nBatchProgress, nTotalToDownload);
										
										// The size is captured here because LoadBundle makes a
										// final 1f callback with the size before it finishes.
										nBundleSizeInBytes = nSizeInBytes;
								   });

			// Remember how big the bundle was, so that we can report it when the bundle finishes downloading
			nAccumulator += nBundleSizeInBytes;
		}
		
		// Batch completed
		oOnComplete(true);
		yield break;
	}

	/// <summary>
	/// Returns false at once for a name not in the manifest; otherwise starts the load and delivers
	/// the bundle through oOnComplete.
	/// </summary>
	public bool LoadAssetBundle(string sAssetBundleFriendlyName, Action<float, uint> oProgressCallback, Action<AssetBundle> oOnComplete)
	{
		if (!m_SuperManifest.m_ABDesciptions.ContainsKey(sAssetBundleFriendlyName))
		{
			return false;
		}

		StartCoroutine(LoadBundle(sAssetBundleFriendlyName, oProgressCallback, oOnComplete));
		return true;
	}
	
	/// <summary>
	/// Retries until a cache path exists and until a bundle loads, showing the retry dialog after
	/// each failure. It ends early only when the manifest hash is not a valid file name in the
	/// cache folder.
	/// </summary>
	private IEnumerator LoadBundle(string sAssetBundleFriendlyName, Action<float, uint> oProgressCallback, Action<AssetBundle> oOnComplete = null)
	{
		string sAssetBundleFilename = string.Empty;

		// Get the local path & verify free space
		string sCachePath;
		while (true)
		{
			sCachePath = GetCachePath();
			if (!string.IsNullOrEmpty(sCachePath))
			{
				break;
			}
			yield return StartCoroutine(DisplayDownloadErrorAndWaitForRetry("!!ERROR_LOADING_ASSETS_BODY_NO_SPACE", string.Empty));
		}

		SuperManifest.ABDesc oABDesc = m_SuperManifest.m_ABDesciptions[sAssetBundleFriendlyName];
		sAssetBundleFilename = oABDesc.m_MD5Hash;
		// Rejects hashes that would resolve outside the cache folder or into a subfolder; the
		// caller then gets null.
		if (!IsFileInFolder(sCachePath, sAssetBundleFilename))
		{
			if (oOnComplete != null)
			{
				oOnComplete(null);
			}
			yield break;
		}
		AssetBundle oBundle = null;
		// Keep downloading until we get a good archive
		while (null == oBundle)
		{
			LoadRequest oRequest = new LoadRequest();
			yield return StartCoroutine(oRequest.Start(sCachePath + sAssetBundleFilename, m_BasePlatformURL + sAssetBundleFilename, oABDesc.m_SizeBytes, (float nProgress) => 
			{
				oProgressCallback(nProgress, oABDesc.m_SizeBytes);
			}));

			if (!string.IsNullOrEmpty(oRequest.m_Error))
			{
				string sBodyTextKey = null;
				if (oRequest.HadDiskFullError())
				{
					sBodyTextKey = "!!ERROR_LOADING_ASSETS_BODY_NO_SPACE";
				}

				yield return StartCoroutine(DisplayDownloadErrorAndWaitForRetry(sBodyTextKey, string.Empty));
			} else {
				oBundle = oRequest.m_AssetBundle;
			}
		}
		
		// With a completion callback the bundle is handed over; without one it is stored through
		// CacheAssetBundle, which LoadBatch relies on.
		if (oOnComplete != null)
		{
			oProgressCallback(1f, oABDesc.m_SizeBytes);
			oOnComplete(oBundle);
		}
		else
		{
			yield return LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.CacheAssetBundle(oBundle, sAssetBundleFriendlyName);
			if (oProgressCallback != null)
			{
				oProgressCallback(1f, oABDesc.m_SizeBytes);
			}
		}
	}

	/// <summary>
	/// Returns empty when the temporary cache path is unavailable, which callers treat as out of
	/// space; otherwise the path ends in a slash, so a file name can be appended directly.
	/// </summary>
	static string GetCachePath()
	{
		// Create directory if it doesn't exist
		if (string.IsNullOrEmpty(m_CachePath))
		{
			if (string.IsNullOrEmpty(Application.temporaryCachePath))
			{
				return string.Empty;
			}

			m_CachePath = Application.temporaryCachePath + "/SBCache/";
			Directory.CreateDirectory(m_CachePath);
		}

		return m_CachePath;
	}

	/// <summary>
	/// True only for a name that resolves to a direct child of sFolder. With a folder ending in
	/// /SBCache/, abc passes, ../abc fails the prefix test, and sub/abc fails the directory
	/// comparison; invalid path characters throw and return false.
	/// </summary>
	private static bool IsFileInFolder(string sFolder, string sFileName)
	{
		if (string.IsNullOrEmpty(sFileName))
		{
			return false;
		}
		try
		{
			string sBase = Path.GetFullPath(sFolder);
			string sFull = Path.GetFullPath(sFolder + sFileName);
			return sFull.Length > sBase.Length && sFull.StartsWith(sBase, StringComparison.Ordinal)
				&& string.Equals(Path.GetDirectoryName(sFull), Path.GetDirectoryName(sBase), StringComparison.Ordinal);
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static void CleanCache()
	{
		string sPath = GetCachePath();
		if (!string.IsNullOrEmpty(sPath))
		{
			Directory.Delete(sPath, true);
		}
		// Reset so the next GetCachePath rebuilds and recreates the folder.
		m_CachePath = null;
	}
	
	/// <summary>
	/// A single attempt with no retry dialogs: errors come back as a string with a null bundle, and
	/// the bundle is never passed to the bundle manager's cache.
	/// </summary>
	public IEnumerator LoadFromCacheOrDownload(string sAssetBundleFriendlyName, Action<string, AssetBundle> oOnComplete)
	{
		SuperManifest.ABDesc oABDesc;
		// Find the AB .. erm, should always find the AB, but who knows really?
		if (!m_SuperManifest.m_ABDesciptions.TryGetValue(sAssetBundleFriendlyName, out oABDesc))
		{
			oOnComplete("Not in manifest", null);
			yield break;
		}

		// Get the local cache path
		string sCachePath = GetCachePath();
		if (string.IsNullOrEmpty(sCachePath))
		{
			oOnComplete("Disk full", null);
			yield break;
		}
		string sAssetBundleFilename = oABDesc.m_MD5Hash;
		if (!IsFileInFolder(sCachePath, sAssetBundleFilename))
		{
			oOnComplete("Invalid file name", null);
			yield break;
		}
		// The count and the shared progress feed IsBusyLoadingBatch; with overlapping downloads,
		// the progress is whichever one reported last.
		++m_PendingDownloadCount;
		LoadRequest oRequest = new LoadRequest();
		yield return StartCoroutine(oRequest.Start(GetCachePath() + sAssetBundleFilename, m_BasePlatformURL + sAssetBundleFilename, oABDesc.m_SizeBytes, (float nProgress) => 
		{
			m_PendingDownloadProgress = nProgress;
		}));
		--m_PendingDownloadCount;

		if (!string.IsNullOrEmpty(oRequest.m_Error))
		{
			oOnComplete(oRequest.m_Error, null);
		} else {
			oOnComplete(null, oRequest.m_AssetBundle);
		}
	}

	/// <summary>
	/// A stage counts as cached only if every bundle file exists and its length matches the
	/// manifest size exactly; a missing file reads as 0 bytes.
	/// </summary>
	public bool StageIsCached(string sStageName)
	{
		List<string> oBatchList;
		
		if (!m_SuperManifest.m_DownloadStages.TryGetValue(sStageName, out oBatchList))
		{
			return false;
		}

		for (int i = 0; i < oBatchList.Count; ++i)
		{
			string sBatchName = oBatchList[i];
			SuperManifest.BatchInfo	oBatchInfo	= m_SuperManifest.m_Batches[sBatchName];
			
			for (int j = 0; j < oBatchInfo.m_AssetBundles.Count; ++j)
			{
				string sAssetBundleFriendlyName = oBatchInfo.m_AssetBundles[j];
				SuperManifest.ABDesc oABDesc	= m_SuperManifest.m_ABDesciptions[sAssetBundleFriendlyName];
				string sAssetBundleFilename 	= oABDesc.m_MD5Hash;
				if (!IsFileInFolder(LORNETIASmartBundle.GetCachePath(), sAssetBundleFilename))
				{
					return false;
				}
				
				// Check size
				string sLocalPath	= LORNETIASmartBundle.GetCachePath() + sAssetBundleFilename;
				uint nCurrFileSize	= (uint)(File.Exists(sLocalPath) ? new FileInfo(sLocalPath).Length : 0);
				if (nCurrFileSize != oABDesc.m_SizeBytes)
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	public bool IsBusyLoadingBatch(out float nBatchProgress)
	{
		if (m_PendingDownloadCount > 0)
		{
			nBatchProgress = m_PendingDownloadProgress;
			return true;
		}
		else
		{
			nBatchProgress = 0f;
			return false;
		}
	}
	
	/// <summary>
	/// Resumes a partial file with an HTTP Range request on a worker thread while the coroutine
	/// polls each frame. The thread writes nCurrFileSize, sError and bDone, which the coroutine
	/// reads. A file already at the expected size is not downloaded and completes with no error.
	/// </summary>
	public static IEnumerator EnsureFileIsInCache(string sLocalPath, string sURL, uint nSizeBytes, Action<float> oOnProgress, Action<string, int> oOnComplete)
	{
		string sError		= null;
		int nExceptionErrorCode = 0;
		uint nCurrFileSize	= (uint)(File.Exists(sLocalPath) ? new FileInfo(sLocalPath).Length : 0);
		if (nCurrFileSize > nSizeBytes)
		{
			// A file larger than expected cannot be a partial copy of this one, so the download
			// restarts and FileMode.Create below overwrites it.
			nCurrFileSize = 0u;
		}
		if (nCurrFileSize != nSizeBytes)
		{
			byte[] oBuffer = new byte[8 * 1024];

			bool bDone = false;
			new System.Threading.Thread(() => {
				Stream oInput = null;
				Stream oOutput = null;
				System.Net.WebResponse oResponse = null;

				try
				{
					System.Net.HttpWebRequest oRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sURL);
					if (oRequest != null)
					{
						oRequest.Timeout = 30 * 1000;
						// For example, a 10,000-byte bundle with 3,000 bytes on disk requests
						// bytes 3000 to 9999 and appends them.
						oRequest.AddRange((int)nCurrFileSize, (int)nSizeBytes - 1);
						oResponse = oRequest.GetResponse();
						if (oResponse != null)
						{
							oInput = oResponse.GetResponseStream();
							oOutput = new FileStream(sLocalPath, 
								(nCurrFileSize <= 0u) ? FileMode.Create : FileMode.Append, 
								FileAccess.Write, 
								FileShare.ReadWrite
							);
							int nFlushBytes = 0;
							int nBytesCopied;
							while ((nBytesCopied = oInput.Read(oBuffer, 0, oBuffer.Length)) > 0)
							{
								oOutput.Write(oBuffer, 0, nBytesCopied);
								nCurrFileSize += (uint)nBytesCopied;
								nFlushBytes += nBytesCopied;
								// Flushes every 512 KiB, so an interrupted run leaves most of the
								// data on disk for the next resume.
								if (nFlushBytes >= 512 * 1024)
								{
									nFlushBytes = 0;
									oOutput.Flush();
								}
							}
						}
					}
				}
				catch (IOException e)
				{
					sError = e.Message;
					// Only the low 16 bits of the HRESULT are kept; LoadRequest.HadDiskFullError
					// compares against them.
					int hr = System.Runtime.InteropServices.Marshal.GetHRForException(e) & 0xFFFF;
					nExceptionErrorCode = hr;
				}
				catch (Exception e)
				{
					sError = e.Message;
				}
				finally
				{
					bDone = true;
					if (oResponse != null) { oResponse.Close(); }
					if (oInput != null) { oInput.Close(); }
					if (oOutput != null) { oOutput.Close(); }
				}
			}).Start();
			
			while (!bDone)
			{
				float nProgress	= (float)(nCurrFileSize) / (float)(nSizeBytes);
				oOnProgress(nProgress);
				
				yield return null;
			}

			// Report 100% if completed ok
			if (string.IsNullOrEmpty(sError))
			{
				// The last poll may have seen a partial count, so success is reported as exactly
				// 1.
				oOnProgress(1f);
			}
		}
		
		oOnComplete(sError, nExceptionErrorCode);
	}

	private static int m_SmartBundleCapable = -1;
	
	private static LORNETIASmartBundle	m_Instance = null;

	private static string			m_CachePath = string.Empty;

	private string					m_BasePlatformURL;
	private SuperManifest			m_SuperManifest;
	private bool					m_LoadingSuperManifest = false;
	
	private int						m_PendingDownloadCount = 0;
	private float					m_PendingDownloadProgress = 0f;
}

// Keeps track of a pending load, which can have an error code without an error.
public class LoadRequest
{
	public AssetBundle m_AssetBundle;
	public string m_Error;
	public int m_ErrorCode;

	public bool HadDiskFullError()
	{
		// ERRORNO.txt indicates these are the ERRORNO responses for ANDROID and IOS out-of-space conditions
		// The 0x0000FFFF HRESULT mask gleaned from
		// http://stackoverflow.com/questions/17412501/get-character-specific-error-code-while-inserting-data
		return m_ErrorCode == 39 || m_ErrorCode == 112;
	}

	/// <summary>
	/// The error and its code come from EnsureFileIsInCache; the bundle is opened only when there
	/// is no error, so m_AssetBundle stays null on failure.
	/// </summary>
	public IEnumerator Start(string sLocalPath, string sURL, uint nSizeBytes, Action<float> oOnProgress)
	{
		// Transparently write true progress to a local variable
		float nProgress = 0f;
		Action<float> oLocalOnProgress = (float _nProgress) => 
		{
			nProgress = _nProgress;
			oOnProgress(nProgress);
		};

		yield return LORNETIASmartBundle.EnsureFileIsInCache(sLocalPath, sURL, nSizeBytes, oLocalOnProgress, (string sError, int nErrorCode) =>
		{
			m_Error = sError;
			m_ErrorCode = nErrorCode;
		});
		
		if (string.IsNullOrEmpty(m_Error))
		{
			// Create bundle asynchronously (this can lag for large assetbundles)
			AssetBundleCreateRequest oCreateRequest = AssetBundle.LoadFromFileAsync(sLocalPath);
			while (!oCreateRequest.isDone)
			{
				// nProgress stays 0 only when nothing was downloaded because the file was already
				// complete. Only then is bundle-loading progress forwarded, so a finished
				// download's 1 is not replaced by a smaller value.
				if (nProgress == 0f)
				{
					oOnProgress(oCreateRequest.progress);
				}
				yield return null;
			}
			
			m_AssetBundle = oCreateRequest.assetBundle;
		}
	}
}
