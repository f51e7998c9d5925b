/*
 * Sets the score header to fit the screen orientation. It is set once in Awake and again on each
 * orientation event while the board is enabled. LandscapeLeft splits the header over two lines.
 */
using UnityEngine;

public class ScoreBoard : MonoBehaviour
{
    public SpriteText Header;
    public SpriteText Score;
    public GameObject Checkmark;

    public void Awake()
    {
        OnOrientationChanged(OrientationMonitor.Current);
    }

    public void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps a disabled board from
        // receiving the static event.
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
    }

    public void OnDisable()
    {
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }

    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        Debug.Log(orientation);
        Header.Text = orientation == ScreenOrientation.LandscapeLeft ? "YOUR\r\nSCORE" : "YOUR SCORE";
    }
}
