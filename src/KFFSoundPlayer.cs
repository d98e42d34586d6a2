using UnityEngine;

/// <summary>
/// The older front of the sound player: sounds are played by LORNETIASoundPlayer.
/// </summary>
public class KFFSoundPlayer : Singleton<KFFSoundPlayer>
{
	/// <summary>
	/// Plays the clip once, at a random pitch when randomPitch is set.
	/// </summary>
	public void PlayOneShot(AudioClip clip, bool randomPitch = false)
	{
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clip, randomPitch);
	}
}
