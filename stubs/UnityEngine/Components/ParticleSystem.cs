// Stand-in for the Unity engine's particle system (UnityEngine): ParticleSystem and its main module.
namespace UnityEngine
{
    // Emits nothing; a played system is alive for its duration (for ever when it loops) on the game clock.
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop
            {
                get { return _system._loop; }
                set { _system._loop = value; }
            }

            public float duration
            {
                get { return _system._duration; }
                set { _system._duration = value; }
            }
        }

        // Scenes would set these per effect; here effects are one-shot by default so pooled ones come back.
        private bool _loop;
        private float _duration = 5f;
        private bool _playing;
        private float _startTime;

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public bool isPlaying
        {
            get { return _playing && (_loop || Time.time - _startTime < _duration); }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
            {
                system._playing = true;
                system._startTime = Time.time;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            if (!withChildren)
            {
                return isPlaying;
            }
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                if (system.isPlaying)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
