/*
 * Spawns effect prefabs onto the particle canvas at a chosen anchor, fixing their depth and layer
 * to match the canvas.
 */
using UnityEngine;

public class ParticleCanvasController : Singleton<ParticleCanvasController>
{
    public Transform VFXSpawnPoint;
    public Transform VFXSpawnPointAbility;

    public RectTransform rectTransform { get; private set; }

    void Awake()
    {
        rectTransform = this.GetComponent(typeof(RectTransform)) as RectTransform;
    }

    public GameObject SpawnVFX(GameObject vfxPrefab, Transform spawnPoint = null)
    {
        // Without an anchor, the singleton's default VFXSpawnPoint is used.
        if (spawnPoint == null)
            spawnPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint;

        // Instantiating under the anchor places the effect there first; reparenting to the canvas
        // afterwards keeps that world position.
        var go = spawnPoint.transform.InstantiateAsChild(vfxPrefab);
        go.transform.SetParent(Singleton<ParticleCanvasController>.Instance.transform);

        var newPos = go.transform.position;
        // Depth always comes from the default VFXSpawnPoint, even when another anchor was passed.
        newPos.z = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint.transform.position.z;
        go.transform.position = newPos;

        go.ChangeLayer(Singleton<ParticleCanvasController>.Instance.gameObject.layer);

        return go;
    }
}
