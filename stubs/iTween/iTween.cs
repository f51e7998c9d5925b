// Stand-in for the iTween tweening library (outside library; Unity is not run here). Each call adds an iTween
// component to the target that animates it frame by frame from Update with Time.deltaTime, and returns an IEnumerator
// that runs until the tween ends or is stopped, so `yield return StartCoroutine(iTween.MoveTo(...))` waits for it.
// Arguments (keys in any case): time (default 1) or speed, delay, easetype (enum or its name, default easeOutExpo),
// looptype (none, loop, pingPong), name, islocal; onstart/onupdate/oncomplete (a method name sent to
// on...target, default the target, with on...params; or an Action<object>). ValueTo sends each value to onupdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Animates a target's position, scale, rotation, material colours, audio volume or a bare value
/// through one component added per call, kept in a shared list so the Stop methods can find it.
/// Start values are read by the setup closure on the first frame after the delay, not at the call,
/// except in MoveFrom and FadeFrom, which set the target at once. Each Update then eases the
/// clamped progress (punch and shake use their own curve), applies it and sends callbacks, and at
/// the end loops, reverses for pingPong, or destroys the component.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        /// <summary>
        /// This stub has fewer ease types than the library: names such as easeInOutQuad,
        /// easeInCubic or easeInBounce are missing, so passing one of them by name makes Enum.Parse
        /// throw when the tween is launched.
        /// </summary>
        linear, spring, easeInQuad, easeOutQuad, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo,
        easeInCirc, easeOutBounce, easeOutElastic, easeInOutElastic
    }

    public enum LoopType { none, loop, pingPong }

    static readonly List<iTween> s_tweens = new List<iTween>();

    Hashtable _args;
    Func<iTween, Action<float>> _setup;
    Action<float> _apply;
    string _name;
    float _time, _delay, _elapsed;
    EaseType _ease;
    LoopType _loop;
    bool _ownCurve, _sendsValue, _started, _reverse, _finished;

    public static Hashtable Hash(params object[] args)
    {
        // An odd count of arguments silently drops the last one in this stub, where the library
        // logs an error and returns null.
        var h = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            h[args[i]] = args[i + 1];
        return h;
    }

    #region Tweens

    public static IEnumerator MoveTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            Vector3 from = t.GetPosition(), to = t.VectorArg("position", from, tr => t.Local ? tr.localPosition : tr.position);
            t.UseSpeed(Vector3.Distance(from, to));
            return e => t.SetPosition(from + (to - from) * e);
        });
    }

    public static IEnumerator MoveFrom(GameObject target, Hashtable args)
    {
        args = Normalize(args);
        Transform tr = target.transform;
        bool local = args["islocal"] is bool && (bool)args["islocal"];
        Vector3 to = local ? tr.localPosition : tr.position;
        Vector3 from = VectorArg(args, "position", to, x => local ? x.localPosition : x.position);
        if (local) tr.localPosition = from; else tr.position = from;
        return Launch(target, args, false, t =>
        {
            t.UseSpeed(Vector3.Distance(from, to));
            return e => t.SetPosition(from + (to - from) * e);
        });
    }

    public static IEnumerator MoveBy(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            // The library's space argument is not read here: the amount is always turned by the
            // target's rotation, as the library does with its default of the target's own axes.
            Vector3 delta = t.transform.rotation * t.VectorArg("amount", Vector3.zero, null);
            float done = 0f;
            t.UseSpeed(delta.magnitude);
            // Each frame it moves on by the eased share of the amount not yet moved, so it goes along with its parent.
            return e => { t.transform.position += delta * (e - done); done = e; };
        });
    }

    public static IEnumerator MoveBy(GameObject target, Vector3 amount, float time)
    {
        return MoveBy(target, Hash("amount", amount, "time", time));
    }

    public static IEnumerator ScaleTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            Vector3 from = t.transform.localScale, to = t.VectorArg("scale", from, tr => tr.localScale);
            t.UseSpeed(Vector3.Distance(from, to));
            return e => t.transform.localScale = from + (to - from) * e;
        });
    }

    public static IEnumerator ScaleTo(GameObject target, Vector3 scale, float time)
    {
        return ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static IEnumerator ScaleBy(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            Vector3 from = t.transform.localScale, to = Vector3.Scale(from, t.VectorArg("amount", Vector3.one, null));
            t.UseSpeed(Vector3.Distance(from, to));
            return e => t.transform.localScale = from + (to - from) * e;
        });
    }

    public static IEnumerator RotateTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            Vector3 from = t.Local ? t.transform.localEulerAngles : t.transform.eulerAngles;
            Vector3 to = t.VectorArg("rotation", from, tr => t.Local ? tr.localEulerAngles : tr.eulerAngles);
            Vector3 turn = new Vector3(Turn(from.x, to.x), Turn(from.y, to.y), Turn(from.z, to.z));
            t.UseSpeed(turn.magnitude);
            return e =>
            {
                Vector3 v = from + turn * e;
                if (t.Local) t.transform.localEulerAngles = v; else t.transform.eulerAngles = v;
            };
        });
    }

    public static IEnumerator ColorTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            Material[] materials = t.GetComponentsInChildren<Renderer>().Select(r => r.material).ToArray();
            Color[] from = materials.Select(m => m.color).ToArray();
            Color[] to = from.Select(c => t.ColorArg(c)).ToArray();
            return e =>
            {
                for (int i = 0; i < materials.Length; i++)
                    materials[i].color = from[i] + (to[i] - from[i]) * e;
            };
        });
    }

    public static IEnumerator FadeTo(GameObject target, float alpha, float time)
    {
        return ColorTo(target, Hash("a", alpha, "time", time));
    }

    public static IEnumerator FadeFrom(GameObject target, float alpha, float time)
    {
        Material[] materials = target.GetComponentsInChildren<Renderer>().Select(r => r.material).ToArray();
        float[] to = materials.Select(m => m.color.a).ToArray();
        foreach (Material m in materials)
            m.color = new Color(m.color.r, m.color.g, m.color.b, alpha);
        return Launch(target, Hash("time", time), false, t => e =>
        {
            for (int i = 0; i < materials.Length; i++)
            {
                Color c = materials[i].color;
                materials[i].color = new Color(c.r, c.g, c.b, alpha + (to[i] - alpha) * e);
            }
        });
    }

    public static IEnumerator AudioTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            AudioSource source = t._args["audiosource"] as AudioSource ?? t.GetComponent<AudioSource>();
            float from = source != null ? source.volume : 0f, to = t._args.ContainsKey("volume") ? ToFloat(t._args["volume"]) : from;
            return e => { if (source != null) source.volume = from + (to - from) * e; };
        });
    }

    public static IEnumerator ValueTo(GameObject target, Hashtable args)
    {
        return Launch(target, args, false, t =>
        {
            t._sendsValue = true;
            object from = t._args["from"], to = t._args["to"];
            if (from is Color || to is Color)
            {
                Color a = (Color)from, b = (Color)to;
                return e => t.Callback("onupdate", a + (b - a) * e);
            }
            if (from is Vector3 || to is Vector3)
            {
                Vector3 a = (Vector3)from, b = (Vector3)to;
                t.UseSpeed(Vector3.Distance(a, b));
                return e => t.Callback("onupdate", a + (b - a) * e);
            }
            float x = ToFloat(from), y = ToFloat(to);
            t.UseSpeed(Mathf.Abs(y - x));
            return e => t.Callback("onupdate", x + (y - x) * e);
        });
    }

    public static IEnumerator PunchScale(GameObject target, Hashtable args)
    {
        return Launch(target, args, true, t =>
        {
            Vector3 from = t.transform.localScale, amount = t.VectorArg("amount", Vector3.zero, null);
            return p => t.transform.localScale = from + amount * Punch(p);
        });
    }

    public static IEnumerator PunchScale(GameObject target, Vector3 amount, float time)
    {
        return PunchScale(target, Hash("amount", amount, "time", time));
    }

    public static IEnumerator PunchPosition(GameObject target, Hashtable args)
    {
        return Launch(target, args, true, t =>
        {
            Vector3 from = t.GetPosition(), amount = t.VectorArg("amount", Vector3.zero, null);
            return p => t.SetPosition(from + amount * Punch(p));
        });
    }

    public static IEnumerator PunchPosition(GameObject target, Vector3 amount, float time)
    {
        return PunchPosition(target, Hash("amount", amount, "time", time));
    }

    public static IEnumerator PunchRotation(GameObject target, Vector3 amount, float time)
    {
        return Launch(target, Hash("amount", amount, "time", time), true, t =>
        {
            Vector3 from = t.transform.localEulerAngles;
            return p => t.transform.localEulerAngles = from + amount * Punch(p);
        });
    }

    public static IEnumerator ShakePosition(GameObject target, Vector3 amount, float time)
    {
        return Launch(target, Hash("amount", amount, "time", time), true, t =>
        {
            Vector3 from = t.transform.position;
            return p => t.transform.position = from + Shake(amount, p);
        });
    }

    public static IEnumerator ShakeRotation(GameObject target, Vector3 amount, float time)
    {
        return Launch(target, Hash("amount", amount, "time", time), true, t =>
        {
            Vector3 from = t.transform.localEulerAngles;
            return p => t.transform.localEulerAngles = from + Shake(amount, p);
        });
    }

    #endregion

    #region Stopping

    public static void Stop()
    {
        foreach (iTween t in s_tweens.ToList())
            t.Finish();
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponents<iTween>())
            t.Finish();
    }

    public static void StopByName(string name)
    {
        foreach (iTween t in s_tweens.Where(t => t._name == name).ToList())
            t.Finish();
    }

    public static void StopByName(GameObject target, string name)
    {
        foreach (iTween t in target.GetComponents<iTween>().Where(t => t._name == name))
            t.Finish();
    }

    #endregion

    /// <summary>
    /// Keys the library knows but this stub never reads, such as ignoretimescale, orienttopath or
    /// looktarget, have no effect here, and timing always follows the scaled Time.deltaTime.
    /// </summary>
    static IEnumerator Launch(GameObject target, Hashtable args, bool ownCurve, Func<iTween, Action<float>> setup)
    {
        iTween t = target.AddComponent<iTween>();
        t._args = Normalize(args);
        t._setup = setup;
        t._ownCurve = ownCurve;
        t._name = t._args["name"] as string;
        t._time = t._args.ContainsKey("time") ? ToFloat(t._args["time"]) : 1f;
        t._delay = t._args.ContainsKey("delay") ? ToFloat(t._args["delay"]) : 0f;
        t._ease = t._args.ContainsKey("easetype") ? Parse<EaseType>(t._args["easetype"]) : EaseType.easeOutExpo;
        t._loop = t._args.ContainsKey("looptype") ? Parse<LoopType>(t._args["looptype"]) : LoopType.none;
        s_tweens.Add(t);
        return t.WaitForEnd();
    }

    IEnumerator WaitForEnd()
    {
        while (!_finished)
            yield return null;
    }

    void Update()
    {
        if (_finished)
            return;
        float dt = Time.deltaTime;
        if (_delay > 0f)
        {
            _delay -= dt;
            if (_delay > 0f)
                return;
            dt = -_delay;
        }
        if (!_started)
        {
            _started = true;
            _apply = _setup(this);
            Callback("onstart", _args["onstartparams"]);
        }
        _elapsed += dt;
        float p = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
        float q = _reverse ? 1f - p : p;
        _apply(_ownCurve ? q : Ease(_ease, q));
        if (!_sendsValue)
            Callback("onupdate", _args["onupdateparams"]);
        if (p < 1f)
            return;
        Callback("oncomplete", _args["oncompleteparams"]);
        if (_loop == LoopType.none)
            Finish();
        else
        {
            _elapsed = 0f;
            _reverse = _loop == LoopType.pingPong && !_reverse;
        }
    }

    void OnDestroy()
    {
        _finished = true;
        s_tweens.Remove(this);
    }

    void Finish()
    {
        if (_finished)
            return;
        _finished = true;
        s_tweens.Remove(this);
        Destroy(this);
    }

    void Callback(string kind, object param)
    {
        object callback = _args[kind];
        if (callback is string)
        {
            GameObject receiver = _args[kind + "target"] as GameObject ?? gameObject;
            receiver.SendMessage((string)callback, param, SendMessageOptions.DontRequireReceiver);
        }
        else if (callback is Action<object>)
            ((Action<object>)callback)(param);
    }

    bool Local { get { return _args["islocal"] is bool && (bool)_args["islocal"]; } }

    Vector3 GetPosition() { return Local ? transform.localPosition : transform.position; }

    void SetPosition(Vector3 v)
    {
        if (Local) transform.localPosition = v; else transform.position = v;
    }

    void UseSpeed(float distance)
    {
        if (_args.ContainsKey("speed"))
            _time = distance / ToFloat(_args["speed"]);
    }

    Vector3 VectorArg(string key, Vector3 current, Func<Transform, Vector3> ofTransform)
    {
        return VectorArg(_args, key, current, ofTransform);
    }

    // The whole vector under key (a Vector3, or a Transform read through ofTransform), then any x, y, z given alone.
    static Vector3 VectorArg(Hashtable args, string key, Vector3 current, Func<Transform, Vector3> ofTransform)
    {
        Vector3 v = current;
        object whole = args[key];
        if (whole is Vector3) v = (Vector3)whole;
        else if (whole is Vector2) v = new Vector3(((Vector2)whole).x, ((Vector2)whole).y, current.z);
        else if (whole is Transform && ofTransform != null) v = ofTransform((Transform)whole);
        if (args.ContainsKey("x")) v.x = ToFloat(args["x"]);
        if (args.ContainsKey("y")) v.y = ToFloat(args["y"]);
        if (args.ContainsKey("z")) v.z = ToFloat(args["z"]);
        return v;
    }

    Color ColorArg(Color current)
    {
        Color c = _args["color"] is Color ? (Color)_args["color"] : current;
        if (_args.ContainsKey("r")) c.r = ToFloat(_args["r"]);
        if (_args.ContainsKey("g")) c.g = ToFloat(_args["g"]);
        if (_args.ContainsKey("b")) c.b = ToFloat(_args["b"]);
        if (_args.ContainsKey("a")) c.a = ToFloat(_args["a"]);
        return c;
    }

    static Hashtable Normalize(Hashtable args)
    {
        var h = new Hashtable();
        foreach (DictionaryEntry e in args)
            h[e.Key.ToString().ToLowerInvariant()] = e.Value;
        return h;
    }

    static float ToFloat(object value)
    {
        return Convert.ToSingle(value);
    }

    static T Parse<T>(object value) where T : struct
    {
        return value is T ? (T)value : (T)Enum.Parse(typeof(T), value.ToString(), true);
    }

    // The shortest turn from one angle to another, in degrees.
    static float Turn(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    // A punch jumps out by the amount and wobbles back to rest.
    static float Punch(float p)
    {
        return p >= 1f ? 0f : Mathf.Sin(p * Mathf.PI * 3f) * (1f - p);
    }

    // A shake moves at random within the amount, calming to rest.
    static Vector3 Shake(Vector3 amount, float p)
    {
        float k = 1f - p;
        return new Vector3(UnityEngine.Random.Range(-amount.x, amount.x) * k, UnityEngine.Random.Range(-amount.y, amount.y) * k,
            UnityEngine.Random.Range(-amount.z, amount.z) * k);
    }

    static float Ease(EaseType type, float t)
    {
        const float pi = Mathf.PI;
        switch (type)
        {
            case EaseType.spring:
                return 1f - Mathf.Cos(t * pi * 2.5f) * Mathf.Pow(1f - t, 2.2f);
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * pi / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * pi / 2f);
            case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(pi * t) - 1f);
            case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeOutElastic:
                return t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * (2f * pi) / 0.3f) + 1f;
            case EaseType.easeInOutElastic:
                if (t <= 0f || t >= 1f) return t;
                float s = 2f * t - 1f, w = Mathf.Sin((s - 0.1125f) * (2f * pi) / 0.45f);
                return s < 0f ? -0.5f * Mathf.Pow(2f, 10f * s) * w : 0.5f * Mathf.Pow(2f, -10f * s) * w + 1f;
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}
