// Stand-in for UnityEngine's particle systems (Unity is not run here): plain objects that keep what the code sets
// and know how long they emit and how long their particles live; a blank placeholder draws nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Unity's defaults for a new system: it emits for Duration seconds, and each particle lives StartLifetime.
        const float Duration = 5f;
        const float StartLifetime = 5f;
        float _emitEnd = float.NegativeInfinity, _clearedAt = float.NegativeInfinity;
        bool _started;

        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public float startSize { get; set; } = 1f;
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public bool enableEmission { get; set; } = true;

        public void Play()
        {
            _started = true;
            _emitEnd = Time.time + Duration;
        }

        // Removes the particles emitted so far.
        public void Clear() { _clearedAt = Time.time; }

        // Still emitting, or particles emitted since the last Clear still live.
        public bool IsAlive()
        {
            if (!_started && playOnAwake) Play();
            return _emitEnd > _clearedAt && Time.time < _emitEnd + StartLifetime;
        }
    }

    public struct Particle
    {
        public Vector3 position { get; set; }
    }

    // Unity's legacy emitter: the particles it holds, read and written back whole.
    public class ParticleEmitter : Component
    {
        Particle[] _particles = new Particle[0];

        public Particle[] particles
        {
            get { return (Particle[])_particles.Clone(); }
            set { _particles = value == null ? new Particle[0] : (Particle[])value.Clone(); }
        }
    }
}
