using UnityEngine;

/// <summary>
/// Ways that a particular dragon can be unlocked.  Every dragon is locked 
/// until the player meets the criteria.
/// </summary>
public enum DragonLockType { FREE, IAP, QUEST, ACHIEVEMENT }
