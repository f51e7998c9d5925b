/*
 * Empty guide type with no fields.
 */
using UnityEngine;
using ClientSDK.Renrevel;

public class MilestoneGuide
{
}
