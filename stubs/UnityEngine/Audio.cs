// Stand-in for the engine (UnityEngine): audio clips and sources that keep time (no sound), for running the game's scripts off the engine.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip()
        {
        }

        // Host hook: a blank clip of the given length in seconds.
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    public class AudioBehaviour : Behaviour
    {
    }

    // Plays by advancing its time each frame; stops when the time passes the clip's length.
    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool playOnAwake = true;

        private bool playing;
        private float timeValue;

        public bool isPlaying { get { return playing; } }

        public float time
        {
            get { return timeValue; }
            set { timeValue = Math.Max(0f, value); }
        }

        public void Play()
        {
            timeValue = 0f;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            timeValue = 0f;
        }

        public void Pause() { playing = false; }

        public void UnPause() { playing = true; }

        protected internal override void OnEngineFrame()
        {
            base.OnEngineFrame();
            if (!playing)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            timeValue += Time.unscaledDeltaTime;
            float length = clip.length;
            if (timeValue >= length)
            {
                if (loop && length > 0f)
                {
                    timeValue %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
