/*
 * Carries no data; it is only the input type for InboxDialog's Configure.
 */
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;

public class InboxDialogInputData
{
}
