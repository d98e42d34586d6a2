/*
 * Deactivates every listed object on low-end devices and activates it otherwise, once at start.
 */
using UnityEngine;

public class HideWrestlerMeshForLowRez : MonoBehaviour
{
    public GameObject[] MeshToHide;
	
	void Start ()
    {
        foreach(GameObject meshToHide in MeshToHide)
        {
            meshToHide.SetActive(!KFFLODManager.IsLowEndDevice());
        }
	}
}
