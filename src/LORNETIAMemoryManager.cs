/*
 * Frees unused assets on request or on a memory-warning message. It waits until the resource
 * manager has no loads in progress, unloads queued asset bundles when bundles are in use, then
 * runs Resources.UnloadUnusedAssets and a garbage collection. The busy flag keeps runs from
 * overlapping.
 */
using System;
using System.Collections;
using UnityEngine;

public class LORNETIAMemoryManager : LORNETIASingleton<LORNETIAMemoryManager>
{
    public bool busy
    {
        get;
        private set;
    }

    void Start()
    {
        gameObject.name = "LORNETIAMemoryManager";
    }

    /// <summary>
    /// Skips the request while a run is in progress instead of queuing it.
    /// </summary>
    void applicationDidReceiveMemoryWarning(string msg)
    {
        if (!this.busy)
        {
            StartCoroutine(this.UnloadUnusedAssetsCoroutine(string.Empty));
        }
    }

    public IEnumerator UnloadUnusedAssetsCoroutine(string log = "")
    {
        if (log == string.Empty)
        {
            log = "Resources.Unload triggered from LORNETIAMemoryManager";
        }
        else
        {
            log = "Resources.Unload triggered from " + log;
        }

        // A second call while busy ends at once.
        if (this.busy)
        {
            yield break;
        }

        this.busy = true;

        while (LORNETIASingleton<LORNETIAResourceManager>.HasInstance && LORNETIAResourceManager.Instance.currentlyLoadingCount > 0)
        {
            yield return null;
        }
        
        if (LORNETIAResourceManager.Instance.IsUsingAssetBundles())
        {
            LORNETIAAssetBundleManager.Instance.UnloadQueuedAssetBundles();
        }
        AsyncOperation ao = Resources.UnloadUnusedAssets();

        // The unload is awaited only when it returns an operation; the collection runs after it.
        if (ao != null)
        {
            yield return ao;
        }

        GC.Collect();

        this.busy = false;
    }
}
