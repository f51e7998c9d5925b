/*
 * Places and scales its GameObject's local transform from one of two inspector-set presets,
 * landscape or portrait. It reapplies them whenever OrientationMonitor raises OrientationChanged,
 * and EnablePosition or EnableScale can switch either part off.
 */
using UnityEngine;

public class OrientationSpecifics : MonoBehaviour {
    public Vector3 PortraitPosition;
    public Vector3 LandscapePosition;
    public bool EnablePosition = true;
    public bool EnableScale = true;
    public Vector3 PortraitScale = Vector3.one;
    public Vector3 LandscapeScale = Vector3.one;
	
	public virtual void Awake()
    {
        // Applies the static orientation at creation, before any change event arrives.
        ScaleAndPosition(OrientationMonitor.Current);
	}
	
	public void OnEnable()
    {
	    OrientationMonitor.OrientationChanged += OnOrientationChanged;
	}
	
	public void OnDisable()
    {
	    OrientationMonitor.OrientationChanged -= OnOrientationChanged;
	}

    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        ScaleAndPosition(orientation);
    }

    protected virtual void ScaleAndPosition(ScreenOrientation orientation)
    {
        Transform t = transform;

        if (EnableScale)
        {
            // Only LandscapeLeft picks the landscape preset; every other value, Portrait included,
            // picks the portrait one.
            t.localScale = orientation == ScreenOrientation.LandscapeLeft ? LandscapeScale : PortraitScale;
        }

        if (EnablePosition)
        {
            t.localPosition = orientation == ScreenOrientation.LandscapeLeft ? LandscapePosition : PortraitPosition;
        }
    }
}
