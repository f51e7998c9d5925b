/*
 * Fixed dragon settings: level and XP tuning values, the metadata for each dragon keyed by id, and
 * a table of prefab resource paths by dragon id and age. The constructor fills every instance
 * value, while the prefab table and prefab lookups are static. Age is derived from level, ability
 * text is filled in according to age, and quest-unlock lists come from each dragon's lock type,
 * unlock level and campaign.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragonConfig
{
	/// <summary>
	/// Keys shared by Metadata and DragonPrefabs; the same string is passed as each dragon's id.
	/// </summary>
	public const string RED    = "red";
	public const string ORANGE = "orange";
	public const string GREEN  = "green";
	public const string BLUE   = "blue";
	public const string VIOLET = "violet";
	public const string WHITE  = "white";
	
	public const string BONE   = "bone";
	
	public DragonConfig()
	{
		PowerThresholds = new int[] { 15, 20, 25 };

		MaxLevel = 30;
		LevelXpPower = 1.35f;
		LevelXpMultiplier = 100;
		LevelsPerAge = 10;
		
		XpPerScoreRank = new int[] { 50, 100, 300 };
		
		Dictionary<string, DragonMetadata> dm = new Dictionary<string, DragonMetadata>();
		// Arguments follow the DragonMetadata constructor order: id, name, description, specialty,
		// faction, age, lock type, ability text, likes text, unlock level, unlock campaign. Unlock
		// level is 0 for the IAP and FREE dragons, which GetAllQuestUnlockedDragons never returns.
		dm.Add( BLUE, new DragonMetadata( BLUE, "Thunderlina", BLUE, "Chain Lightning", GameFaction.BLUE, DragonAge.HATCHLING, DragonLockType.IAP, "Shoots lightning at {count} blue {runes} with a chance to create chain reactions (increasing with evolution).", "Storm Chasing & Kabobs", 0, Campaign.DEFAULT_CAMPAIGN_ID ) );
		dm.Add( GREEN, new DragonMetadata( GREEN, "Emma", GREEN, "Plague", GameFaction.GREEN, DragonAge.HATCHLING, DragonLockType.QUEST, "Destroys {count} green {runes} on the board and infects all of the nearby tiles with poison.", "Gem Forging & Pulled-Pork Sandwiches", 11, Campaign.DEFAULT_CAMPAIGN_ID ) );
		dm.Add( ORANGE, new DragonMetadata( ORANGE, "Shimmer", ORANGE, "Shockwave", GameFaction.ORANGE, DragonAge.HATCHLING, DragonLockType.QUEST, "Targets and destroys {count} yellow {runes} and creates a shockwave that launches nearby tiles off the board.", "Milkshakes & Music", 83, Campaign.DEFAULT_CAMPAIGN_ID ) );
		dm.Add( RED, new DragonMetadata( RED, "Pokey", RED, "Wildfire", GameFaction.RED, DragonAge.HATCHLING, DragonLockType.IAP, "Creates a wildfire that randomly spreads from a random red rune. Spread increases as Pokey evolves.", "Bonfires & S\'mores", 0, Campaign.DEFAULT_CAMPAIGN_ID ) );
		dm.Add( VIOLET, new DragonMetadata( VIOLET, "Melty", VIOLET, "Meltdown", GameFaction.VIOLET, DragonAge.HATCHLING, DragonLockType.FREE, "Targets and spews acid at {count} of the highest purple runes on the board, melting all runes below.", "Collecting Dandelions & Fried Pickles", 0, Campaign.DEFAULT_CAMPAIGN_ID ) );
		dm.Add( WHITE, new DragonMetadata( WHITE, "Frosty", WHITE, "Blizzard", GameFaction.WHITE, DragonAge.HATCHLING, DragonLockType.IAP, "Destroys {count} silver {runes} on the board and freezes all nearby tiles.", "Ice Fishing & Popsicles", 0, Campaign.DEFAULT_CAMPAIGN_ID ) );
        // Bone uses the green faction and unlocks at level 48 of the halloween campaign, not the
        // default one.
        dm.Add( BONE, new DragonMetadata( BONE, "Rattle", "reanimated", "Overpower", GameFaction.GREEN, DragonAge.HATCHLING, DragonLockType.QUEST, "Targets {count} random green {runes} with blasts of dark energy from his eyes, destroying nearby tiles.", "Romantic Comedies & Candy Corn", 48, Campaign.HALLOWEEN_CAMPAIGN_ID ) );
		Metadata = dm;
	}
	
	/// <summary>
	/// Each of the seven ids has hatchling, juvenile and adult paths; any id or age not listed
	/// makes the path lookups throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<string, Dictionary<DragonAge, string>> DragonPrefabs = new Dictionary<string, Dictionary<DragonAge, string>>()
	{
		{ 
			RED, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/red_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/red_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/red_adult_dragon" }
			} 
		},
		{ 
			ORANGE, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/gold_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/gold_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/gold_adult_dragon" }
			}
		},
		{ 
			GREEN, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/green_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/green_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/green_adult_dragon" }
			} 
		},
		{ 
			BLUE, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/blue_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/blue_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/blue_adult_dragon" }
			} 
		},
		{ 
			VIOLET, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/purple_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/purple_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/purple_adult_dragon" }
			} 
		},
		{ 
			WHITE, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/white_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/white_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/white_adult_dragon" }
			} 
		},
        { 
			BONE, 
			new Dictionary<DragonAge, string>()
			{
				{ DragonAge.HATCHLING, "Prefabs/Dragons/DragonControllers/bone_baby_dragon" },
				{ DragonAge.JUVENILE,  "Prefabs/Dragons/DragonControllers/bone_teen_dragon" },
				{ DragonAge.ADULT,     "Prefabs/Dragons/DragonControllers/bone_adult_dragon" }
			} 
		},
	};
	
	
	public int[] PowerThresholds { get; private set; }
	
	public float MaxLevel { get; private set; }
	
	public float LevelXpPower { get; private set; }
	
	public float LevelXpMultiplier { get; private set; }
	
	public int LevelsPerAge { get; private set; }
	
	public int[] XpPerScoreRank { get; private set; }
	
	public Dictionary<string, DragonMetadata> Metadata { get; private set; }
	
	public DragonAge ComputeDragonAge( int level )
	{
		// Integer division then a cap at 2: with LevelsPerAge 10, level 9 gives 0, level 25 gives
		// 2 and level 35 is capped to 2; the number is then cast to DragonAge.
		return (DragonAge)Mathf.Min( 2, (level / LevelsPerAge ) );
	}
	
	public static string FormatDragonAbility( DragonMetadata data, DragonAge age )
	{
		// Any age other than juvenile or adult, hatchling included, keeps one.
		string amount = "one";
		switch( age )
		{
		case DragonAge.JUVENILE:
			amount = "two";
			break;
		case DragonAge.ADULT:
			amount = "three";
			break;
		}
		
		// Placeholders absent from the text are left alone; Emma's text reads Destroys three green
		// runes as an adult and Destroys one green rune as a hatchling.
		return data.AbilityText.Replace( "{count}", amount ).Replace( "{runes}", ( age == DragonAge.HATCHLING ) ? "rune" : "runes" );
	}
	
	public DragonMetadata GetDragonMetadata( string key )
	{
		// Returns null rather than throwing for an unknown key.
		if( Metadata.ContainsKey( key ) )
		{
			return Metadata[ key ];
		}
		
		return null;
	}
	
	public string[] GetAllQuestUnlockedDragons( string campaignId, int levelIndex )
	{
		List<string> dragons = new List<string>();
		
		foreach( var d in Metadata )
		{
			// All three conditions must hold: campaign main with levelIndex 83 returns green and
			// orange, 11 returns only green, and bone needs halloween at 48 or above.
			if( d.Value.LockType == DragonLockType.QUEST && d.Value.UnlockLevel <= levelIndex && d.Value.UnlockCampaign == campaignId )
			{
				dragons.Add( d.Key );
			}
		}
		return dragons.ToArray();
	}

    public static GameObject GetDragonPrefab( DragonData dragonData )
    {
        return GetDragonPrefab( dragonData.DragonId, dragonData.Age );
    }
	
	public static GameObject GetDragonPrefab( string dragonId, DragonAge age )
	{
		// Resources.Load returns null when nothing exists at the path, and the cast then yields
		// null.
		return (GameObject)Resources.Load( GetDragonPrefabPath( dragonId, age ) );
	}
	
	public static string GetDragonPrefabPath( string dragonId, DragonAge age )
	{
		// Throws KeyNotFoundException for an id or age not in DragonPrefabs.
		return DragonPrefabs[ dragonId ][ age ];
	}
	
	public static string GetDragonFamiliarPrefabPath( string dragonId, DragonAge age )
	{
		// Takes the file name and drops _dragon, so
		// Prefabs/Dragons/DragonControllers/red_baby_dragon becomes red_baby.
		string path = DragonPrefabs[ dragonId ][ age ];
		
		path = System.IO.Path.GetFileName( path );
		
		return path.Replace( "_dragon", string.Empty );
	}
}
