using UnityEngine;

public class PersistentObject : MonoBehaviour {
	void Awake(){
		DontDestroyOnLoad(this.gameObject);
		// Only objects tagged "Persistent" are considered. Any copy beyond the
		// first is destroyed, including this one.
		GameObject[] allPersistent = GameObject.FindGameObjectsWithTag ("Persistent");
		bool keptBefore = false;
		foreach (GameObject other in allPersistent) {
			if (other != this.gameObject && other.scene.name == "DontDestroyOnLoad") {
				keptBefore = true;
			}
		}
		if (allPersistent.Length > 1 && keptBefore) {
			
			Destroy(this.gameObject);
		}
	}

	void Start () {
	
	}
}
