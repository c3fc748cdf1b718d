/*
 * Plays sound effects through a pool of reusable AudioSources, with one clip picked at random for
 * each SFX. The global volume is persisted between sessions. The played volume is the global
 * SfxVolume times the sound's own volume, and changing the global volume recomputes it on every
 * pooled source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SoundDictionary : SerializableDictionary<SFX, SoundProperties>
{
}

public class SoundController : Singleton<SoundController>
{
	[SerializeField]
	public SoundDictionary sounds;
	
	private readonly List<AudioSource> sources = new List<AudioSource>();
    
	public float SfxVolume { get; private set; }

    public override void Awake()
    {
	    base.Awake();
	    SfxVolume = PersistentData.GetFloat("sfxVolume", 0.5f);
    }

    public AudioSource PlayClip(SFX sfx, bool loop = false)
    {
	    SoundProperties properties;
	    if (!sounds.TryGetValue(sfx, out properties) || properties == null || properties.clips.Count == 0)
	    {
		    return null;
	    }

	    AudioSource source = GetAudioSource(true);
	    // With int bounds, Random.Range excludes the maximum, so any index from 0 to Count-1 can
	    // be picked.
	    source.clip = properties.clips[UnityEngine.Random.Range(0, properties.clips.Count)];
	    source.volume = SfxVolume * properties.volume;
	    source.loop = loop;
	    source.Play();

	    return source;
    }

    private AudioSource GetAudioSource(bool sfx)
    {
	    // Reuses the first idle source. New sources persist across scene loads and are never
	    // removed, so the pool grows to the peak number of overlapping sounds.
	    AudioSource source = sources.FirstOrDefault(x => !x.isPlaying);
	    if (source != null)
	    {
		    return source;
	    }
	    
	    GameObject go = new GameObject("AudioSource");
	    source = go.AddComponent<AudioSource>();
	    DontDestroyOnLoad(go);
	    sources.Add(source);
	    return source;
    }

    public void ChangeSfxVolume(float value)
    {
	    SfxVolume = value;
	    PersistentData.SetFloat("sfxVolume", SfxVolume);
	    PersistentData.Save();
	    
	    foreach (var source in sources)
	    {
		    // A source's properties are found by searching for its current clip; a clip that
		    // matches no entry gets volume 1.
		    SoundProperties properties = sounds.Values.FirstOrDefault(x => x != null && x.clips.Contains(source.clip));
		    source.volume = SfxVolume * (properties != null ? properties.volume : 1f);
	    }
    }
}
