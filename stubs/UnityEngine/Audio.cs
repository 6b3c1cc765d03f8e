// Stand-in for the Unity engine: audio (sources keep their state and timing and play nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        readonly float len;

        // Host: a silent clip of this length in seconds.
        public AudioClip(string name, float length) { this.name = name; len = length; }

        public float length => len;
    }

    public class AudioSource : Behaviour
    {
        // Host: what was played, one line each ("Play NAME", "PlayOneShot NAME"), the last 200.
        public static readonly List<string> HostLog = new();

        AudioClip c;
        bool playing, paused;
        float start, pausedAt;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        // A new clip stops what was playing.
        public AudioClip clip
        {
            get => c;
            set { if (!ReferenceEquals(c, value)) { playing = paused = false; } c = value; }
        }

        float Elapsed => Time.time - start;

        // Playing from Play until Stop, Pause, or the clip's end (scaled time) unless looping.
        public bool isPlaying => playing && c != null && (loop || Elapsed < c.length);

        // Seconds into the clip.
        public float time
        {
            get
            {
                if (paused) return pausedAt;
                if (!isPlaying) return 0f;
                return loop && c.length > 0 ? Elapsed % c.length : Elapsed;
            }
        }

        // Play resumes a paused source, else starts from the beginning.
        public void Play()
        {
            if (c == null) return;
            start = paused ? Time.time - pausedAt : Time.time;
            paused = false;
            playing = true;
            Record("Play " + c.name);
        }

        public void Pause()
        {
            if (!isPlaying) return;
            pausedAt = time;
            paused = true;
            playing = false;
        }

        public void Stop() { playing = paused = false; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) Record("PlayOneShot " + clip.name);
        }

        static void Record(string line)
        {
            HostLog.Add(line);
            if (HostLog.Count > 200) HostLog.RemoveAt(0);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
