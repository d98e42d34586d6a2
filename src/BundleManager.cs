/*
 * Provides one shared BundleManager, found in the scene or created on demand, that adds a
 * BundleLoader to its own GameObject. Its Load wraps the loader's Load with a progress listener
 * that reacts only to its own task and unsubscribes once that task reports completed.
 */
using UnityEngine;
using UnityEngine.Events;

public class BundleManager : MonoBehaviour
{
    static BundleManager m_instance;

    BundleLoader m_loader;

    public static BundleManager instance
    {
        get
        {
            // Unity's object truth test also treats a destroyed instance as missing, so a
            // destroyed instance is looked up again or recreated.
            if (m_instance) return m_instance;

            m_instance = GameObject.FindObjectOfType<BundleManager>();
            if (m_instance) return m_instance;

            m_instance = new GameObject ("BundleManager").AddComponent<BundleManager>();

            return m_instance;
        }
    }

    public BundleLoader loader
    {
        get {
            return m_loader ? 
                m_loader : m_loader = this.gameObject.AddComponent<BundleLoader>();
        }
    }

    public BundleLoader.Task Load(string p_url, UnityAction<BundleLoader.Task> p_callback, bool p_use_cache = true)
    {
        BundleLoader.Task task = null;
        
        UnityAction<BundleLoader.Task> cb = null;
        // task is assigned after the listener is added. Events arrive only from the loader's later
        // Update calls, so task is set by then.
        cb =
            delegate(BundleLoader.Task t)
            {
                if (t != task) return;

                if (p_callback != null) p_callback(t);

                if (t.completed) loader.onProgress.RemoveListener(cb);
            };
        loader.onProgress.AddListener(cb);

        task = loader.Load(p_url, p_use_cache);

        return task;
    }
}
