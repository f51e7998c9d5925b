using UnityEngine;

/// <summary>
/// Types of tiles.
/// </summary>
public enum TileType { NONE, BASIC, HBOMB, VBOMB, ABOMB, FBOMB, BLOCK, CHARM, CHARM1, CHARM2, GIFT, TIMEBOMB, LOCK, KEY, MATCH3 }
