using UnityEngine;

public class TagIntroAnimationPackage : MonoBehaviour
{
    /// <summary>
    /// The four clips are for wrestler 1, wrestler 2, the centre camera and the second camera.
    /// </summary>
    public AnimationClip TagIntro_A;// Wrestler 1
    public AnimationClip TagIntro_B;// Wrestler 2
    public AnimationClip TagIntro_Cam;// CenterCam    
    public AnimationClip TagIntro_Cam_P2;// Cam 2
        
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
