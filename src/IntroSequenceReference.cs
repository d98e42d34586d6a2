using UnityEngine;

/// <summary>
/// Holds per-sequence settings for backdrop, camera, ring and ramp props.
/// </summary>
public class IntroSequenceReference : MonoBehaviour {
	/// <summary>
	/// Fireworks stay on unless a sequence turns them off.
	/// </summary>
	public bool Use_Fireworks = true; //the default value of this would be true as we want to keep the fireworks
	public Color Background_Color;
	public RuntimeAnimatorController Camera_Animator;
	public bool Use_Ramp_Prop;
	public bool Use_Ring_Prop;
	public bool Use_RingNoAnim_Prop;
	public RuntimeAnimatorController Ring_Animator;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	

	}
}
