/*
 * Repeatedly pulses its GameObject's x and y scale up by ScalePercent and back down with iTween,
 * waiting a random delay between pulses. It stops after Interval pulses, or runs forever when
 * Interval is -1. The chain runs StartPulse, EndPulse, OnPulseComplete, ResetInterval and then
 * StartPulse again, with each tween naming the next method as its completion callback. Coroutines
 * are started and stopped by name so that InitPulse and End can cancel pending steps.
 */
using UnityEngine;
using System.Collections;

public class PulseAnimator : MonoBehaviour
{
    public    bool  InitImmediately;
    public    int   Interval                = -1;
    public    float PulseDuration;
    public    float DelayBeforePulsing;
    public    float MinDelayBetween;
    public    float MaxDelayBetween;
    /// <summary>
    /// This is a multiplier, not a percent: 1.1 scales to 110% of the original size.
    /// </summary>
    public    float ScalePercent;

    private   int     _intervalCount;
    private   Vector3 _originalScale;

    public void Start()
    {
        // EndPulse and End restore this captured scale, and InitPulse can replace it.
        _originalScale = gameObject.transform.localScale;
        if (InitImmediately) 
        {
            StartCoroutine("StartPulse");
        }
    }

    public void InitPulse(Vector3 startingScale) 
    {
        _originalScale = startingScale;
        _intervalCount = 0;
        StopCoroutine("StartPulse");
        //dont kick off if not active!
        if(gameObject.activeSelf)
            StartCoroutine("StartPulse");
    }

    public IEnumerator StartPulse()
    {
        yield return new WaitForSeconds(DelayBeforePulsing);
        StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(_originalScale.x * ScalePercent,_originalScale.y * ScalePercent, gameObject.transform.localScale.z), "time", PulseDuration, "onCompleteTarget", gameObject, "oncomplete", "EndPulse", "easetype", iTween.EaseType.easeOutSine)));
    }

    private void EndPulse() 
    {
        StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(_originalScale.x, _originalScale.y, gameObject.transform.localScale.z),
            "name", "PulseTween", "time", PulseDuration,
            "onCompleteTarget", gameObject, "oncomplete", "OnPulseComplete", "easetype", iTween.EaseType.easeInSine)));
    }
    
    private void OnPulseComplete()
    {
        ++_intervalCount;
        // Example: with Interval 3, the third pulse ends the cycle; -1 never matches the count, so
        // pulsing loops forever.
        if (Interval == -1 || _intervalCount != Interval)
        {
            StartCoroutine("ResetInterval");
        }
        else
        {
            End();
        }
    }
    
    private IEnumerator ResetInterval() 
    {
        float randomDelay = UnityEngine.Random.Range(MinDelayBetween, MaxDelayBetween);
        yield return new WaitForSeconds(randomDelay);
        StartCoroutine("StartPulse");
    }
    
    public void End()
    {
        StopCoroutine("StartPulse");
        StopCoroutine("ResetInterval");
        iTween.StopByName("PulseTween");
        iTween.Stop(gameObject);
        // z keeps its current value; only x and y are restored.
        gameObject.transform.localScale = new Vector3(_originalScale.x, _originalScale.y, gameObject.transform.localScale.z);
    }
}
