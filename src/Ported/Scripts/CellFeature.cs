using UnityEngine;

/// <summary>
/// Features that can be inside of cells on the game board.
/// </summary>
public enum CellFeature { GOO, CAGE, WALL, CREEP, CREEP_FACTORY }
