// The host side of the engine stand-in: the object registry, the MonoBehaviour messages in Unity's
// order, the end-of-frame destroys, scene loads, and the frame driver that the host program and the
// tests call (Configure, LoadFirstScene, Frame, RunFrames, Reset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation
        {
            internal readonly string method;
            internal float due;
            internal readonly float repeat;
            internal Invocation(string method, float due, float repeat) { this.method = method; this.due = due; this.repeat = repeat; }
        }

        sealed class PendingDestroy
        {
            internal Object target;
            internal float due;
        }

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly HashSet<Component> enabledSent = new HashSet<Component>();

        /// <summary>Set by Application.Quit; the host stops its loop when it is.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The seconds each frame advances the simulated clock.</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>Sets where the shipped assets are read from and where the game keeps its files.</summary>
        public static void Configure(string assetsPath, string persistentPath)
        {
            Application.dataPath = Path.GetFullPath(assetsPath);
            Application.persistentDataPath = Path.GetFullPath(persistentPath);
            Directory.CreateDirectory(Application.persistentDataPath);
            ViewsTable.Load(Path.Combine(Application.dataPath, ViewsTable.FileName));
        }

        /// <summary>Forgets every object, time, prefs and settings, so a test starts as a new run.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots)
                foreach (Transform t in root.transform.Walk(true).ToList())
                {
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                }
            roots.Clear();
            destroyQueue.Clear();
            awoken.Clear(); started.Clear(); enabledSent.Clear();
            QuitRequested = false;
            Time.ResetClock();
            PlayerPrefs.Forget();
            SceneManager.ResetScenes();
            Resources.Forget();
            QualitySettings.SetQualityLevel(0);
        }

        /// <summary>Loads the table's first scene at once, as the player does at start.</summary>
        public static void LoadFirstScene()
        {
            SceneManager.LoadNow(ViewsTable.SceneAt(0), LoadSceneMode.Single);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        /// <summary>Runs one frame of the player loop and advances the simulated time.</summary>
        public static void Frame()
        {
            Time.Advance(FrameStep);
            RunStarts();
            while (Time.NextFixedStep())
                foreach (MonoBehaviour b in ActiveBehaviours()) if (Runs(b)) Messages.Send(b, "FixedUpdate", null);
            foreach (MonoBehaviour b in ActiveBehaviours()) if (Runs(b)) Messages.Send(b, "Update", null);
            RunInvocations();
            RunCoroutines(Coroutine.Phase.Update);
            foreach (MonoBehaviour b in ActiveBehaviours()) if (Runs(b)) Messages.Send(b, "LateUpdate", null);
            RunCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys();
            SceneManager.RunPendingLoads();
        }

        /// <summary>
        /// The app goes to the background (true) or comes back (false): every active behaviour gets
        /// OnApplicationPause, as Unity sends it.
        /// </summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in ActiveBehaviours().ToList()) if (!b.destroyed && b.isActiveAndEnabled) Messages.Send(b, "OnApplicationPause", paused);
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.isActiveAndEnabled && started.Contains(b); }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = ActiveBehaviours().Where(b => !started.Contains(b) && awoken.Contains(b) && b.isActiveAndEnabled).ToList();
                if (due.Count == 0) return;
                foreach (MonoBehaviour b in due)
                {
                    if (b.destroyed || !b.isActiveAndEnabled || !started.Add(b)) continue;
                    Messages.Send(b, "Start", null);
                }
            }
        }

        static void RunInvocations()
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                foreach (Invocation inv in b.invocations.ToArray())
                {
                    if (b.destroyed || inv.due > Time.time || !b.invocations.Contains(inv)) continue;
                    if (inv.repeat > 0f) inv.due += inv.repeat; else b.invocations.Remove(inv);
                    Messages.Send(b, inv.method, null);
                }
            }
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
                foreach (Coroutine c in b.coroutines.ToArray())
                    if (!b.destroyed && c.Ready(phase)) c.Step();
        }

        static void RunDestroys()
        {
            foreach (PendingDestroy d in destroyQueue.Where(d => d.due <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.target);
            }
        }

        internal static IEnumerable<GameObject> SceneRoots()
        {
            return roots.Where(r => !r.destroyed && !r.isAsset).ToList();
        }

        internal static IEnumerable<GameObject> AllSceneObjects(bool includeInactive)
        {
            return SceneRoots().SelectMany(r => r.transform.Walk(includeInactive)).Select(t => t.gameObject).ToList();
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            return AllSceneObjects(includeInactive).SelectMany(g => g.Live(type).Cast<Object>().Concat(type.IsInstanceOfType(g) ? new Object[] { g } : new Object[0])).ToList();
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            return AllSceneObjects(false).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void RegisterRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) { roots.Remove(go); }

        internal static void ComponentAdded(Component c)
        {
            if (c.owner.activeInHierarchy) Wake(c);
        }

        /// <summary>Awake and OnEnable for each component of an object that has just become active.</summary>
        internal static void Activate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (Transform t in root.transform.Walk(false).ToList())
                foreach (Component c in t.gameObject.components.ToArray())
                    if (!c.destroyed && t.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            if (awoken.Add(b)) Messages.Send(b, "Awake", null);
            if (!b.destroyed && b.enabled && b.owner.activeInHierarchy && enabledSent.Add(b)) Messages.Send(b, "OnEnable", null);
        }

        static void Sleep(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            if (enabledSent.Remove(b)) Messages.Send(b, "OnDisable", null);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive) { Activate(go); return; }
            foreach (Transform t in go.transform.Walk(true).ToList())
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    Sleep(c);
                    var b = c as MonoBehaviour;
                    if (b != null) b.StopAllCoroutines();
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (b.owner == null || !b.owner.activeInHierarchy) return;
            if (value) Wake(b); else Sleep(b);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new PendingDestroy { target = obj, due = Time.time + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform t in go.transform.Walk(true).Reverse().ToList())
                {
                    foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                }
                if (go.transform.parentOf != null) go.transform.parentOf.children.Remove(go.transform);
                roots.Remove(go);
                return;
            }
            var comp = obj as Component;
            // Destroying a Transform destroys its whole GameObject here, whereas Unity refuses and
            // logs an error.
            if (comp is Transform)
            {
                DestroyNow(comp.gameObject);
                return;
            }
            if (comp != null)
            {
                DestroyComponent(comp);
                comp.owner.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Sleep(c);
            var b = c as MonoBehaviour;
            if (b != null)
            {
                b.StopAllCoroutines();
                b.CancelInvoke();
                if (awoken.Remove(b)) Messages.Send(b, "OnDestroy", null);
                started.Remove(b);
            }
            c.destroyed = true;
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour b in ActiveBehaviours()) if (awoken.Contains(b)) Messages.Send(b, message, arg);
        }

        /// <summary>Finds a class by its full name in the loaded assemblies (the game's first).</summary>
        /// <summary>The name of the art an object shows (a sprite...), or null for a blank placeholder.</summary>
        public static string ArtName(Object art)
        {
            return art == null || art.blank ? null : art.name;
        }

        public static Type FindType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t)) return t;
            try { Assembly.Load("Game"); } catch (Exception) { }
            t = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a.GetName().Name == "Game" ? 0 : 1)
                .Select(a => a.GetType(name, false))
                .FirstOrDefault(x => x != null);
            typeCache[name] = t;
            return t;
        }
    }

    /// <summary>Finds and calls MonoBehaviour messages by name, as Unity does, whatever their access.</summary>
    internal static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            if (m == null && args == 1)
                m = Find(type, name, 0);
            cache[key] = m;
            return m;
        }

        /// <summary>Calls the message if the component has it; an IEnumerator it returns runs as a coroutine.</summary>
        internal static bool Send(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name, 1);
            if (m == null) return false;
            object result;
            try
            {
                result = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return true;
            }
            var routine = result as System.Collections.IEnumerator;
            var mb = c as MonoBehaviour;
            // Any message that returns an IEnumerator is run as a coroutine here, Update included,
            // whereas Unity allows this only for Start and a few other messages.
            if (routine != null && mb != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            return true;
        }
    }
}
