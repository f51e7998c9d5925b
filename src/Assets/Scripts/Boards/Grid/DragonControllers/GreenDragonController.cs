/*
 * Green dragon that sets only the rune faction to GREEN and takes its power from
 * TileEffectDragonController.
 */
using UnityEngine;

public class GreenDragonController : TileEffectDragonController
{
    public override GameFaction RuneFaction
    {
        get
        {
            return GameFaction.GREEN;
        }
    }
}
