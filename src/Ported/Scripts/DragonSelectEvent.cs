/*
 * Declares the dragon-select callback type and two navigation press kinds.
 */
using UnityEngine;

public delegate void DragonSelectEventHandler(DragonSelectEvent e);

public enum DragonSelectEventType
{
	NEXT_PRESSED,
	PREVIOUS_PRESSED
};
