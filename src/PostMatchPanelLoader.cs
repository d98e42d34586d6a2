/*
 * Keeps one post-match controller under this object. The controller is either found among the
 * children at Start, or loaded from the prefabName resource and instantiated as a child on the
 * first GetController call. UIManager's DevR16_Active flag decides which controller type and
 * prefab path are used. When UICameraFromScene is set, the controller's Canvas is pointed at that
 * camera.
 */
using UnityEngine;

public class PostMatchPanelLoader : Singleton<PostMatchPanelLoader> {
	public Camera UICameraFromScene;
	
	private MonoBehaviour theController;
	public string prefabName;

	// Use this for initialization
	void Start () {
		// This runs before the lookup, so a later lazy load uses the r16 prefab path. Otherwise
		// prefabName keeps its serialized value.
		if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevR16_Active) {
			prefabName = "UI/All/UI_Battle_PostMatch_r16";
		}

		if (theController == null) {
			if (Singleton<UIManager>.HasInstance && Singleton<UIManager>.Instance.DevR16_Active) {
				theController = GetComponentInChildren<PostMatchController_r16>();
			} else {
				theController = GetComponentInChildren<PostMatchController>();
			}
		}
		
		if (theController != null) {
			GameObject tGO = theController.gameObject;
			if(UICameraFromScene != null) {
				Canvas tCanvas = tGO.GetComponent<Canvas>();
				if(tCanvas != null) {
					tCanvas.worldCamera = UICameraFromScene;
				}
			}
		}
	}

	/// <summary>
	/// T is used only for the GetComponent lookup and the final cast. Once theController is cached,
	/// every later call casts that same object, so asking for a type it isn't throws
	/// InvalidCastException.
	/// </summary>
	public T GetController <T> () where T : MonoBehaviour {
		if (null == theController) {
			GameObject prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
			
			GameObject loaded = this.gameObject.InstantiateAsChild(prefab);

			if(UICameraFromScene != null) {
				Canvas tempCanvas = loaded.GetComponent<Canvas>();
				if(tempCanvas != null) {
					tempCanvas.worldCamera = UICameraFromScene;
				}
			}
			
			// Returns null when the loaded root has no T component.
			theController = loaded.GetComponent<T>();
		}
		
		// Re-enables a disabled Canvas so the controller is visible each time it is requested.
		if (theController != null) {
			Canvas tempCanvas = theController.GetComponent<Canvas>();
			if(tempCanvas != null && tempCanvas.enabled == false) {
				tempCanvas.enabled = true;
			}	
		}
		
		return (T)theController;
	}
	
	public bool HasController () {
		return (theController != null);
	}
	
	/// <summary>
	/// Call this only while HasController is true. Clearing the field makes the next GetController
	/// load the prefab again.
	/// </summary>
	public void DestroyController() {
		Destroy(theController.gameObject);
		theController = null;
	}
}
