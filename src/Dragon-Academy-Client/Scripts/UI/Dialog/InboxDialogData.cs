using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Emblem.API;
using Emblem.Ops;
using UnityEngine;

public class InboxDialogInputData
{
}
