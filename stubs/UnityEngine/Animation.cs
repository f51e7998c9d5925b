// Stand-in for Unity's legacy Animation component (Unity is not run here): it keeps one state per clip name asked for
// and which of them play; a clip is a blank placeholder (length 0).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        internal AnimationClip() { name = ""; }

        internal float length;
    }

    public class AnimationState
    {
        internal bool enabled;
        internal float startedAt;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
    }

    public class AnimationEvent
    {
        public string stringParameter { get; set; } = "";
        public AnimationState animationState { get; internal set; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();
        readonly Queue<string> _queued = new Queue<string>();

        // The state of the clip of that name, made for a blank clip the first time it is named.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s = _states.Find(x => x.name == name);
                if (s == null)
                {
                    s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
                    _states.Add(s);
                }
                return s;
            }
        }

        public IEnumerator GetEnumerator() { return _states.ToArray().GetEnumerator(); }

        public bool IsPlaying(string name)
        {
            Advance();
            AnimationState s = _states.Find(x => x.name == name);
            return s != null && s.enabled;
        }

        // Fades the named clip in and the others out (at once here: no time passes inside a blend).
        public void CrossFade(string name)
        {
            _queued.Clear();
            Switch(name);
        }

        // Plays the named clip once those playing now have run their length.
        public void PlayQueued(string name)
        {
            _queued.Enqueue(name);
            Advance();
        }

        public void Stop()
        {
            _queued.Clear();
            Switch(null);
        }

        void Switch(string name)
        {
            foreach (AnimationState s in _states)
            {
                s.enabled = false;
                s.weight = 0f;
            }
            if (name == null) return;
            AnimationState target = this[name];
            target.enabled = true;
            target.weight = 1f;
            target.startedAt = Time.time;
        }

        void Advance()
        {
            while (_queued.Count > 0)
            {
                AnimationState playing = _states.Find(s => s.enabled);
                if (playing != null && Time.time < playing.startedAt + playing.clip.length / Mathf.Max(playing.speed, 1e-6f)) return;
                Switch(_queued.Dequeue());
            }
        }
    }
}
