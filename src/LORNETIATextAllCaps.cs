using UnityEngine;

/// <summary>
/// Marker: its presence makes LORNETIAText upper-case its text.
/// </summary>
public class LORNETIATextAllCaps : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
