using UnityEngine;

public class ClipHolder : MonoBehaviour
{
    /// <summary>
    /// Five slots by default; values set in the inspector replace this.
    /// </summary>
    public AnimationClip[] clips = new AnimationClip[5];
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}
}
