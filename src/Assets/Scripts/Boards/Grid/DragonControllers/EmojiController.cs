/*
 * Thought-bubble display for a dragon. Show fades in three bubbles one after another, shows an
 * icon, then starts the bubbles fading out. The _isPlaying flag makes a Show call that arrives
 * mid-display return at once. HideImmediate stops everything and resets the flag.
 */
using UnityEngine;
using System.Collections;

public class EmojiController : BaseScript
{
    /// <summary>
    /// Each value is used as both the frame index and the animation index on Icon, so the order
    /// must match the sprite's animations.
    /// </summary>
    public enum Emojicon
    {
        HAPPY1,
        HAPPY2,
        LOVE,
        WORRIED,
        POTION,
        SCROLL
    }

    public PackedSprite Bubble1;
    public PackedSprite Bubble2;
    public PackedSprite Bubble3;
    public PackedSprite Icon;

    private bool _isPlaying;

    public void Start()
    {
        this.Bubble1.gameObject.SetActive(false);
        this.Bubble2.gameObject.SetActive(false);
        this.Bubble3.gameObject.SetActive(false);
        this.Icon.gameObject.SetActive(false);
    }

    public Vector3 IconPosition
    {
        get
        {
            return this.Icon.gameObject.transform.position;
        }
    }

    /// <summary>
    /// The call is dropped, not queued, while another display is running.
    /// </summary>
    public IEnumerator Show(Emojicon icon, float duration)
    {
        if (_isPlaying)
        {
            yield break;
        }

        _isPlaying = true;
        yield return StartAndWaitFor(FadeIn());

        yield return StartAndWaitFor(ShowIcon(icon, duration));

        // FadeOut only starts the fades and does not wait for them, so Show finishes while the
        // bubbles are still fading.
        yield return StartAndWaitFor(FadeOut());
    }

    public void HideImmediate()
    {
        // Stops every coroutine on this component, including the ones FadeOut started, and clears
        // the flag so the next Show can run.
        this.StopAllCoroutines();

        this.Bubble1.gameObject.SetActive(false);
        this.Bubble2.gameObject.SetActive(false);
        this.Bubble3.gameObject.SetActive(false);
        this.Icon.gameObject.SetActive(false);

        _isPlaying = false;
    }

    private IEnumerator FadeIn()
    {
        yield return StartAndWaitFor(FadeInBubble(this.Bubble1, 0.2f));
        yield return StartAndWaitFor(FadeInBubble(this.Bubble2, 0.25f));
        yield return StartAndWaitFor(FadeInBubble(this.Bubble3, 0.3f));
    }

    private IEnumerator FadeOut()
    {
        // The fade-outs run in reverse order, largest bubble first, with shorter times for the
        // smaller bubbles.
        this.StartCoroutine(FadeOutBubble(this.Bubble3, 0.3f));
        this.StartCoroutine(FadeOutBubble(this.Bubble2, 0.25f));
        this.StartCoroutine(FadeOutBubble(this.Bubble1, 0.15f));
        yield break;
    }

    private IEnumerator FadeInBubble(PackedSprite bubble, float duration)
    {
        bubble.gameObject.SetActive(true);
        yield return ScriptUtils.FadeIn(this, bubble, duration, EZAnimation.EASING_TYPE.Linear);
    }

    private IEnumerator FadeOutBubble(PackedSprite bubble, float duration)
    {
        yield return ScriptUtils.FadeOut(this, bubble, duration, EZAnimation.EASING_TYPE.Linear);
        bubble.gameObject.SetActive(false);
    }

    private IEnumerator ShowIcon(Emojicon icon, float duration)
    {
        this.Icon.gameObject.SetActive(true);
        this.Icon.SetFrame((int)icon, 0);
        yield return ScriptUtils.FadeIn(this, Icon, 0.25f, EZAnimation.EASING_TYPE.Linear);

        UVAnimation anim = this.Icon.animations[(int)icon];
        // An icon with more than one frame plays its animation to the end and ignores duration. A
        // single-frame icon stays for duration and then fades out.
        if (anim.GetFrameCount() > 1)
        {
            this.Icon.PlayAnim((int)icon);
            while (this.Icon.IsAnimating())
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(duration);
            yield return ScriptUtils.FadeOut(this, Icon, 0.25f, EZAnimation.EASING_TYPE.Linear);
        }

        this.Icon.gameObject.SetActive(false);
        // The flag is cleared here, before the bubbles fade out.
        _isPlaying = false;
    }
}
