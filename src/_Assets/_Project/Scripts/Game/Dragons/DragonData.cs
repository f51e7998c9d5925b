using UnityEngine;

/// <summary>
/// A player's dragon: which one, its level and the experience it has gathered in all (Xp never
/// goes back at a level up). Its age, name and progress follow from these and the DragonConfig.
/// </summary>
public class DragonData
{
	public DragonData( string dragonId )
	{
		DragonId = dragonId;
		Level = 1;
	}

	public string DragonId { get; private set; }

	public int Level { get; set; }

	public int Xp { get; set; }

	public DragonAge Age
	{
		get { return DragonAcademyController.DragonConfig.ComputeDragonAge( Level ); }
	}

	public string Name
	{
		get
		{
			DragonMetadata metadata = DragonAcademyController.DragonConfig.GetDragonMetadata( DragonId );
			return metadata != null ? metadata.DefaultName : DragonId;
		}
	}

	/// <summary>
	/// Experience still needed to reach the next level.
	/// </summary>
	public int XpRemaining
	{
		get { return Mathf.Max( 0, XpForLevel( Level + 1 ) - Xp ); }
	}

	/// <summary>
	/// How far the dragon is through its current level, 0 to 1.
	/// </summary>
	public float LevelProgress
	{
		get
		{
			int start = XpForLevel( Level );
			int span = XpForLevel( Level + 1 ) - start;
			return span <= 0 ? 1f : Mathf.Clamp01( (float)( Xp - start ) / span );
		}
	}

	/// <summary>
	/// The experience a dragon has in all when it reaches a level (none at level 1).
	/// </summary>
	private static int XpForLevel( int level )
	{
		DragonConfig config = DragonAcademyController.DragonConfig;
		return Mathf.RoundToInt( config.LevelXpMultiplier * Mathf.Pow( Mathf.Max( 0, level - 1 ), config.LevelXpPower ) );
	}

	/// <summary>
	/// The age's word in the dragons' asset names (baby, teen, adult).
	/// </summary>
	public static string GetAgeString( DragonAge age )
	{
		switch( age )
		{
		case DragonAge.JUVENILE:
			return "Teen";
		case DragonAge.ADULT:
			return "Adult";
		default:
			return "Baby";
		}
	}
}
