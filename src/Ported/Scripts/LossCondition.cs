using UnityEngine;

/// <summary>
/// Available loss conditions.
/// </summary>
public enum LossCondition { none, bombs, time, moves }
