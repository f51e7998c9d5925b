// Stand-in for UnityEngine's audio (Unity is not run here): sources keep what the code sets and know what they play;
// a clip is a blank placeholder with no samples (length 0).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { name = ""; }

        internal float length;
    }

    public class AudioSource : Behaviour
    {
        float _playEnd = float.NegativeInfinity, _oneShotEnd = float.NegativeInfinity;
        bool _playing;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;

        // The clip plays until stopped when it loops, else for its length; one-shots play for theirs.
        public bool isPlaying
        {
            get { return (_playing && (loop || Time.time < _playEnd)) || Time.time < _oneShotEnd; }
        }

        public void Play()
        {
            _playing = clip != null;
            _playEnd = Time.time + (clip != null ? clip.length : 0f);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotEnd = float.NegativeInfinity;
        }

        // Plays the clip over whatever plays, without changing this source's clip.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) _oneShotEnd = Mathf.Max(_oneShotEnd, Time.time + clip.length);
        }
    }
}
