/*
 * A persistent object checks the screen every half second and publishes one of two orientations,
 * LandscapeLeft or Portrait, through the static Current field and the OrientationChanged event.
 * Screens under 1080 pixels in either dimension are locked to portrait, and monitoring then stops.
 */
using UnityEngine;
using System.Collections;

public class OrientationMonitor : MonoBehaviour 
{
	public static ScreenOrientation Current;
	public ScreenOrientation Override;
    public delegate void OrientationDelegate(ScreenOrientation orientation);
    /// <summary>
    /// The empty default handler lets the event be raised with no subscribers.
    /// </summary>
    public static event OrientationDelegate OrientationChanged = delegate {};
    private float _minLandscapeRatio = 1.2903227f;

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        StartCoroutine(Monitor());
    }
    public IEnumerator Monitor()
    {
        float ratio;
        ScreenOrientation orientation;
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        while (true) 
        {
            if (LandscapeAllowed())
            {
                ratio = ((float)Screen.width/ (float)Screen.height);
                // Example: 1920x1080 gives 1.78, at or above the threshold, so LandscapeLeft;
                // 1080x1920 gives 0.56, so Portrait.
                orientation = (ratio >= _minLandscapeRatio) ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                if(orientation != Current) 
                { 
                    Current = orientation;
                    OrientationChanged(Current);
                }
                yield return wait;
            }
            else
            {
                Screen.orientation = ScreenOrientation.Portrait;
                if(Current != ScreenOrientation.Portrait) 
                { 
                    Current = ScreenOrientation.Portrait;
                    OrientationChanged(Current);
                }
                // The coroutine ends here, and the check is not repeated afterwards.
                yield break;
            }
        }
    }

    private bool LandscapeAllowed()
    {
        return (Screen.width >= 1080 && Screen.height >= 1080);
    }
}
