/*
 * Lets a list row be marked selected or unselected.
 */
using UnityEngine;

public interface ISelectableRow 
{
	void SetSelected (bool selected);
}
