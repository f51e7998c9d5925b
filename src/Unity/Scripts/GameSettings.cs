/*
 * Holds the game-wide settings that StaticData loads from the "game_settings" JSON; ExperimentData
 * is passed to ExperimentManager.Init.
 */
using System;
using UnityEngine;

public class GameSettings
{
    public int AdWaitTime = 5;

	public GiveLivesSettings GiveLivesFeature;

    public ExperimentData ExperimentData;
	
	public int AssetCacheVersion = 3;

	public DateTime CampaignAccessCutoffDate;


}

public class GiveLivesSettings
{
	public int Frequency {get; set;}
	public int MaxFriends {get;set;}
}
