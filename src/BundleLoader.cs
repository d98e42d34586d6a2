/*
 * Downloads asset bundles from URLs, optionally through Unity's cache, and tracks each download as
 * a Task that the loader component polls every frame. Load queues a Task in tasks. Update advances
 * each Task and raises a progress event whenever its progress value changes. When a Task finishes,
 * Update fires one last progress event and then the complete event, and moves the Task to
 * completed. After a download without error, the Task opens the bundle, records every asset name
 * and loads each asset ending in .prefab as a GameObject.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[System.Serializable]
public class BundleLoaderCompleteCallback : UnityEvent<BundleLoader.Task> { }

[System.Serializable]
public class BundleLoaderProgressCallback : UnityEvent<BundleLoader.Task> { }

public class BundleLoader : MonoBehaviour
{
    /// <summary>
    /// Holds one download's state. Progress stays below 1 until the request is done, and assets and
    /// prefabs are filled only after a download without error.
    /// </summary>
    [System.Serializable]
    public class Task
    {
        public string url;
        public AssetBundle bundle;
        public List<GameObject> prefabs;
        public string[] assets;
        public bool completed;
        public bool hasError;
        public string errorMessage;
        public float progress;
        public bool cached;
        
        /// <summary>
        /// The request is created in the constructor, so the download begins as soon as a Task is
        /// built.
        /// </summary>
        WWW m_loader;

        /// <summary>
        /// Update sets this when progress changed this frame, and the loader reads it to decide
        /// whether to raise a progress event.
        /// </summary>
        internal bool m_has_progress;

        public Task(string p_url, bool p_use_cache = true)
        {
            // The cache is used only when Unity's caching is enabled and the caller asked for it.
            cached = (Caching.enabled && p_use_cache);

            progress = 0;
            completed = false;
            url = p_url;

            assets = new string[] { };
            prefabs = new List<GameObject>();

            // Every URL is requested with cache version 0.
            if (cached) m_loader = WWW.LoadFromCacheOrDownload(url, 0);
            else m_loader = new WWW(url);
            m_has_progress = true;
        }

        public GameObject FindPrefab(string p_name)
        {
            for (int i = 0; i < prefabs.Count; i++)
            {
                if (prefabs[i].name == p_name) return prefabs[i];
            }

            return null;
        }

        /// <summary>
        /// Compares p_name, as a substring, against the part of each asset path from the last '/'
        /// onward, cut at its first '.'. For example, 'assets/props/crate.prefab' becomes '/crate',
        /// which matches 'crate'. Returns the full stored path of the first hit, or an empty
        /// string.
        /// </summary>
        public string GetPath(string p_name)
        {
            for (int i = 0; i < assets.Length; i++)
            {
                string path = assets[i];
                int sep_index = path.LastIndexOf('/');
                path = path.Substring(sep_index);
                if (path.LastIndexOf('.') > 0) path = path.Split('.')[0];
                if (path.IndexOf(p_name) >= 0) return assets[i];
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true while the download is still running and false once it has finished, which
        /// tells the loader to retire the task.
        /// </summary>
        public bool Update()
        {
            if (m_loader == null) return false;

            m_has_progress = false;

            float prev = progress;
            // Scaling by 0.99 keeps the value below 1 until isDone, where it is set to exactly 1.
            // A raw progress of 1 that is not yet done reads as 0.99.
            float next = m_loader.progress * 0.99f;
            if (Mathf.Abs(next - prev) > 0) m_has_progress = true;

            progress = next;

            if (m_loader.isDone)
            {
                progress = 1;
                completed = true;
                // A null or empty error string means success.
                hasError = !string.IsNullOrEmpty(m_loader.error);
                errorMessage = hasError ? m_loader.error : string.Empty;
                
                if (!hasError)
                {
                    try
                    {
                        // Any exception while opening the bundle or loading its prefabs becomes
                        // the task's error state instead of escaping Update. Prefabs added before
                        // the failure stay in the list.
                        bundle = m_loader.assetBundle;
                        assets = bundle.GetAllAssetNames();
                        
                        for (int i = 0; i < assets.Length; i++)
                        {
                            // The lower-cased name is both tested for the extension and passed to
                            // LoadAsset. A name without a dot is treated as its own extension and
                            // skipped.
                            string asset = assets[i].ToLower();
                            string[] asset_grp = asset.Split('.');
                            string asset_extension = asset_grp.Length <= 0 ? string.Empty : asset_grp[asset_grp.Length - 1];

                            if (asset_extension != "prefab") continue;

                            prefabs.Add(bundle.LoadAsset<GameObject>(asset));
                        }
                    }
                    catch (Exception e)
                    {
                        hasError = true;
                        errorMessage = e.Message;
                    }
                }

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Tasks still downloading. Finished tasks move to completed and stay there.
    /// </summary>
    public List<Task> tasks;
    public List<Task> completed;

    public bool allowCache = true;

    public bool allowDebug;
    string m_debug_url = string.Empty;

    public BundleLoaderCompleteCallback onComplete;
    public BundleLoaderProgressCallback onProgress;

    public Task Load(string p_url, bool p_use_cache = true)
    {
        // Caching needs both the per-call flag and the component-wide allowCache.
        Task task = new Task (p_url, p_use_cache & allowCache);
        this.tasks.Add(task);

        return task;
    }

    /// <summary>
    /// Overridable hooks, each called just before the matching UnityEvent.
    /// </summary>
    protected virtual void OnComplete(Task p_task)
    {
    }

    protected virtual void OnProgress(Task p_task)
    {
    }

    /// <summary>
    /// Creates the lists and events if the inspector left them unset.
    /// </summary>
    void Awake()
    {
        if (tasks == null) tasks = new List<Task>();
        if (completed == null) completed = new List<Task>();

        if (onProgress == null) onProgress = new BundleLoaderProgressCallback();
        if (onComplete == null) onComplete = new BundleLoaderCompleteCallback();
    }

    void Update()
    {
        for (int i = 0; i < tasks.Count; i++)
        {
            // A false result means the task finished. It gets one final progress event carrying
            // completed and progress 1, then it joins completed before the complete event fires.
            // Stepping i back keeps the next task, which shifts into this slot, from being
            // skipped.
            if (!tasks[i].Update())
            {
                OnProgress(tasks[i]);
                if (onProgress != null) onProgress.Invoke(tasks[i]);

                completed.Add(tasks[i]);
                OnComplete(tasks[i]);
                if (onComplete != null) onComplete.Invoke(tasks[i]);

                tasks.RemoveAt(i--);

                continue;
            }

            if (tasks[i].m_has_progress)
            {
                OnProgress(tasks[i]);
                if (onProgress != null) onProgress.Invoke(tasks[i]);
            }
        }
    }

    void OnGUI()
    {
        // Debug UI shows only in the editor with allowDebug set.
        if (!Application.isEditor) return;
        if (!allowDebug) return;

        GUILayout.BeginVertical(GUILayout.Width(180));

        GUILayout.BeginHorizontal();
            GUILayout.Label("URL", GUILayout.Width(50));
            m_debug_url = GUILayout.TextField(m_debug_url);
        GUILayout.EndHorizontal();

        // Debug loads always bypass the cache.
        if (GUILayout.Button("Load")) Load(m_debug_url, false);

        for (int i = 0; i < completed.Count; i++)
        {
            Task task = completed[i];
            for (int j = 0; j < task.prefabs.Count; j++)
            {
                GameObject prefab = task.prefabs[j];
                // Adds one button per prefab of every completed task, labelled with that task's
                // index in completed.
                if (GUILayout.Button("Add Task " + i + "/" + prefab.name)) GameObject.Instantiate(prefab);
            }
        }

        GUILayout.EndVertical();
    }
}
