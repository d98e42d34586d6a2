// The engine stand-ins' own per-frame work (not a Unity type): a hidden object kept across scene
// loads whose Update runs the callbacks queued for the next frame and the pollers still pending.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal sealed class StandInDriver : MonoBehaviour
    {
        static StandInDriver instance;
        static readonly List<Action> queued = new List<Action>();
        static readonly List<Func<bool>> pollers = new List<Func<bool>>();

        static void Ensure()
        {
            if (instance != null && Engine.SceneRoots().Contains(instance.gameObject)) return;
            if (!ReferenceEquals(instance, null) && !instance.destroyed)
            {
                queued.Clear();
                pollers.Clear();
            }
            var go = new GameObject("(engine stand-in driver)");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<StandInDriver>();
        }

        internal static void NextFrame(Action action)
        {
            Ensure();
            queued.Add(action);
        }

        internal static void Poll(Func<bool> stillPending)
        {
            Ensure();
            pollers.Add(stillPending);
        }

        void Update()
        {
            Action[] due = queued.ToArray();
            queued.Clear();
            // The queue is copied and cleared before any callback runs, so a callback queued while
            // they run waits for the next frame. A poller is removed once it returns false or
            // throws.
            foreach (Action a in due) Run(() => { a(); return false; });
            foreach (Func<bool> p in pollers.ToArray())
                if (!Run(p)) pollers.Remove(p);
        }

        static bool Run(Func<bool> f)
        {
            try
            {
                return f();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }
}
