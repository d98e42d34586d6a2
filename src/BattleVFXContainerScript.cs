using UnityEngine;

/// <summary>
/// Holds high and low resolution battle effect prefabs; gem match has an array of high resolution
/// prefabs but a single low one.
/// </summary>
public class BattleVFXContainerScript : MonoBehaviour {
	
	public GameObject[]	GemMatch_HiRezPrefabs;
	public GameObject	GemMatch_LowRezPrefab;
	public GameObject	Blast_HiRezPrefab;
	public GameObject	Blast_LowRezPrefab;
	public GameObject	GemAdd_HiRezPrefab;
	public GameObject	GemAdd_LowRezPrefab;
	public GameObject	GemFly_HiRezPrefab;
	public GameObject	GemFly_LowRezPrefab;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
