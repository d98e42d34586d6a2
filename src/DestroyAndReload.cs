/*
 * Tears down the running game and restarts it from the start-up scene: Start locks input, unloads
 * loaded content and the session, destroys most top-level scene objects, resets shared networking
 * state and forces a garbage collection, then schedules Reload, which unlocks input, clears a
 * stored preference and loads the start-up scene.
 */
using UnityEngine;

public class DestroyAndReload : MonoBehaviour {
    public float reloadDelaySecs = 0f;


    void Start() {
        InputLock.Lock();

        if (LoadingManager.Instance != null) {
            LoadingManager.Instance.UnloadAll();
        }

        SessionManager sessionMgr = SessionManager.Instance;
        if (sessionMgr != null) {
            sessionMgr.Destroy();
        }

        // FindObjectsOfTypeAll also returns inactive objects and assets that are not in a scene;
        // the activeInHierarchy check below keeps those from being destroyed.
        Object[] allObjects = (Object[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
        GameObject currentCamera = (Camera.current != null) ? Camera.current.gameObject : null;

        foreach (Object o in allObjects) {
            if (this.gameObject == o) {
                continue;
            }

            GameObject go = (o as GameObject);
            if (go == null) {
                continue;
            }

            if (go == this.gameObject) {
                continue;
            }

            if (go == currentCamera) {
                continue;
            }

            // Only root objects and children of the singleton parent get past this check, and
            // destroying a root also destroys its children.
            if ((go.transform.parent != null) && (!go.transform.parent.name.Contains("LORNETIASingletonParent"))) {
                continue;
            }

            if ((go.transform.parent != null) && (go.transform.parent.name == "prime[31]")) {
                continue; // DO NOT DESTROY PRIME31 MANAGED OBJECTS
            }

            // Platform, camera, light and manager objects named here survive the reset.
            if ((go.name == "LeanplumUnityHelper")
                || (go.name == "CymetecPlatform")
                || (go.name == "MobileAppTracker")
                || (go.name == "Chartboost")
                || (go.name == "UpsightManager")
                || (go.name == "prime[31]")
                || (go.name == "UnityFacebookSDKPlugin")
                || (go.name == "Main Camera")
                || go.name.Contains("LORNETIAResourceManager")
                || go.name.Contains("LORNETIASceneManager")
                || go.name.Contains("LORNETIAAssetBundleManager")
                || go.name.Contains("KFFWWWManager")
                || go.name.Contains("LORNETIACoroutineManager")
                || go.name.Contains("LORNETIAMemoryManager")
                || go.name.Contains("AssetBundleDownloader")
                || go.name.Contains("LORNETIASingletonParent")
                || go.name.Contains("Camera")
                || go.name.Contains("Light")) {
                continue;
            }

            if (go.activeInHierarchy) {
                Object.Destroy(go);
            }
        }

        LORNETIAHttpHealthMonitor.Reset();

        ICMultiplayer.Reset();

        System.GC.Collect();

        // A negative reloadDelaySecs is clamped to zero before Reload is scheduled.
        Invoke("Reload", Mathf.Max(this.reloadDelaySecs, 0.0f));
    }

    void Reload() {
        // Releases the input lock taken at the beginning of Start before the new scene loads.
        InputLock.ForceUnlock();

        // Clear the last stored ExperimentId so the user doesn't keep jumping into new experiments after logout
        PlayerPrefs.SetString("SP.ExperimentService.UserId", null);

        Application.LoadLevel("StartUpScene");
    }
}
