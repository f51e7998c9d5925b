using UnityEngine;

/// <summary>
/// Types available for charm tiles that are molded to another tile objects.
/// </summary>
public enum CharmType { CHARM1, CHARM2 }
