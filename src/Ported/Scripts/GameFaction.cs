using UnityEngine;

/// <summary>
/// Color types for a faction as well as no faction.
/// </summary>
public enum GameFaction { RED, ORANGE, GREEN, BLUE, VIOLET, WHITE, NONE };
