using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Allow to play sound effects
/// </summary>
public class SfxInstance : ISession
{
    /// <summary>
    /// The GO that manages the audio
    /// </summary>
    public GameObject go;

    /// <summary>
    /// The Audio Source playing the clip
    /// </summary>
    public AudioSource audioSource;
    public ObjectPool<SfxInstance> pool;



    /// <summary>
    /// tween to put object back in the pool when finished playing
    /// </summary>
    float tweenFloat;

    /// <summary>
    /// pending delayed call that frees the instance
    /// </summary>
    Tween freeTween;

    /// <summary>
    /// Create
    /// </summary>
    public void Init()
    {
        go = new GameObject("sfx");
        // Camera.main must exist when the instance is created.
        go.transform.parent = Camera.main.transform;

        audioSource = go.AddComponent<AudioSource>();
        // Equal min and max distance, together with spatialBlend 0 set in Play, keep the sound
        // non-positional.
        audioSource.minDistance = 32;
        audioSource.maxDistance = 32;
        audioSource.volume = 1;
        audioSource.dopplerLevel = 0;
    }

    /// <summary>
    /// Free a sample
    /// </summary>
    public void Reset()
    {
        audioSource.Stop();
        // GameObject names mark state in the hierarchy: "sfx" playing, "free" pooled, "reset"
        // reset.
        go.name = "reset";
    }

    /// <summary>
    /// Play a sound effects and put it back in the pool when finished
    /// </summary>
    public void Play(AudioClip clip, float volume, float delay)
    {


        go.name = "sfx";
        audioSource.spatialBlend = 0f;
        audioSource.clip = clip;
        audioSource.volume = volume;
        if (delay > 0)
        {
            // Scheduled on the DSP clock; delay is in seconds.
            audioSource.PlayScheduled(AudioSettings.dspTime + delay);
            audioSource.SetScheduledStartTime(AudioSettings.dspTime + delay);
        }
        else
        {
            audioSource.Play();
        }

        // play and free after
        freeTween = DOVirtual.DelayedCall(clip.length * 1.2f + delay, OnComplete).SetUpdate(true);
    }

    /// <summary>
    /// Get/set volume
    /// </summary>
    public float volume
    {
        get { return audioSource.volume; }
        set { audioSource.volume = value; }
    }

    /// <summary>
    /// Stop sound
    /// </summary>
    public void Stop()
    {
        // The pending tween is killed first so OnComplete does not run again later and free the
        // instance twice.
        if (freeTween != null) freeTween.Kill();
        audioSource.Stop();
        OnComplete();
    }

    /// <summary>
    /// Called when animation is over
    /// </summary>
    void OnComplete()
    {
        freeTween = null;
        audioSource.Stop();

        go.name = "free";
        pool.Free(this);
    }
}

/// <summary>
/// Allow to play sfx
/// </summary>
public class Sfx : MonoBehaviour
{
    /// <summary>
    /// Holds 24 instances. Play returns null when the pool hands out none.
    /// </summary>
    public static ObjectPool<SfxInstance> pool = new ObjectPool<SfxInstance>(24, CreateInstance);
    static Dictionary<AudioClip, AudioSource> dictionaryMusic = new Dictionary<AudioClip, AudioSource>();
    static Dictionary<AudioClip, float> dictionaryMusicVolume = new Dictionary<AudioClip, float>();
    static AudioClip audioClipMusic;

    /// <summary>
    /// Get/set sfx volume
    /// </summary>
    public static float volumeSfx
    {
        get { return Settings.Get("sfxVolume", 1f); }
        set { Settings.Set("sfxVolume", value); }
    }

    /// <summary>
    /// Get/set music volume
    /// </summary>
    public static float volumeMusic
    {
        get { return Settings.Get("musicVolume", 1f); }
        set
        {
            Settings.Set("musicVolume", value);
            // Rescales the current track by its own clip volume. Example: music 0.5 × clip 0.8 =
            // 0.4.
            if (audioClipMusic != null && dictionaryMusic[audioClipMusic].isPlaying)
                dictionaryMusic[audioClipMusic].volume = value * dictionaryMusicVolume[audioClipMusic];
        }
    }

    /// <summary>
    /// Create a sfx instance
    /// </summary>
    static SfxInstance CreateInstance()
    {
        SfxInstance sample = new SfxInstance();
        sample.pool = pool;
        return sample;
    }

    /// <summary>
    /// Play a sound effect at the given place
    /// </summary>
    public static SfxInstance Play(AudioClip audioClip, float volume, float delay)
    {
        SfxInstance sample = pool.Get();
        if (sample != null)
        {
            // Effective volume is the sfx setting times the requested volume.
            sample.Play(audioClip, volumeSfx * volume, delay);
            return sample;
        }
        return null;
    }

    /// <summary>
    /// One looping source per clip, created silent and faded in over 0.6 s. Every other audible
    /// track is faded out, paused, dropped from both dictionaries, and its clip unloaded.
    /// </summary>
    public static void PlayMusic(AudioClip audioClip, bool loop, float volume, bool restart = false)
    {
        AudioSource music;



        // if not already playing fade out other ones
        if (!dictionaryMusic.ContainsKey(audioClip))
        {
            GameObject go = new GameObject("music");
            go.transform.parent = Camera.main.transform;
            go.transform.localPosition = Vector3.zero;

            AudioSource sample = go.AddComponent<AudioSource>();
            sample.minDistance = 32;
            sample.maxDistance = 32;
            // Starts at 0 so the fade-in below has something to raise.
            sample.volume = 0f;
            sample.dopplerLevel = 0;

            sample.spatialBlend = 0f;
            sample.clip = audioClip;
            sample.loop = true;
            sample.Play();


            music = sample;
            dictionaryMusic.Add(audioClip, sample);
            dictionaryMusicVolume.Add(audioClip, volume);
        }
        else
        {
            music = dictionaryMusic[audioClip];
            dictionaryMusicVolume[audioClip] = volume;
        }

        // restore stuff
        music.loop = loop;
        if (restart) music.Stop();
        music.Play();
        audioClipMusic = audioClip;

        // fade
        const float time = 0.6f;
        foreach (KeyValuePair<AudioClip, AudioSource> pair in dictionaryMusic)
        {
            // fade in this one
            if (pair.Key == audioClip)
            {
                // DOKill cancels a fade-out still running on this source, along with its removal
                // callback, so a track picked again mid-fade is kept.
                pair.Value.DOKill();
                if (pair.Value.volume < 1f)
                    pair.Value.DOFade(volumeMusic * volume, time).SetUpdate(true);
            }

            // fade out other one and remove them
            else if (pair.Value.volume > 0)
            {
                // Removal happens in OnComplete after the loop has finished, so the dictionary is
                // never changed during enumeration.
                pair.Value.DOFade(0f, time)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        pair.Value.Pause();
                        Debug.Log("Unload Sfx resource " + pair.Key.name);
                        dictionaryMusic.Remove(pair.Key);
                        dictionaryMusicVolume.Remove(pair.Key);
                        if (audioClipMusic == pair.Key) audioClipMusic = null;
                        Resources.UnloadAsset(pair.Key);
                    });
            }
        }
    }

    /// <summary>
    /// The source and its dictionary entries are kept, so a later PlayMusic with the same clip
    /// reuses them.
    /// </summary>
    public static void StopMusic(AudioClip audioClip)
    {
        if (dictionaryMusic.ContainsKey(audioClip))
        {
            dictionaryMusic[audioClip].Pause();
            dictionaryMusic[audioClip].Stop();
        }
    }
}
