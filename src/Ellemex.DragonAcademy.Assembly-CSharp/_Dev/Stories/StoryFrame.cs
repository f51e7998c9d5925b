/*
 * Plays one story panel. PlayIn shows the sprite, starts every in-effect at once as its own
 * coroutine and then waits on each one, so it ends when the longest finishes. PlayOut does the
 * same with OutEffects and hides the sprite afterwards. Effects are staggered by their own Delay,
 * not by list order. Init must run after Awake has cached the sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoryFrame : MonoBehaviour
{
    public enum FrameEffectType
    {
        Fade,
        SlideLeft,
        SlideRight,
        SlideUp,
        SlideDown,
        PlayAudio,
        ShakeCamera,
        HoldFrame
    }

    /// <summary>
    /// One step of a frame's entrance or exit. Delay is the seconds before it starts and EffectTime
    /// is its length. Data holds an audio name for PlayAudio, and DataNum holds the shake amount
    /// for ShakeCamera.
    /// </summary>
    [System.Serializable]
    public class FrameEffect
    {
        public  FrameEffectType Type;
        public float Delay;
        public float EffectTime;
        public iTween.EaseType EaseType = iTween.EaseType.easeInOutSine;

        public string Data;
        public float DataNum;
    }

    private SpriteRoot _sprite;
    /// <summary>
    /// The default is a single one-second Fade, because Fade is the first enum value.
    /// </summary>
    public  FrameEffect[] InEffects = new FrameEffect[] { new FrameEffect { EffectTime = 1.0f } };
    public FrameEffect[] OutEffects = new FrameEffect[] { new FrameEffect { EffectTime = 1.0f } };

    public void Awake()
    {
        // The sprite is on this same object, so the slide offsets below are measured from this
        // object's transform position.
        _sprite = GetComponent<SpriteRoot>();
    }

    public void Init()
    {
        // Stays hidden until PlayIn runs.
        _sprite.gameObject.SetActive(false);
    }

    public IEnumerator PlayIn()
    {
        if (gameObject != null)
        {
            Analytics.TrackStoryView(gameObject);
        }

        _sprite.gameObject.SetActive(true);

        // All effects start together so they overlap; the loop at the end only waits.
        List<Coroutine> routines = new List<Coroutine>();

        foreach (FrameEffect effect in  InEffects)
        {
            switch ( effect.Type )
            {
                case FrameEffectType.Fade:
                    routines.Add(StartCoroutine(FadeIn(effect)));
                    break;

                case FrameEffectType.SlideLeft:
                    // The sprite starts 1600 units to the right and slides left into place. The
                    // other directions mirror this offset.
                    routines.Add(StartCoroutine(SlideIn(effect, 1600f, 0)));
                    break;

                case FrameEffectType.SlideRight:
                    routines.Add(StartCoroutine(SlideIn(effect, -1600f, 0)));
                    break;

                case FrameEffectType.SlideUp:
                    routines.Add(StartCoroutine(SlideIn(effect, 0, -1600f)));
                    break;

                case FrameEffectType.SlideDown:
                    routines.Add(StartCoroutine(SlideIn(effect, 0, 1600f)));
                    break;

                case FrameEffectType.PlayAudio:
                    routines.Add(StartCoroutine(PlayAudioClip(effect)));
                    break;

                case FrameEffectType.ShakeCamera:
                    routines.Add(StartCoroutine(ShakeCamera(effect)));
                    break;

                case FrameEffectType.HoldFrame:
                    routines.Add(StartCoroutine(HoldFrame(effect)));
                    break;
            }
        }

        foreach (Coroutine c in routines)
        {
            // Waiting in order still ends when the slowest routine ends, because every routine is
            // already running.
            yield return c;
        }
    }

    public IEnumerator PlayOut()
    {
        List<Coroutine> routines = new List<Coroutine>();

        foreach (FrameEffect effect in OutEffects)
        {
            switch (effect.Type)
            {
                case FrameEffectType.Fade:
                    routines.Add(StartCoroutine(FadeOut(effect)));
                    break;

                case FrameEffectType.SlideLeft:
                    // SlideOut subtracts the offset, so SlideLeft leaves toward a point 1600 units
                    // to the left.
                    routines.Add(StartCoroutine(SlideOut(effect, 1600f, 0)));
                    break;

                case FrameEffectType.SlideRight:
                    routines.Add(StartCoroutine(SlideOut(effect, -1600f, 0)));
                    break;

                case FrameEffectType.SlideUp:
                    routines.Add(StartCoroutine(SlideOut(effect, 0, -1600f)));
                    break;

                case FrameEffectType.SlideDown:
                    routines.Add(StartCoroutine(SlideOut(effect, 0, 1600f)));
                    break;

                case FrameEffectType.PlayAudio:
                    routines.Add(StartCoroutine(PlayAudioClip(effect)));
                    break;

                case FrameEffectType.ShakeCamera:
                    routines.Add(StartCoroutine(ShakeCamera(effect)));
                    break;

                case FrameEffectType.HoldFrame:
                    routines.Add(StartCoroutine(HoldFrame(effect)));
                    break;
            }
        }

        foreach (Coroutine c in routines)
        {
            yield return c;
        }

        // Hidden only after every out-effect has finished.
        _sprite.gameObject.SetActive(false);
    }

    private IEnumerator HoldFrame(FrameEffect effect)
    {
        // Changes nothing on screen. It only lengthens the stage, so the frame stays for Delay
        // plus EffectTime.
        yield return new WaitForSeconds(effect.Delay + effect.EffectTime);
    }

    private IEnumerator SlideIn(FrameEffect effect, float x, float y)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        GameObject thingToMove = _sprite.gameObject;

        Hashtable ht = new Hashtable();
        // MoveFrom puts the sprite at this offset position and animates it back to where it was.
        ht.Add("position", transform.position + new Vector3(x, y));
        ht.Add("time", effect.EffectTime);
        ht.Add("easetype", effect.EaseType);
        yield return StartCoroutine(iTween.MoveFrom(thingToMove, ht));
    }

    private IEnumerator SlideOut(FrameEffect effect, float x, float y)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        GameObject thingToMove = _sprite.gameObject;

        Hashtable ht = new Hashtable();
        ht.Add("position", transform.position - new Vector3(x, y));
        ht.Add("time", effect.EffectTime);
        ht.Add("easetype", effect.EaseType);
        yield return StartCoroutine(iTween.MoveTo(thingToMove, ht));
    }

    private IEnumerator FadeIn(FrameEffect effect)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        // Starts fully transparent and fades up to its current alpha.
        yield return StartCoroutine(iTween.FadeFrom(_sprite.gameObject, 0, effect.EffectTime));
    }

    private IEnumerator FadeOut(FrameEffect effect)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        yield return StartCoroutine(iTween.FadeTo(_sprite.gameObject, 0, effect.EffectTime));
    }

    private IEnumerator PlayAudioClip(FrameEffect effect)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        // Starts the sound and returns at once; EffectTime is not used.
        GlobalAudio.Play(effect.Data);
    }

    private IEnumerator ShakeCamera(FrameEffect effect)
    {
        if (effect.Delay > 0)
        {
            yield return new WaitForSeconds(effect.Delay);
        }

        // DataNum sets the shake amount on all three axes of the main camera.
        yield return StartCoroutine(iTween.ShakeRotation(Camera.main.gameObject, Vector3.one * effect.DataNum, effect.EffectTime));
    }

    public float GetHeight()
    {
        // StoryFrameGroup takes the largest of these heights.
        return _sprite.height;
    }
}
