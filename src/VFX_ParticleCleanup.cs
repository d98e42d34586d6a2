using UnityEngine;

public class VFX_ParticleCleanup : MonoBehaviour {
	
	void Start () {
	}
	
	void Update () {
	}
	
	void OnDestroy()
	{
		// Get the renderer component attached
		// Delete all instances of the particle material
		Renderer Renderer = GetComponent<Renderer>();
		if (Renderer!=null)
		{
			if((Renderer.materials!=null))
			{
				foreach(Material m in Renderer.materials)
				{	
					// Renderer.materials hands out instance copies; destroying them here frees
					// them along with this object.
					DestroyImmediate(m);
				}
			}
		}
	}
}
