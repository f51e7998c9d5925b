/*
 * Tile-effect dragon whose power works with the white faction.
 */
using UnityEngine;

public class WhiteDragonController : TileEffectDragonController
{
    public override GameFaction RuneFaction { get { return GameFaction.WHITE; } }
}
