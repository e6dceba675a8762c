/*
 * Keeps one music player alive across scene loads and plays randomly chosen tracks back to back,
 * avoiding recent ones. Update starts the next track when the clip stops while started is set.
 * Stop and Play also store the paused choice in Settings.MusicPaused.
 */
using UnityEngine;
using System;

using System.Linq;

public class MusicManager : MonoBehaviour {

    public MusicTrack[] tracks;

    /// <summary>
    /// Holds track index plus one, oldest first, so 0 marks an empty slot.
    /// </summary>
    private static readonly int[] RecentTracks = new int[MaxRecentTracks];

    private const int MaxRecentTracks = 3;

    /// <summary>
    /// Static, so music is started at most once per run even if StartPlaying repeats.
    /// </summary>
    private static bool initialized = false;

    public MusicTrack CurrentTrack { get; set; }

    private AudioSource source;
    public AudioSource Source
    {
        get { return source; }
    }

    public static MusicManager _instance;

	// Use this for initialization
	void Awake () {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A later copy removes itself, leaving the first instance as _instance.
            Destroy(gameObject);
        }
        source = GetComponent<AudioSource>();
    }

    public void StartPlaying() {
        if (!initialized) {
            initialized = true;

            if (!Settings.MusicPaused) {
                Play();
            }
        }
    }

	public void NextTrack()
    {
        var count = tracks.Length;
        int trackIdx;
        // Only the latest count - 1 entries (at most MaxRecentTracks) count as recent, so with
        // three tracks or fewer one track is always free.
        do
        {
            trackIdx = UnityEngine.Random.Range(0, count);
        } while (RecentTracks.Skip(MaxRecentTracks - Math.Min(MaxRecentTracks, count - 1)).Contains(trackIdx + 1));
        // Shift out the oldest entry, then store the new pick at the end.
        for (int i = 0; i < MaxRecentTracks - 1; ++i)
        {
            RecentTracks[i] = RecentTracks[i + 1];
        }
        RecentTracks[MaxRecentTracks - 1] = trackIdx + 1;

        CurrentTrack = tracks[trackIdx];
        source.clip = CurrentTrack.track;
        source.Play();
        started = true;
	}

    public void Stop()
    {
        Settings.MusicPaused = true;
        source.Stop();
        started = false;
        CurrentTrack = null;
    }

    public void Play()
    {
        Settings.MusicPaused = false;
        if (!started) {
            NextTrack();
        }
    }

    internal void Toggle()
    {
        if (started)
        {
            Stop();
        }
        else
        {
            Play();
        }
    }

    private bool started;

	// Update is called once per frame
	void Update () {
	    if(started && !source.isPlaying) {
            NextTrack();
        }
	}

    [Serializable]
    public class MusicTrack
    {
        [SerializeField]
        public AudioClip track;
        [SerializeField]
        public string title;
        [SerializeField]
        public TextAsset credits;
    }
}
