/*
 * Pairs a player's dragon data with the boosters they start with; both stay settable after
 * construction.
 */
using UnityEngine;

public class PlayerConfig
{
    public PlayerConfig(DragonData data, BoosterType[] startBoosters)
    {
        DragonData = data;
        StartBoosters = startBoosters;
    }

    public DragonData DragonData { get; set; }
    public BoosterType[] StartBoosters { get; set; }
}
