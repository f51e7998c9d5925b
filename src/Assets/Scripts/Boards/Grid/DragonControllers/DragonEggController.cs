/*
 * Idle animation for a dragon egg, started by the first call to Init. The egg hops forever,
 * because each punch tween's completion callback calls EggJump again after a new random delay. In
 * parallel, cycles of three "Z" sprites rise above the egg. Each finished Z reports back through
 * OnCaughtZ, and when the third arrives the cycle is cleared and a new one starts after a random
 * wait.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class DragonEggController : BaseScript
{
    public GameObject SleepyZPrefab;

    /// <summary>
    /// These are delays in seconds. The Z delays are ints, so Random.Range uses its integer
    /// overload.
    /// </summary>
    public int MaxEggJumpDelay = 8;
    public int MinZDelay = 3;
    public int MaxZDelay = 9;

    private int _zsCaught;
    private string _layer;
    private bool _initialized;
    private List<GameObject> _sleepyZs;

    public void Start()
    {
        _initialized = false;
    }

    /// <summary>
    /// Only the first call has any effect. The layer is saved so the Zs created later render on it.
    /// </summary>
    public void Init(string layer)
    {
        if (!_initialized)
        {
            _initialized = true;
            _layer = layer;
            StartCoroutine(CatchSomeZs());
            EggJump();
        }
    }

    private void EggJump()
    {
        // The "oncomplete" target is this object's own EggJump, so each hop schedules the next one
        // with a new delay of 1 to MaxEggJumpDelay seconds.
        StartCoroutine(iTween.PunchPosition(gameObject, iTween.Hash("name", "EggJumpTween",
                                                                    "amount", new Vector3(0, 20, 0),
                                                                    "isLocal", true,
                                                                    "time", 0.4f,
                                                                    "onCompleteTarget", gameObject,
                                                                    "oncomplete", "EggJump",
                                                                    "delay", Random.Range(1f, MaxEggJumpDelay))));
    }

    private IEnumerator CatchSomeZs()
    {
        // With int arguments Random.Range excludes the maximum, so the defaults give a
        // whole-second wait from 3 to 8.
        float randZStart = Random.Range(MinZDelay, MaxZDelay);
        yield return new WaitForSeconds(randZStart);

        // A new list is made for each cycle, so OnCaughtZ clears only the current three Zs.
        _sleepyZs = new List<GameObject>();

        GameObject sleepyZ1 = (GameObject)Instantiate(SleepyZPrefab);
        SceneUtils.SetLayerRecursively(sleepyZ1.transform, _layer);
        sleepyZ1.transform.parent = transform;
        sleepyZ1.transform.localPosition = new Vector3(-40, 40, -50);
        sleepyZ1.transform.localScale = new Vector3(1.7f, 1.7f, 1f);
        _sleepyZs.Add(sleepyZ1);
        // The three Zs get smaller step by step, with start delays of 0, 0.15 and 0.25 s, so they
        // rise in sequence.
        AnimateZ(sleepyZ1, 1f, 0f);

        GameObject sleepyZ2 = (GameObject)Instantiate(SleepyZPrefab);
        SceneUtils.SetLayerRecursively(sleepyZ2.transform, _layer);
        sleepyZ2.transform.parent = transform;
        sleepyZ2.transform.localPosition = new Vector3(-25, 40, -50);
        sleepyZ2.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
        _sleepyZs.Add(sleepyZ2);
        AnimateZ(sleepyZ2, 0.8f, 0.15f);

        GameObject sleepyZ3 = (GameObject)Instantiate(SleepyZPrefab);
        SceneUtils.SetLayerRecursively(sleepyZ3.transform, _layer);
        sleepyZ3.transform.parent = transform;
        sleepyZ3.transform.localPosition = new Vector3(-10, 35, -50);
        sleepyZ3.transform.localScale = new Vector3(1, 1, 1f);
        _sleepyZs.Add(sleepyZ3);
        AnimateZ(sleepyZ3, 0.6f, 0.25f);
    }

    private void AnimateZ(GameObject z, float scale, float delay)
    {
        // Each Z rises to local y 80 in one second, and then OnCaughtZ is called with that Z as
        // its parameter.
        StartCoroutine(iTween.MoveTo(z, iTween.Hash("name", "AnimateZ",
                                                    "y", 80,
                                                    "isLocal", true,
                                                    "time", 1.0f,
                                                    "delay", delay,
                                                    "easetype", iTween.EaseType.linear,
                                                    "onCompleteTarget", gameObject,
                                                    "onCompleteParams", z,
                                                    "oncomplete", "OnCaughtZ")));
    }

    private void OnCaughtZ(GameObject z)
    {
        Destroy(z);

        _zsCaught++;
        // The cycle ends when the third Z finishes. The count is reset, the list's objects are
        // destroyed, and any tweens named "AnimateZ" are stopped before the next cycle starts.
        if (_zsCaught == 3)
        {
            _zsCaught = 0;

            foreach (GameObject g in _sleepyZs)
            {
                Destroy(g);
            }

            iTween.StopByName("AnimateZ");

            StartCoroutine(CatchSomeZs());
        }
    }
}
