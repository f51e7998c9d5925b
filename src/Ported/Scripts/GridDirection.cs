using UnityEngine;

/// <summary>
/// Cardinal directions on the game board.
/// </summary>
public enum GridDirection { UP, LEFT, DOWN, RIGHT }
