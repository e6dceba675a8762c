// Stand-in for the engine (UnityEngine): audio clips and sources that keep time (no sound), for running the game's scripts off the engine.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Host hook: a blank clip of the given length in seconds.
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    // Plays by advancing its time each frame; stops when the time passes the clip's length.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        private bool playing;
        private float timeValue;

        public bool isPlaying { get { return playing; } }

        public float time
        {
            get { return timeValue; }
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
            if (timeValue >= clip.length)
            {
                Stop();
            }
        }
    }
}
