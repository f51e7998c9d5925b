using UnityEngine;

/// <summary>
/// Full-screen blur on a camera, behind open dialogs; UIScript turns it on and off through enabled.
/// </summary>
public class BlurEffect : MonoBehaviour
{
}
