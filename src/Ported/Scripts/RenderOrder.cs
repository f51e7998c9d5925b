using UnityEngine;

/// <summary>
/// Render orders to add to the default render queue.
/// </summary>
public enum RenderOrder
{
	/// <summary>
	/// Each layer is one lower than the previous, ending at DIALOGS.
	/// </summary>
	BACKGROUND = 0,
	PORTAL = -1,
	GOO = -2,
	TILE= -3,
	TILE_MOVE = -4,
	GOO_TOP = -5,
	CAGE = -6,
	WALL = -7,
	CREEP = -8,
	EFFECTS = -9,
	OVERLAY = -10,
	DIALOGS = -11
}
