using UnityEngine;

/// <summary>
/// Winding value to use when spinning clockwise and counterclockwise.
/// </summary>
public enum Winding { CW = -1, CCW = 1 }
