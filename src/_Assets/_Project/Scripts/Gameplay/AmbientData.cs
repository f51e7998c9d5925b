/*
 * Data for one ambient creature or effect: an asset id, a settable world position, and names for
 * the kinds of ambient as both an enum and string constants.
 */
using UnityEngine;
using JsonFx.Json;

public class Ambient
{
	[JsonIgnore]
	public enum AmbientTypes
	{
		BEAR_GRIZZLY,
		BEAR_POLAR,
		FAIRIES_FIRE,
		FAIRIES_FOREST,
		FAIRIES_PURPLE,
		OWL_BASE,
		OWL_FIRE,
		OWL_SPIRIT
	}

	/// <summary>
	/// The strings are the PascalCase forms of the enum names; nothing here converts between the
	/// two.
	/// </summary>
	public const string FAIRIES_PURPLE = "FairiesPurple";
	public const string FAIRIES_FIRE = "FairiesFire";
	public const string FAIRIES_FOREST = "FairiesForest";
	public const string OWL_FIRE = "OwlFire";
	public const string OWL_BASE = "OwlBase";
	public const string OWL_SPIRIT = "OwlSpirit";
	public const string BEAR_GRIZZLY = "BearGrizzly";
	public const string BEAR_POLAR = "BearPolar";
	
	public string AssetId { get; private set; }

	public WorldPosition Position { get; set; }
}
