/*
 * Lists woblin kinds as an enum and as string constants with the same names; no code links the
 * two.
 */
using UnityEngine;

/// <summary>
/// Woblin types.
/// </summary>
public class WoblinTypes {
	public enum Woblins {
        GREEN_ARMORED, YELLOW, GREY_NINJA, RED_SHAMAN
    }

    public const string GREEN_ARMORED = "GreenArmored";
    public const string YELLOW = "Yellow";
    public const string GREY_NINJA = "GreyNinja";
    public const string RED_SHAMAN = "RedShaman";
}
