/*
 * Holds one sprite and destroys it when replaced, cleared, or when this component is destroyed.
 */
using UnityEngine;

public class AutoDestroyODL : MonoBehaviour {
	public Sprite Sp;

	public void StoreSP(Sprite sp) {
		ForceClear();
		Sp = sp;
	}
	
	public void ForceClear() {
		if (Sp != null) {
			Object.Destroy(Sp);
			Sp = null;
		}	
	}
	
	void OnDestroy() {
		ForceClear();
	}
}
