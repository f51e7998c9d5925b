using UnityEngine;

/// <summary>
/// Defines a MessageOfTheDay action to be used with the MessageOfTheDayService.
/// </summary>
public enum MOTDAction
{
	/// <summary>
	/// NONE is 0, so a default MOTDAction value means no action.
	/// </summary>
	NONE = 0,
	PURCHASE,
	DIALOG
}
