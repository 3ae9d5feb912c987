/*
 * Chooses one music track at a time by priority and cross-fades the child AudioSources toward it.
 * Add and remove calls edit a name-keyed table of entries and recompute the highest-priority one.
 * Each frame, Update matches that entry to the child source with the same GameObject name, plays
 * it and fades it in, and fades every other source out.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour {

    class Music
    {
		public string name;
		public int priority;
		public bool loop;
		public float localVolume;
    }

    private Music highestMusic = null;
    private float lastTime;

    public float fadePeriod = 4.0f;
    private Dictionary<string, Music> musics = new Dictionary<string, Music>();
    private Dictionary<string, AudioSource> audioSources = new Dictionary<string, AudioSource>();

    void Awake () {

		lastTime = Time.realtimeSinceStartup;

		AddMusic("oceanTheme", 0);

		UpdateHighestMusic();

		// Child sources are keyed by GameObject name and start silent. Their names must be
		// distinct, because Dictionary.Add throws on a repeated key.
		for(int i= 0 ; i < transform.childCount ; i++)
		{
			AudioSource audioSource = transform.GetChild(i).GetComponent<AudioSource>();
			if(audioSource != null)
			{
                audioSources.Add(audioSource.name, audioSource);
				audioSource.volume = 0.0f;
			}
		}
	}
	
	private void UpdateHighestMusic ()
    {
		// Starting at -1 with a strict comparison means an entry with negative priority is never
		// chosen. On a tie, the first key met in enumeration wins, and an empty table leaves
		// highestMusic null.
		int highestPriority = -1;
		string highestMusicName = string.Empty;
		foreach (string key in musics.Keys) {
			if (musics[key].priority > highestPriority)
            {
				highestMusicName = key;
				highestPriority = musics[key].priority;
			}
		}
		if (highestMusicName != string.Empty)
        {
			highestMusic = musics[highestMusicName];
        }
        else
        {
            highestMusic = null;
        }
	}

    public void AddMusic(string name, int priority)
    {
        AddMusic(name, priority, true);
    }

    public void AddMusic(string name, int priority, bool loop)
    {
        // A null or already present name adds nothing and keeps the existing priority and loop
        // flag.
        if (name != null && !musics.ContainsKey(name))
        {
			
			Music music = new Music();
			music.name = name;
			music.priority = priority;
            music.loop = loop;
			music.localVolume = 1.0f;
			musics.Add(name, music);
            Debug.Log("AddMusic " + name);
        }
		UpdateHighestMusic();
	}
	
	public void RemoveMusic(string name)
    {
        Debug.Log("RemoveMusic " + name);

        if (musics.ContainsKey(name))
        {
            musics.Remove(name);
        }
		
		UpdateHighestMusic();
    }

    public void RemoveAllMusics ()
    {
        musics.Clear();
		UpdateHighestMusic();
    }

    public void StopAllMusics ()
    {
        // Only playback stops. If a music is still chosen, Update calls Play on its source again
        // on the next frame.
        List<string> keys = new List<string>(audioSources.Keys);
        for(int i = 0 ; i < keys.Count ; i++)
        {
            audioSources[keys[i]].Stop();
        }
    }

    void Update ()
    {
		List<string> keys = new List<string>(audioSources.Keys);

		for(int i= 0 ; i < keys.Count; i++)
		{
			if(highestMusic != null && highestMusic.name == audioSources[keys[i]].name)
			{
				if(!audioSources[keys[i]].isPlaying)
					audioSources[keys[i]].Play();
				
				// Volume moves by deltaTime / fadePeriod per frame, clamped to 0..1. With
				// fadePeriod 4 and 0.02 s frames, each step is 0.005, so a full fade takes 4
				// seconds.
				audioSources[keys[i]].volume = Mathf.Clamp(audioSources[keys[i]].volume + (Time.deltaTime / fadePeriod), 0.0f, 1.0f);
			}
			else
			{
				audioSources[keys[i]].volume = Mathf.Clamp(audioSources[keys[i]].volume - (Time.deltaTime / fadePeriod), 0.0f, 1.0f);
			}
		}
    }

    public static MusicManager Get () {
		
		// The component comes from the object tagged MusicManager, and the prefab is instantiated
		// from Resources when no tagged object is found.
		GameObject go = GameObject.FindGameObjectWithTag("MusicManager");
		if(go == null)
			go = Instantiate(Resources.Load("Prefabs/Utils/Managers/musicManager")) as GameObject;
		return go.GetComponent<MusicManager>();
    }
}
