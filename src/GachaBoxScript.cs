/*
 * Spawns the box-opening effect prefab under its spawn point, on that point's layer, and does
 * nothing if either reference is unset.
 */
using UnityEngine;


public class GachaBoxScript : MonoBehaviour
{
    public GameObject GachaOpenVFXSpawnPoint;
    public GameObject GachaBoxOpenVFXPrefab;
    public GameObject CardSpawnClampObject;

    public void SpawnBoxOpenVFX()
    {
        if (GachaBoxOpenVFXPrefab != null && GachaOpenVFXSpawnPoint != null)
        {
            GameObject boxOpening = GachaOpenVFXSpawnPoint.InstantiateAsChild(GachaBoxOpenVFXPrefab);
            boxOpening.ChangeLayer(GachaOpenVFXSpawnPoint.layer);
        }
    }
}
