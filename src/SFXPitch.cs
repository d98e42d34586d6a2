/*
 * Each time it is enabled, sets the attached AudioSource's pitch to LORNETIASoundPlayer's value
 * for pitch_group.
 */
using UnityEngine;

public class SFXPitch : MonoBehaviour {
	
	public int pitch_group;
	
	AudioSource src;
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	void OnEnable()
	{
		src = GetComponent<AudioSource>();
		if(src == null)
			return;
		
		src.pitch = Singleton<LORNETIASoundPlayer>.Instance.GetSFXPitch(pitch_group);
	}
}
