/*
 * Declares the callback signature that receives an AchievementEvent.
 */
using UnityEngine;

public delegate void AchievementEventHandler(AchievementEvent e);
