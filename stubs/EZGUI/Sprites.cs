// Stand-in for Anbsoft SpriteManager 2 / EZ GUI sprites (SpriteRoot, SpriteBase, AutoSpriteBase, PackedSprite, SimpleSprite, UVAnimation, SpriteRootMirror); outside library, Unity is not run here.
using System;
using UnityEngine;

// A flat sprite: keeps its color, size, texture and hidden state (no drawing here).
public class SpriteRoot : MonoBehaviour
{
    public Color color = Color.white;
    public float width;
    public float height;
    public bool uvsInitialized;
    [SerializeField] bool m_hidden;

    public Color Color { get { return color; } set { SetColor(value); } }
    public Texture2D texture { get; private set; }

    public virtual void SetColor(Color c) { color = c; }
    public virtual void Hide(bool tf) { m_hidden = tf; }
    public bool IsHidden() { return m_hidden; }
    public void SetSize(float w, float h) { width = w; height = h; }
    public void SetTexture(Texture2D tex) { texture = tex; uvsInitialized = false; }
}

// A sprite that can play frame animations, advanced by the frame loop.
public abstract class SpriteBase : SpriteRoot
{
    protected UVAnimation curAnim;
    bool m_animating;
    float m_animTime;

    public bool IsAnimating() { return m_animating; }

    protected void Play(UVAnimation anim, bool reverse)
    {
        if (anim == null) return;
        curAnim = anim;
        anim.Restart(reverse);
        m_animTime = 0f;
        m_animating = true;
    }

    public void StopAnim() { m_animating = false; }

    public void Update()
    {
        if (!m_animating) return;
        m_animTime += Time.deltaTime;
        float frameTime = curAnim.framerate > 0f ? 1f / curAnim.framerate : 0f;
        while (m_animating && m_animTime >= frameTime)
        {
            m_animTime -= frameTime;
            if (!curAnim.Step()) m_animating = false;
            if (frameTime <= 0f) break;
        }
    }
}

public abstract class AutoSpriteBase : SpriteBase
{
    public UVAnimation[] animations = new UVAnimation[0];

    // Each sprite plays its own copy of the animations it was built with.
    public virtual void Awake() { animations = Array.ConvertAll(animations, a => a == null ? null : a.Copy()); }

    public UVAnimation GetAnim(string name) { return Array.Find(animations, a => a != null && a.name == name); }
    UVAnimation GetAnim(int index) { return index >= 0 && index < animations.Length ? animations[index] : null; }
    public UVAnimation GetCurAnim() { return curAnim; }

    public void PlayAnim(int index) { Play(GetAnim(index), false); }
    public void PlayAnim(string name) { Play(GetAnim(name), false); }
    public void PlayAnimInReverse(int index) { Play(GetAnim(index), true); }

    // Shows one frame of an animation, still.
    public void SetFrame(int anim, int frame) { ShowFrame(GetAnim(anim), frame); }
    public void SetFrame(string anim, int frame) { ShowFrame(GetAnim(anim), frame); }

    void ShowFrame(UVAnimation anim, int frame)
    {
        if (anim == null) return;
        StopAnim();
        curAnim = anim;
        anim.curFrame = Mathf.Clamp(frame, 0, Math.Max(0, anim.frameCount - 1));
    }
}

public class PackedSprite : AutoSpriteBase { }

// SpriteManager 2's animated sprite with its own texture.
public class Sprite : AutoSpriteBase { }

public class SimpleSprite : SpriteBase
{
    public Vector2 lowerLeftPixel;
    public Vector2 pixelDimensions;

    public void SetLowerLeftPixel(Vector2 lowerLeft) { lowerLeftPixel = lowerLeft; uvsInitialized = false; }
    public void SetLowerLeftPixel(int x, int y) { SetLowerLeftPixel(new Vector2(x, y)); }
    public void SetPixelDimensions(Vector2 size) { pixelDimensions = size; uvsInitialized = false; }
}

// One named frame animation of a sprite and where it is playing.
[Serializable]
public class UVAnimation
{
    public string name;
    public int frameCount;
    public float framerate = 15f;
    public int loopCycles;          // -1 loops forever; n plays n extra times
    internal int curFrame;
    internal bool reversed;
    int m_cycles;

    public int GetFrameCount() { return frameCount; }
    public int GetCurPosition() { return curFrame; }

    internal UVAnimation Copy() { return (UVAnimation)MemberwiseClone(); }

    internal void Restart(bool reverse)
    {
        reversed = reverse;
        curFrame = reverse ? Math.Max(0, frameCount - 1) : 0;
        m_cycles = 0;
    }

    // Moves on one frame; false once the animation has ended.
    internal bool Step()
    {
        int next = curFrame + (reversed ? -1 : 1);
        if (next >= 0 && next < frameCount) { curFrame = next; return true; }
        if (loopCycles < 0 || m_cycles < loopCycles)
        {
            m_cycles++;
            curFrame = reversed ? Math.Max(0, frameCount - 1) : 0;
            return frameCount > 1;
        }
        return false;
    }
}

// Remembers a sprite's settings so a change can be seen.
public class SpriteRootMirror
{
    public float width, height;
    public Color color;

    public virtual void Mirror(SpriteRoot s)
    {
        width = s.width;
        height = s.height;
        color = s.color;
    }

    public virtual bool DidChange(SpriteRoot s)
    {
        return s.width != width || s.height != height || s.color != color;
    }
}
