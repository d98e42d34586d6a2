/*
 * Loads Facebook user portraits by ID from the Graph picture URL and keeps up to 100 of them in a
 * most-recently-used list. LoadPortrait answers from the cache when it can. Otherwise it starts
 * LoadPortraitCoroutine, which waits until fewer than three downloads are running, downloads
 * through KFFWWWManager, caches the texture and reports the texture or an error. A cache hit moves
 * the entry to the front, and inserts trim from the back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LORNETIAFacebookPortraitManager : LORNETIASingleton<LORNETIAFacebookPortraitManager>
{
    private class LoadPortraitInfo
    {
        public string url;

        public string facebookUserID;

        public System.Action<Texture2D, string> callback;
    }

    private class PortraitCacheItem
    {
        public string facebookUserID;

        public Texture2D portrait;
    }

    private const int MAX_CONCURRENT_LOADS = 3;

    private const int PORTRAIT_CACHE_SIZE = 100;

    private int loadCount;

    private List<PortraitCacheItem> portraitCache = new List<PortraitCacheItem>();

    /// <summary>
    /// A null or empty ID calls back with (null, null).
    /// </summary>
    public void LoadPortrait(string facebookUserID, System.Action<Texture2D, string> callback, bool unloadOldestPortraitIfNecessary = false)
    {
        if (facebookUserID == null || facebookUserID.Length <= 0)
        {
            if (callback != null)
            {
                callback(null, null);
            }
        }
        else if (portraitCache.Count >= 100 && !unloadOldestPortraitIfNecessary && GetCachedPortrait(facebookUserID) == null)
        {
            if (callback != null)
            {
                callback(null, "portrait cache is full");
            }
        }
        else
        {
            Texture2D cachedPortrait = GetCachedPortrait(facebookUserID);
            if (cachedPortrait != null)
            {
                if (callback != null)
                {
                    callback(cachedPortrait, null);
                }
            }
            else
            {
                LoadPortraitInfo info = new LoadPortraitInfo
                {
                    url = "https://graph.facebook.com/" + facebookUserID + "/picture?type=large",
                    facebookUserID = facebookUserID,
                    callback = callback
                };
                // Started by name so that CancelLoad can stop every pending and running load with
                // one StopCoroutine call.
                StartCoroutine("LoadPortraitCoroutine", info);
            }
        }
    }

    private IEnumerator LoadPortraitCoroutine(LoadPortraitInfo info)
    {
        // Each waiting coroutine rechecks once per frame, so at most three downloads run at the
        // same time.
        while (loadCount >= 3)
        {
            yield return null;
        }
        loadCount++;
        KFFWWWManager.WWWInfo info2 = LORNETIASingleton<KFFWWWManager>.Instance.newWWW(info.url);
        yield return LORNETIASingleton<KFFWWWManager>.Instance.StartCoroutine(LORNETIASingleton<KFFWWWManager>.Instance.WaitForWWWCoroutine(info2));
        WWW www = info2.www;
        // A missing WWW object is reported as "timeout".
        if (www == null)
        {
            if (info.callback != null)
            {
                info.callback(null, "timeout");
            }
        }
        else if (www.error != null)
        {
            if (info.callback != null)
            {
                info.callback(null, www.error);
            }
        }
        else
        {
            Texture2D texture = www.texture;
            if (texture != null)
            {
                CachePortrait(info.facebookUserID, texture);
            }
            if (info.callback != null)
            {
                info.callback(texture, null);
            }
        }
        // Reached on every path that completes. Stopped coroutines never get here, which is why
        // CancelLoad resets the count to 0.
        loadCount--;
    }

    /// <summary>
    /// Stops all queued and running loads; their callbacks never fire.
    /// </summary>
    public void CancelLoad()
    {
        StopCoroutine("LoadPortraitCoroutine");
        loadCount = 0;
    }

    private void CachePortrait(string facebookUserID, Texture2D portrait)
    {
        // The lookup has already moved this user's entry to index 0, so index 0 is the entry being
        // replaced.
        if (GetCachedPortrait(facebookUserID) != null)
        {
            portraitCache[0].portrait = portrait;
            return;
        }
        PortraitCacheItem obj = new PortraitCacheItem
        {
            facebookUserID = facebookUserID,
            portrait = portrait
        };
        portraitCache.Insert(0, obj);
        // For example, 101 entries drop index 100, the least recently used.
        if (portraitCache.Count > 100)
        {
            portraitCache.RemoveRange(100, portraitCache.Count - 100);
        }
    }

    private Texture2D GetCachedPortrait(string facebookUserID)
    {
        // Changing the list inside the loop does not break the iteration, because the method
        // returns right after the change.
        foreach (PortraitCacheItem item in portraitCache)
        {
            if (item.facebookUserID == facebookUserID)
            {
                portraitCache.Remove(item);
                portraitCache.Insert(0, item);
                return item.portrait;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys every cached texture, so any texture already handed to a caller becomes a destroyed
    /// object.
    /// </summary>
    public void ClearPortraitCache()
    {
        foreach (PortraitCacheItem item in portraitCache)
        {
            if (item.portrait != null)
            {
                Object.Destroy(item.portrait);
            }
        }
        portraitCache.Clear();
    }
}
