using UnityEngine;

/// <summary>
/// Asynchronous condition.
/// </summary>
public delegate bool AsyncCondition();
