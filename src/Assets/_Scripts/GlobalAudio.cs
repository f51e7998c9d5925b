/*
 * Plays pooled sound effects and cross-faded looping music, chosen by group name through the
 * AudioClipRegistry on the same object. Awake builds a fixed pool of effect sources and two
 * looping music sources, then reads stored volumes. Play and PlayMusic ask the registry for a clip
 * name, use the clip cache on a hit, and otherwise load the clip in a coroutine that caches it and
 * then calls the matching internal player. Music changes start the new source silent and fade it
 * up while playing sources fade down and are stopped later. Volumes go to LocalStorage whenever
 * the properties are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Utils;
using UnityEngine;

/// <summary>
/// The GlobalAudio class controls highlevel functions to playback sounds and musics
/// To play short running fx sounds use global function Play(string name) with the
/// appropriated key. Long running music may be played using PlayMusic(string name),
/// using also a key.
/// </summary>
public class GlobalAudio : MonoBehaviour
{

    /// <summary>
    /// Read once in Awake to size the effect pool and again by GetAvailableSource as the loop
    /// bound.
    /// </summary>
    public int SoundFxPoolSize = 5;

    private AudioClipRegistry _registry;
    private List<AudioSource> _soundFxPool;
    /// <summary>
    /// Clip name to loaded clip, shared by effects and music; filled by LoadClip and emptied by
    /// ClearClipCache.
    /// </summary>
    private Dictionary<string, AudioClip> _clipCache;
    /// <summary>
    /// Always two looping sources, so one can fade in while the other fades out.
    /// </summary>
    private List<AudioSource> _musicPool;
    private float _soundFxVolume;
    private float _musicVolume;
    /// <summary>
    /// Filled lazily by the Instance getter; Awake does not assign it.
    /// </summary>
    static private GlobalAudio _instance;

    public void Awake()
    {
        // The object and its child sources survive scene loads, so the pools and cache persist
        // across scenes.
        DontDestroyOnLoad(gameObject);

        _registry = GetComponent<AudioClipRegistry>();

        // Initialize sfx pool
        _soundFxPool = new List<AudioSource>();
        _clipCache = new Dictionary<string, AudioClip>();
        for (int i = 0; i < SoundFxPoolSize; i++)
        {
            GameObject go = new GameObject("SoundFXSource");
            go.transform.parent = transform;
            AudioSource s = go.AddComponent<AudioSource>();
            _soundFxPool.Add(s);
        }

        // Initialize music pool
        _musicPool = new List<AudioSource>();
        for (int i = 0; i < 2; i++)
        {
            GameObject go = new GameObject("MusicSource");
            go.transform.parent = transform;
            AudioSource s = go.AddComponent<AudioSource>();
            s.loop = true;
            _musicPool.Add(s);
        }

        // Runs after the music pool exists, because the MusicVolume setter it may call walks that
        // pool.
        LoadFromPreferences();
    }

    /// <summary>
    /// The static entry points all go through Instance, which finds the scene object on first use.
    /// </summary>
    public static void Play(string clipName)
    {
        Instance.PlayClip(clipName);
    }

    public static void PlayMusic(string clipName)
    {
        Instance.PlayMusicClip(clipName);
    }

    public static void StopMusic()
    {
        Instance.StopMusicClip();
    }

    public static void ClearCache()
    {
        Instance.ClearClipCache();
    }


    /// <summary>
    /// Any cached clip assigned to a music source is kept loaded so current music keeps playing;
    /// every other cached clip is unloaded. The cache is then replaced, so later requests for a
    /// kept clip reload it through LoadClip.
    /// </summary>
    public void ClearClipCache()
    {
        // Unload any clips not used by music if we are clearing sound fx
        foreach (KeyValuePair<string, AudioClip> kvp in _clipCache)
        {
            bool useClip = false;
            foreach (AudioSource source in _musicPool)
            {
                if (source.clip == kvp.Value)
                {
                    useClip = true;
                    break;
                }
            }

            if (!useClip)
            {
                Resources.UnloadAsset(kvp.Value);
            }
        }

        // A new dictionary replaces the old one instead of calling Clear inside the foreach, which
        // would break the enumeration.
        _clipCache = new Dictionary<string, AudioClip>();
    }

    public void PlayClip(string groupName)
    {
        if (string.IsNullOrEmpty(groupName))
        {
            return;
        }

        // The registry picks one clip name from the group; an empty or null result plays nothing.
        string clipName = _registry.SelectClipFromGroup(groupName);
        if (!string.IsNullOrEmpty(clipName))
        {
            if (_clipCache.ContainsKey(clipName))
            {
                PlayClipInternal(_clipCache[clipName]);
            }
            else
            {
                // On a miss the clip plays only after the asynchronous load finishes, so the first
                // play of a clip is delayed.
                StartCoroutine(LoadClip(clipName, PlayClipInternal));
            }
        }
    }

    void PlayClipInternal(AudioClip clip)
    {
        // A muted effect volume returns early, so nothing is played and no pool source is claimed.
        if (_soundFxVolume == 0)
        {
            return;
        }

        AudioSource source = GetAvailableSource(clip.name);
        if (source == null)
        {
            // Also logged when the same clip is already playing, because GetAvailableSource
            // returns null in that case as well.
            Debug.LogWarning("Global audio pool is busy");
            return;
        }

        source.clip = clip;
        // PlayOneShot plays at SoundFxVolume; setting source.clip first lets GetAvailableSource
        // match this source by clip name.
        source.PlayOneShot(clip, SoundFxVolume);
    }

    public void StopMusicClip()
    {
        foreach (AudioSource source in _musicPool)
        {
            source.Stop();
            // Clearing the clip lets ClearClipCache unload the former music clip.
            source.clip = null;
        }
    }

    public void PlayMusicClip(string groupName)
    {
        string clipName = _registry.SelectClipFromGroup(groupName);
        // Only null is rejected here, unlike PlayClip, which also rejects empty names.
        if (clipName != null)
        {
            if (_clipCache.ContainsKey(clipName))
            {
                PlayMusicClipInternal(_clipCache[clipName]);
            }
            else
            {
                StartCoroutine(LoadClip(clipName, PlayMusicClipInternal));
            }
        }
    }

    void PlayMusicClipInternal(AudioClip clip)
    {
        StartCoroutine(PlayMusicClipInternalCo(clip));
    }

    /// <summary>
    /// Cross-fades to the new clip. Example with one source playing track A and B requested: the
    /// playing source joins fadeOut, the idle one becomes toPlay, B starts at volume 0 and rises to
    /// the music volume over one second while A falls to 0, and A is stopped after 1.5 seconds. If
    /// both sources are playing, as during an earlier fade, the later one is reused at once and
    /// only the earlier one fades.
    /// </summary>
    private IEnumerator PlayMusicClipInternalCo(AudioClip clip)
    {
        List<AudioSource> fadeOut = new List<AudioSource>();
        AudioSource toPlay = null;
        foreach (AudioSource source in _musicPool)
        {
            if (source.isPlaying)
            {
                fadeOut.Add(source);
            }
            else if (toPlay == null)
            {
                toPlay = source;
            }
        }

        if (toPlay == null)
        {
            // Reached only when every music source is playing, so fadeOut holds both and its last
            // entry is reused.
            toPlay = fadeOut[fadeOut.Count-1];
            fadeOut.Remove(toPlay);
        }

        toPlay.Stop();
        toPlay.clip = clip;

        if (fadeOut.Count == 0)
        {
            // Nothing else was playing, so the new clip starts at full music volume without a
            // fade.
            toPlay.volume = _musicVolume;
        }
        else
        {
            toPlay.volume = 0;
            GameObject fadeObject = toPlay.gameObject;
            Hashtable fadeParams = new Hashtable();
            fadeParams.Add("audiosource", toPlay);
            fadeParams.Add("volume", _musicVolume);
            fadeParams.Add("time", 1f);
            fadeParams.Add("easetype", iTween.EaseType.linear);
            StartCoroutine(iTween.AudioTo(fadeObject, fadeParams));
        }

        toPlay.Play();

        foreach (AudioSource source in fadeOut)
        {
            GameObject fadeObject = source.gameObject;
            Hashtable fadeParams = new Hashtable();
            fadeParams.Add("audiosource", source);
            fadeParams.Add("volume", 0);
            fadeParams.Add("time", 1f);
            fadeParams.Add("easetype", iTween.EaseType.linear);
            StartCoroutine(iTween.AudioTo(fadeObject, fadeParams));
        }

        // Waits longer than the one-second fade so the faded sources reach zero before they are
        // stopped.
        yield return new WaitForSeconds(1.5f);
        foreach (AudioSource source in fadeOut)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Waits on the registry's asynchronous load; a null result logs a warning, skips the callback
    /// and caches nothing. When two loads of one name overlap, the first to finish fills the cache
    /// and the second does not replace it, though both callbacks still run.
    /// </summary>
    IEnumerator LoadClip(string clipName, Action<AudioClip> callback)
    {
        AsyncRoutine<AudioClip> loadCall = _registry.GetClip(clipName);
        yield return StartCoroutine(loadCall);

        if (loadCall.Value == null)
        {
            Debug.LogWarning("Couldn't find clip " + clipName);
            yield break;
        }

        AudioClip clip = loadCall.Value;
        if (!_clipCache.ContainsKey(clipName))
        {
            _clipCache.Add(clipName, clip);
        }

        if (callback != null)
        {
            callback(clip);
        }
    }

    private void LoadFromPreferences()
    {
        // Only the music key is checked; when it is missing both volumes default to 1 through the
        // setters, which also store them, so later runs take the else branch.
        if (!LocalStorage.Instance.HasKey("MusicVolume"))
        {
            MusicVolume = 1;
            SoundFxVolume = 1;
        }
        else
        {
            _soundFxVolume = LocalStorage.Instance.LoadFloat("SoundFxVolume");
            _musicVolume = LocalStorage.Instance.LoadFloat("MusicVolume");
        }
    }

    /**
	 * Searches for an AudioSource in the _soundFxPool that isn't playing anything at this moment
	 */
    private AudioSource GetAvailableSource(string clipName)
    {
        // Ends as the last idle source, or null. Example with five sources: idle, playing "boom",
        // idle, playing "hit", idle, asked for "click": returns the fifth. Asked for "hit":
        // returns null, even though idle sources were seen before it.
        AudioSource source = null;
        for (int i = 0; i < SoundFxPoolSize; i++)
        {
            AudioSource s = _soundFxPool[i];
            if (!s.isPlaying)
            {
                source = s;
            }
            else if (s.clip.name == clipName)
            {
                // A matching clip already playing cancels the search, so one clip never plays
                // twice at once.
                source = null;
                break;
            }
        }

        return source;
    }

    public float SoundFxVolume
    {
        get
        {
            return _soundFxVolume;
        }

        set
        {
            _soundFxVolume = value;
            // Stored at once, so every change persists without a separate save.
            LocalStorage.Instance.StoreFloat("SoundFxVolume", value);
        }
    }

    public float MusicVolume
    {
        get
        {
            return _musicVolume;
        }

        set
        {
            _musicVolume = value;

            // Only sources currently playing take the new volume; a stopped source gets its volume
            // when PlayMusicClipInternalCo next starts it.
            foreach (AudioSource source in _musicPool)
            {
                if (source.isPlaying)
                {
                    source.volume = _musicVolume;
                }
            }

            LocalStorage.Instance.StoreFloat("MusicVolume", value);
        }
    }

    public static GlobalAudio Instance
    {
        get
        {
            if (_instance == null)
            {
                // Null when no GlobalAudio exists in the loaded scenes; the static methods then
                // fail on the null reference.
                _instance = (GlobalAudio)FindObjectOfType(typeof(GlobalAudio));
            }
            return _instance;
        }
    }
}
