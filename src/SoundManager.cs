using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the game's sounds by name: one-shots, named loops and the music, each on its own
/// AudioSource. Sound effects and music go out through the mixer groups whose volumes
/// AudioSettingsManager sets. A name with no clip plays nothing.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [Serializable]
    private class Sound
    {
        public string name;
        public AudioClip[] clips = new AudioClip[0];
    }

    public static SoundManager Instance { get; private set; }

    [SerializeField] private List<Sound> sounds = new List<Sound>();
    [SerializeField] private AudioMixerGroup sfxMixerGroup;
    [SerializeField] private AudioMixerGroup musicMixerGroup;

    private AudioSource musicSource;
    private Dictionary<AudioSource, string> oneShotSources = new Dictionary<AudioSource, string>();
    private Dictionary<string, AudioSource> loopSources = new Dictionary<string, AudioSource>();

    private void Awake()
    {
        Instance = this;
        musicSource = CreateSource(musicMixerGroup);
    }

    /// <summary>
    /// n picks which of the sound's clips plays; past the last clip the last one plays.
    /// </summary>
    public void PlaySound2D(string name, int n = 0)
    {
        AudioClip clip = GetClip(name, n);
        if (clip == null)
        {
            return;
        }

        // A finished one-shot source is reused before a new one is added.
        AudioSource source = null;
        foreach (AudioSource oneShotSource in oneShotSources.Keys)
        {
            if (!oneShotSource.isPlaying)
            {
                source = oneShotSource;
                break;
            }
        }
        if (source == null)
        {
            source = CreateSource(sfxMixerGroup);
        }
        oneShotSources[source] = name;
        source.clip = clip;
        source.loop = false;
        source.Play();
    }

    /// <summary>
    /// An empty or unknown name stops the music. The same music already playing goes on.
    /// </summary>
    public void PlayMusic2D(string name, bool loop)
    {
        AudioClip clip = GetClip(name, 0);
        if (clip == null)
        {
            musicSource.Stop();
            return;
        }
        if (musicSource.isPlaying && musicSource.clip == clip)
        {
            return;
        }
        musicSource.clip = clip;
        musicSource.loop = loop;
        musicSource.Play();
    }

    public void PlaySoundLoop2D(string name)
    {
        AudioClip clip = GetClip(name, 0);
        if (clip == null || LoopingSoundPlayingByName(name))
        {
            return;
        }
        if (!loopSources.TryGetValue(name, out AudioSource source))
        {
            source = CreateSource(sfxMixerGroup);
            loopSources[name] = source;
        }
        source.clip = clip;
        source.loop = true;
        source.Play();
    }

    public void StopSoundLoop2D(string name)
    {
        if (loopSources.TryGetValue(name, out AudioSource source))
        {
            source.Stop();
        }
    }

    public bool IsOneShotSoundPlayingByName(string name)
    {
        foreach (KeyValuePair<AudioSource, string> oneShot in oneShotSources)
        {
            if (oneShot.Value == name && oneShot.Key.isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public bool LoopingSoundPlayingByName(string name)
    {
        return loopSources.TryGetValue(name, out AudioSource source) && source.isPlaying;
    }

    // Run by the caller with StartCoroutine.
    public IEnumerator PlaySound2DWithDelayCoroutine(string name, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlaySound2D(name);
    }

    private AudioClip GetClip(string name, int n)
    {
        Sound sound = sounds.Find(s => s.name == name);
        if (sound == null || sound.clips.Length == 0)
        {
            return null;
        }
        return sound.clips[Mathf.Clamp(n, 0, sound.clips.Length - 1)];
    }

    private AudioSource CreateSource(AudioMixerGroup mixerGroup)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.outputAudioMixerGroup = mixerGroup;
        return source;
    }
}
