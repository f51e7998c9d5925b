/*
 * Shows an arrow that bobs to local y -15 and back on an endless iTween ping-pong loop, while
 * RunFade fades its sprite between ARROW_ALPHA and zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IngredientArrow : MonoBehaviour
{
    static float ARROW_ALPHA = 0.75f;
    
    public void StartBounce()
    {
        gameObject.SetActive(true);
        
        StartCoroutine(iTween.MoveTo(gameObject, iTween.Hash(
            "name", "BounceArrow",
            "y", -15,
            "islocal", true,
            "time", 1.3f,
            "loopType", "pingPong",
            "delay", 0,
            "easetype", iTween.EaseType.easeInOutSine)));
        
        StartCoroutine(RunFade());
    }
    
    IEnumerator RunFade()
    {
        PackedSprite sprite = GetComponent<PackedSprite>();
        // Each 17-second cycle fades out over 3.5 s, stays hidden for 5 s, fades back in over 3.5
        // s and stays shown for 5 s, with no exit from the loop.
        while(true)
        {
            yield return ScriptUtils.Fade(this, sprite, 3.5f, ARROW_ALPHA, (float)0.0, EZAnimation.EASING_TYPE.ExponentialIn);
            yield return new WaitForSeconds(5f);
            yield return ScriptUtils.Fade(this, sprite, 3.5f, (float)0.0, ARROW_ALPHA, EZAnimation.EASING_TYPE.ExponentialIn);
            yield return new WaitForSeconds(5f);
        }
    }
}
