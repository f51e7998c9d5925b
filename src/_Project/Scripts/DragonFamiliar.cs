/*
 * Familiar that adds a list of power effect objects set in the inspector.
 */
using UnityEngine;

public class DragonFamiliar : VirtualAnimatedFamiliar
{
    public GameObject[] PowerEffects;
}
