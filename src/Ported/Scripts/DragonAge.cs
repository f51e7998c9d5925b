using UnityEngine;

/// <summary>
/// Three age points of a dragon.
/// </summary>
public enum DragonAge { HATCHLING, JUVENILE, ADULT }
