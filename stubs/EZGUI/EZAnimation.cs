// Stand-in for Anbsoft EZ GUI's EZAnimation, FadeSpriteAlpha and FadeMaterial (outside library; Unity is not run here): fades run frame by frame.
using System;
using System.Collections;
using UnityEngine;

public abstract class EZAnimation
{
    public enum ANIM_MODE { To, By, FromTo }
    public enum EASING_TYPE { Linear, ExponentialIn }

    public delegate float Interpolator(float time, float start, float delta, float duration);
    public delegate void CompletionDelegate(EZAnimation anim);

    public static float linear(float time, float start, float delta, float duration)
    {
        return duration <= 0f ? start + delta : delta * time / duration + start;
    }

    static float exponentialIn(float time, float start, float delta, float duration)
    {
        return time <= 0f ? start : delta * (float)Math.Pow(2.0, 10.0 * (time / duration - 1.0)) + start;
    }

    public static Interpolator GetInterpolator(EASING_TYPE type)
    {
        return type == EASING_TYPE.ExponentialIn ? (Interpolator)exponentialIn : linear;
    }

    Interpolator m_interp;
    float m_duration, m_delay;
    CompletionDelegate m_started, m_ended;

    // Whether the target is still there to animate.
    protected abstract bool Alive { get; }
    // Sets the target at this fraction of the way (the interpolator's output, 0 to 1).
    protected abstract void Apply(float t);

    protected void Run(Interpolator interp, float duration, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        m_interp = interp ?? linear;
        m_duration = duration;
        m_delay = delay;
        m_started = startDel;
        m_ended = del;
        EZAnimator.Runner.StartCoroutine(Play());
    }

    IEnumerator Play()
    {
        if (m_delay > 0f) yield return new WaitForSeconds(m_delay);
        if (m_started != null) m_started(this);
        for (float elapsed = 0f; elapsed < m_duration; elapsed += Time.deltaTime)
        {
            if (!Alive) yield break;
            Apply(m_interp(elapsed, 0f, 1f, m_duration));
            yield return null;
        }
        if (!Alive) yield break;
        Apply(1f);
        if (m_ended != null) m_ended(this);
    }
}

// The hidden object whose frames run the animations, as EZ GUI keeps one.
public class EZAnimator : MonoBehaviour
{
    static EZAnimator s_runner;

    public static EZAnimator Runner
    {
        get
        {
            if (s_runner == null)
            {
                var go = new GameObject("EZAnimator");
                DontDestroyOnLoad(go);
                s_runner = go.AddComponent<EZAnimator>();
            }
            return s_runner;
        }
    }
}

// Fades a sprite's alpha, keeping its red, green and blue.
public class FadeSpriteAlpha : EZAnimation
{
    SpriteRoot m_sprite;
    float m_from, m_to;

    protected override bool Alive { get { return m_sprite != null; } }

    protected override void Apply(float t)
    {
        Color c = m_sprite.color;
        c.a = m_from + (m_to - m_from) * t;
        m_sprite.SetColor(c);
    }

    public static FadeSpriteAlpha Do(SpriteRoot sprite, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        float from = sprite.color.a;
        return Start(sprite, from, mode == ANIM_MODE.By ? from + dest.a : dest.a, interp, dur, delay, startDel, del);
    }

    public static FadeSpriteAlpha Do(SpriteRoot sprite, ANIM_MODE mode, Color begin, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        return Start(sprite, mode == ANIM_MODE.To ? sprite.color.a : begin.a, dest.a, interp, dur, delay, startDel, del);
    }

    static FadeSpriteAlpha Start(SpriteRoot sprite, float from, float to, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        var anim = new FadeSpriteAlpha { m_sprite = sprite, m_from = from, m_to = to };
        anim.Run(interp, dur, delay, startDel, del);
        return anim;
    }
}

// Fades a material's color.
public class FadeMaterial : EZAnimation
{
    Material m_mat;
    Color m_from, m_to;

    protected override bool Alive { get { return m_mat != null; } }

    protected override void Apply(float t) { m_mat.color = m_from + (m_to - m_from) * t; }

    public static FadeMaterial Do(Material mat, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
    {
        var anim = new FadeMaterial { m_mat = mat, m_from = mat.color, m_to = mode == ANIM_MODE.By ? mat.color + dest : dest };
        anim.Run(interp, dur, delay, startDel, del);
        return anim;
    }
}
