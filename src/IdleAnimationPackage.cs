using UnityEngine;

/// <summary>
/// Holds idle animation clips: an A and B variant for standing, corner and ground poses.
/// </summary>
public class IdleAnimationPackage : MonoBehaviour
{
    public AnimationClip Stand_A;
    public AnimationClip Stand_B;
    public AnimationClip Corner_A;
    public AnimationClip Corner_B;
    public AnimationClip Ground_A;
    public AnimationClip Ground_B;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
