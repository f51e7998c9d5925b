// Stand-in for UnityEngine's audio (Unity is not run here): sources keep what the code sets and know what they play;
// a clip is a blank placeholder with no samples (length 0). A source writes one line, `sound <clip> <volume>`, as a
// clip starts to be heard (Play, PlayOneShot) and as the volume of the clip it plays turns to or from 0.
using System;
using System.Globalization;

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
        [SerializeField] float m_volume = 1f;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }

        public float volume
        {
            get { return m_volume; }
            set
            {
                bool heard = m_volume > 0f;
                m_volume = value;
                if (_playing && isPlaying && heard != value > 0f) Heard(clip, value);
            }
        }

        // The clip plays until stopped when it loops, else for its length; one-shots play for theirs.
        public bool isPlaying
        {
            get { return (_playing && (loop || Time.time < _playEnd)) || Time.time < _oneShotEnd; }
        }

        public void Play()
        {
            _playing = clip != null;
            _playEnd = Time.time + (clip != null ? clip.length : 0f);
            if (_playing && m_volume > 0f) Heard(clip, m_volume);
        }

        public void Stop()
        {
            _playing = false;
            _oneShotEnd = float.NegativeInfinity;
        }

        // Plays the clip over whatever plays, without changing this source's clip.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            _oneShotEnd = Mathf.Max(_oneShotEnd, Time.time + clip.length);
            if (m_volume * volumeScale > 0f) Heard(clip, m_volume * volumeScale);
        }

        static void Heard(AudioClip clip, float volume)
        {
            Console.WriteLine("sound " + clip.name + " " + volume.ToString("0.##", CultureInfo.InvariantCulture));
        }
    }
}
