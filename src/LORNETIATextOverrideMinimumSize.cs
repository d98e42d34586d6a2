using UnityEngine;

/// <summary>
/// Marker: newMinimumSize replaces LORNETIAText's default minimum font size.
/// </summary>
public class LORNETIATextOverrideMinimumSize : MonoBehaviour {

	public int newMinimumSize = 8;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
