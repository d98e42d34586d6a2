using UnityEngine;

/// <summary>
/// Marker: LORNETIAText shows its text as is, skipping the localization lookup.
/// </summary>
public class LORNETIATextNotLocalize : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
