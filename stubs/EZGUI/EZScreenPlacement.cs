// Stand-in for Anbsoft EZ GUI's EZScreenPlacement (outside library; Unity is not run here): keeps an object at a point of the screen.
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
    public Camera renderCamera;
    public Vector3 screenPos;       // pixels from the screen's lower left; z is the distance from the camera

    public void PositionOnScreen()
    {
        if (renderCamera != null) transform.position = renderCamera.ScreenToWorldPoint(screenPos);
    }

    public void PositionOnScreenRecursively()
    {
        foreach (EZScreenPlacement p in GetComponentsInChildren<EZScreenPlacement>(true)) p.PositionOnScreen();
    }

    // Takes the main camera if none is set, and places the object again.
    public void UpdateCamera()
    {
        if (renderCamera == null) renderCamera = Camera.main;
        PositionOnScreen();
    }
}
