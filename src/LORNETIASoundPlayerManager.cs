/*
 * Plays sound effects through pools of AudioSources on this GameObject: one pool for one-shot and
 * plain plays, and a separate pool for looping clips. A source that isn't playing is reused; when
 * every source is busy, a new one is added and routed to the mixer group of the first pooled
 * source. Helpers choose clips from indexed lists, random groups or a random impact list.
 * SFXPitchGroup entries hand out rising pitch values that wrap back to their start once they pass
 * a maximum.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

/// <summary>
/// Example with the defaults: successive GetSFXPitch calls return 1.0, 1.1, 1.2 and so on; once
/// pitch exceeds 3.0, the next call resets it and returns 1.0.
/// </summary>
[System.Serializable]
public class SFXPitchGroup
{
    public string group_name;
    public float start_pitch = 1.0f;
    public float pitch = 1.0f;
    public float pitch_max = 3.0f;
    public float pitch_step = .1f;

    /// <summary>
    /// Makes the current pitch the value that ResetPitch restores.
    /// </summary>
    public void SetOriginal()
    {
        start_pitch = pitch;
    }

    public void ResetPitch()
    {
        pitch = start_pitch;
    }

    public void IncrementPitch()
    {
        pitch += pitch_step;
    }
}

/// <summary>
/// Alternative clips for one slot; PlayIndexedGenericSound picks one of them at random.
/// </summary>
[System.Serializable]
public class SoundArray
{
    public string group_name;
    public AudioClip[] sounds;
}

public class LORNETIASoundPlayer : Singleton<LORNETIASoundPlayer>
{
    public AudioClip ErrorSound;

    //hit sounds
    public AudioClip[] ImpactSoundsForRandom;
    public AudioClip[] GenericSoundList;

    public SoundArray[] SoundArrayList;

    public SFXPitchGroup[] SFXPitchGroupList;

    public AudioClip ExpLoopSound;

    /// <summary>
    /// Replaced in Start by this object's AudioSource components, and it grows whenever every
    /// source is busy.
    /// </summary>
    public List<AudioSource> AudioSources = new List<AudioSource>();
    /// <summary>
    /// Starts empty, so the first looping play adds a source.
    /// </summary>
    public List<AudioSource> LoopAudioSources = new List<AudioSource>();

    public const float VolumeMinimumValue = 0.0f;
    public const float VolumeMaximumValue = 1.0f;
    public const float VolumeDefaultValue = 1.0f;
    /// <summary>
    /// PlayerPrefs key for the SFX volume; when it is unset, GetVolumeInSetting returns 1.0.
    /// </summary>
    public const string SFX_VOLUME_KEY = "SFX_Volume";

    public bool enable_sound_array_list = false;

    /// <summary>
    /// Fills the one-shot pool from AudioSources already on the GameObject, and those become the
    /// reusable sources.
    /// </summary>
    void Start()
    {
        AudioSource[] iarr = GetComponents<AudioSource>();
        var l = iarr.ToList();
        AudioSources = l;
    }

    public float GetVolumeInSetting()
    {
        float volumeInSetting = PlayerPrefs.GetFloat(SFX_VOLUME_KEY, 1.0f);

        return volumeInSetting;
    }

    public void PlayOneShot(AudioClip clip, bool randomPitch = false)
    {
        AudioSource source = GetAvailableSource();

        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            //has to copy the audio mixer group since there isn't a free source such as the initial audio sources created in start.
            AudioSources.Add(source);
            // New sources copy AudioSources[0]'s mixer group, so at least one source must already
            // be in the list.
            source.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
        }

        if(randomPitch)
        {
            // Range 0.5 to 1.5. The pitch stays on this source for later plays until
            // ResetRandomPitch sets it back to 1.0.
            source.pitch = Random.Range(0.5f, 1.5f);
        }

        source.PlayOneShot(clip);
    }

    public void Play(AudioClip clip, bool randomPitch = false)
    {
        AudioSource source = GetAvailableSource();

        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            //has to copy the audio mixer group since there isn't a free source such as the initial audio sources created in start.
            AudioSources.Add(source);
            source.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
        }

        // Assigning the clip lets StopSound find this source by its clip.
        source.clip = clip;
        source.Play();
    }

    public void StopSound(AudioClip clip)
    {
        // Stops every pooled source whose assigned clip matches, including several at once.
        foreach (AudioSource source in AudioSources)
        {
            if (source.clip == clip)
            {
                source.Stop();
            }
        }
    }

    public void PlayLoopSound(AudioClip clip)
    {
        AudioSource source = GetAvailableLoopSource();

        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            LoopAudioSources.Add(source);
            // Loop sources also take the one-shot pool's first mixer group and are set to loop
            // only when created.
            source.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
            source.loop = true;
        }

        source.clip = clip;
        source.Play();
    }

    public void StopLoopSound(AudioClip clip)
    {
        foreach (AudioSource source in LoopAudioSources)
        {
            if (source.clip == clip)
            {
                source.Stop();
            }
        }
    }

    public void PlayIndexedGenericSound(int index)
    {
        // Uses the random group only if the index is in range, the feature is enabled and the
        // group has clips; otherwise it falls back to GenericSoundList at the same index. If the
        // index is out of range in both, nothing plays.
        if (SoundArrayList.Length > index && enable_sound_array_list && SoundArrayList[index].sounds.Length > 0)
        {
            int index_rand = Random.Range(0, SoundArrayList[index].sounds.Length);
            PlayOneShot(SoundArrayList[index].sounds[index_rand], false);
        }
        else if(GenericSoundList.Length > index)
        {
            PlayOneShot(GenericSoundList[index], false);
        }
    }

    public void PlayRandomImpactSound()
    {
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Length-1.
        int index = Random.Range(0, ImpactSoundsForRandom.Length);
        PlayOneShot(ImpactSoundsForRandom[index], false);
    }

    /// <summary>
    /// Returns the first idle source in list order, or null when all of them are playing.
    /// </summary>
    AudioSource GetAvailableSource()
    {

        foreach (AudioSource source in AudioSources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }

        return null;
    }

    AudioSource GetAvailableLoopSource()
    {

        foreach (AudioSource source in LoopAudioSources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }

        return null;
    }

    public void PlayErrorSound()
    {
        PlayOneShot(ErrorSound, false);
    }

    /// <summary>
    /// True starts the experience loop clip and false stops every loop source holding it.
    /// </summary>
    public void PlayExpBarSound(bool trigger)
    {
        if (trigger)
        {
            PlayLoopSound(ExpLoopSound);
        }
        else
        {
            StopLoopSound(ExpLoopSound);
        }
    }

    public float GetSFXPitch(int index)
    {
        // An index outside the list returns a neutral 1.0 and leaves every group untouched.
        if (SFXPitchGroupList.Length <= index) return 1.0f;

        // The wrap check runs before the read, so the value returned never exceeds pitch_max; the
        // increment afterwards prepares the next call.
        if (SFXPitchGroupList[index].pitch > SFXPitchGroupList[index].pitch_max)
        {
            SFXPitchGroupList[index].ResetPitch();
        }

        float returnvalue = SFXPitchGroupList[index].pitch;
        SFXPitchGroupList[index].IncrementPitch();

        return returnvalue;
    }

    public void ResetSFXPitchList()
    {
        // Returns every group to its start_pitch.
        for (int i = 0; i < SFXPitchGroupList.Length; ++i )
        {
            SFXPitchGroupList[i].ResetPitch();
        }
    }

    public void ResetRandomPitch()
    {
        // Undoes any random pitch that PlayOneShot left on the one-shot sources; loop sources are
        // not changed.
        foreach (AudioSource source in AudioSources)
        {
            source.pitch = 1.0f;
        }

    }


    public bool DebugPrintAudio = false;
    void Update()
    {

        if (DebugPrintAudio)
        {
            AudioSource[] iarr = FindSceneObjectsOfType(typeof(AudioSource)) as AudioSource[];
            foreach (AudioSource item in iarr)
            {
                if (item.gameObject.name == "LORNETIAMusicController")
                    return;

                if (item.isPlaying)
                {
                }

            }
        }
    }
}
