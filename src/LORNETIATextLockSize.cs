using UnityEngine;

/// <summary>
/// Marker: LORNETIAText keeps its size unless LORNETIATextBreakCheck is also present.
/// </summary>
public class LORNETIATextLockSize : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
