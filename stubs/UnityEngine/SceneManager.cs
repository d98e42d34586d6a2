// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built from the views table. A load
// asked for during a frame happens at the end of it: the old scene's objects (less those kept by
// DontDestroyOnLoad) are destroyed and the new scene's roots are built and woken.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        internal string sceneName;
        internal int index;

        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }
        public bool isLoaded { get { return handle != 0; } }
        public bool IsValid() { return handle != 0; }
        public GameObject[] GetRootGameObjects() { int h = handle; return Engine.SceneRoots().Where(r => r.sceneOf.handle == h).ToArray(); }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            internal string name;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
        }

        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static Scene active;
        static int nextHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// At most one scene is ever counted, because an additive load does not add to the count as
        /// it does in Unity.
        /// </summary>
        public static int sceneCount { get { return active.isLoaded ? 1 : 0; } }
        public static int sceneCountInBuildSettings { get { return ViewsTable.SceneCount; } }

        public static Scene GetActiveScene() { return active; }
        /// <summary>
        /// Any scene is accepted and true is always returned, unlike Unity, which refuses a scene
        /// that is not loaded.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { active = scene; return true; }
        /// <summary>
        /// Only the active scene is searched, unlike Unity, which looks through every loaded scene.
        /// </summary>
        public static Scene GetSceneByName(string name) { return active.name == name ? active : default(Scene); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(ViewsTable.SceneAt(sceneBuildIndex)); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(ViewsTable.SceneAt(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(ViewsTable.SceneAt(sceneBuildIndex)); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var load = new PendingLoad { name = sceneName, mode = mode, operation = new AsyncOperation() };
            pending.Add(load);
            return load.operation;
        }

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                PendingLoad load = pending[0];
                pending.RemoveAt(0);
                LoadNow(load.name, load.mode);
                load.operation.Complete();
            }
        }

        internal static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (!ViewsTable.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the views table.");
                return;
            }
            Scene old = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Engine.SceneRoots().Where(r => !r.persistent).ToList()) Engine.DestroyNow(root);
                if (old.isLoaded && sceneUnloaded != null) sceneUnloaded(old);
            }
            var scene = new Scene { handle = nextHandle++, sceneName = sceneName, index = ViewsTable.SceneIndex(sceneName) };
            if (mode == LoadSceneMode.Single || !active.isLoaded) active = scene;
            Time.LevelLoaded();
            Debug.Log("Loaded scene " + sceneName);
            foreach (GameObject root in ViewsTable.BuildScene(sceneName, scene)) Engine.Activate(root);
            if (sceneLoaded != null) sceneLoaded(scene, mode);
            if (active == scene && activeSceneChanged != null) activeSceneChanged(old, scene);
        }

        internal static void ResetScenes()
        {
            pending.Clear();
            active = default(Scene);
        }
    }
}
