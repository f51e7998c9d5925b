using UnityEngine;

/// <summary>
/// Diagonal constants that correspond to angles.
/// </summary>
public enum Diagonal { UPPER_LEFT, LOWER_LEFT, LOWER_RIGHT, UPPER_RIGHT }
