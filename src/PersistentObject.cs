using UnityEngine;

public class PersistentObject : MonoBehaviour {
	void Awake(){
		DontDestroyOnLoad(this.gameObject);
		// The new object counts itself only if it is tagged "Persistent". Any copy beyond the
		// first is destroyed, including this one.
		GameObject[] allPersistent = GameObject.FindGameObjectsWithTag ("Persistent");
		if (allPersistent.Length > 1) {
			
			Destroy(this.gameObject);
		}
	}

	void Start () {
	
	}
}
