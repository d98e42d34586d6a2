using UnityEngine;

/// <summary>
/// Marker: LORNETIAText also shrinks until no word splits across lines.
/// </summary>
public class LORNETIATextBreakCheck : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
