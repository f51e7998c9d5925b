/*
 * Booster kinds; NONE comes last, giving it the value 5.
 */
using UnityEngine;

public enum BoosterType { HAMMER, WAND, RAINBOW, EGGS, DRAGON_POWER, NONE };
