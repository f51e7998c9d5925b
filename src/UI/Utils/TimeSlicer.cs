/*
 * Real-time budget unaffected by timeScale: CheckAndReset returns true and restarts the window
 * once the allotment has elapsed.
 */
using UnityEngine;

public class TimeSlicer
{
    private float _allotment;
    private float _start;
    private float _currentAllotment;

    public TimeSlicer(float allotment)
    {
        _allotment = allotment;
        Reset();
    }

    public bool CheckAndReset()
    {
        _currentAllotment = _allotment - (Time.realtimeSinceStartup - _start);
        // Example: an allotment of 0.01 started at 5.000 and checked at 5.012 leaves -0.002, so
        // the check returns true and the window restarts.
        bool needsReset = _currentAllotment <= 0;
        if(needsReset)
        {
            Reset();
        }
        return needsReset;
    }

    private void Reset()
    {
        _start = Time.realtimeSinceStartup;
        _currentAllotment = _allotment;
    }
}
