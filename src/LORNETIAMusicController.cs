using UnityEngine;

/// <summary>
/// Plays the game's music on one audio source that lives across scenes: the playlist, the victory and
/// defeat themes, and the music volume the player saved.
/// </summary>
public class LORNETIAMusicController : Singleton<LORNETIAMusicController>
{
	public AudioClip[] playList;

	public AudioClip victoryMusic;

	public AudioClip defeatMusic;

	private AudioSource source;

	private AudioSource Source
	{
		get
		{
			if (source == null)
			{
				source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
			}
			return source;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Applies the music volume saved in the settings.
	/// </summary>
	public static void UpdateMusicStatus()
	{
		Instance.SetMusicVolume(PlayerPrefs.GetFloat("Music_Volume", 1f));
	}

	/// <summary>
	/// The mixer takes decibels: full level is 0 dB, silence -80 dB.
	/// </summary>
	public static float LinearToDecibel(float linear)
	{
		return linear > 0.0001f ? 20f * Mathf.Log10(linear) : -80f;
	}

	public void SetMusicVolume(float volume)
	{
		Source.volume = Mathf.Clamp01(volume);
	}

	public void StartPlayListMusic(int index)
	{
		if (playList != null && index >= 0 && index < playList.Length)
		{
			Play(playList[index], true);
		}
	}

	public void PlayVictoryMusic(bool victory)
	{
		Play(victory ? victoryMusic : defeatMusic, false);
	}

	public void RestartMusic()
	{
		Source.Stop();
		Source.Play();
	}

	public void StopMusic()
	{
		Source.Stop();
	}

	private void Play(AudioClip clip, bool loop)
	{
		Source.Stop();
		Source.clip = clip;
		Source.loop = loop;
		Source.Play();
	}
}
