// Stand-in for the Unity engine's audio playback (UnityEngine): AudioSource.
namespace UnityEngine
{
    // Plays silently on the unscaled game clock: a clip counts as playing until its length has passed, or until Stop when it loops.
    public class AudioSource : Behaviour
    {
        private float _volume = 1f;
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _pausedAt;

        public AudioClip clip { get; set; }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public int priority { get; set; } = 128;

        public bool playOnAwake { get; set; } = true;

        private float Elapsed
        {
            get { return ((_paused ? _pausedAt : Time.unscaledTime) - _startTime) * Mathf.Abs(pitch); }
        }

        public bool isPlaying
        {
            get { return _playing && !_paused && clip != null && (loop || Elapsed < clip.length); }
        }

        // Playback position in seconds within the clip.
        public float time
        {
            get
            {
                if (!_playing || clip == null)
                {
                    return 0f;
                }
                return loop && clip.length > 0f ? Elapsed % clip.length : Mathf.Min(Elapsed, clip.length);
            }
        }

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.unscaledTime;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (_playing && !_paused)
            {
                _paused = true;
                _pausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _paused = false;
                _startTime += Time.unscaledTime - _pausedAt;
            }
        }
    }
}
