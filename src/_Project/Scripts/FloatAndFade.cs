/*
 * Floats an object upward, optionally grows it and fades its sprite out, then destroys it. Start
 * launches Run, which starts the move, scale and alpha tweens together over FadeTime and waits
 * that long before Destroy. With the defaults the object rises 1 × 128 = 128 units in one second.
 */
using UnityEngine;
using System.Collections;

public class FloatAndFade : BaseScript
{
    public SpriteRoot Sprite;
    public float FadeTime = 1f;
    public float FloatSpeed = 128;
    public float Scale = 2;

    public void Start()
    {
        StartCoroutine(Run());
    }

    public IEnumerator Run()
    {
        Hashtable args = iTween.Hash("amount", new Vector3(0, FadeTime * FloatSpeed, 0), "time", FadeTime, "easetype", iTween.EaseType.linear);
        StartCoroutine(iTween.MoveBy(gameObject, args));

        args = iTween.Hash("amount", new Vector3(Scale, Scale, 1), "time", FadeTime, "easetype", iTween.EaseType.linear);
        // A Scale of exactly 1 skips the scale tween.
        if (Scale != 1)
        {
            StartCoroutine(iTween.ScaleBy(gameObject, args));
        }

        FadeSpriteAlpha.Do(Sprite, EZAnimation.ANIM_MODE.To, new Color(0.5f, 0.5f, 0.5f, 0f), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExponentialIn), FadeTime, 0f, null, null);

        yield return new WaitForSeconds(FadeTime);

        Destroy(gameObject);
    }
}
