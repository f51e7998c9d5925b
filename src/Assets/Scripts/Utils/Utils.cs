/*
 * Holds game-wide static lookups and helpers: one shared random generator, per-faction colour and
 * name tables, the booster-to-product map, and display names built from tile and cell-feature
 * enums. FactionColors is derived once from FactionHexColors when the type initializes, and the
 * faction-prefixed tile name builds on the plain one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide helpers: the shared random numbers, each faction's colour and name, the product that sells each booster,
/// enums from their numbers in the data files, and the names objectives show for tiles and cell features.
/// </summary>
public static class Utils
{
    /// <summary>
    /// The game's one random number generator.
    /// </summary>
    public static class Random
    {
        /// <summary>
        /// Created once with no explicit seed, so every Utils.Random call draws from this single
        /// sequence.
        /// </summary>
        private static readonly System.Random s_random = new System.Random();

        /// <summary>
        /// Returns 0 up to maxValue - 1; e.g. Next(6) gives 0 to 5, and Next(0) gives 0.
        /// </summary>
        public static int Next(int maxValue)
        {
            return s_random.Next(maxValue);
        }

        /// <summary>
        /// minValue is inclusive and maxValue exclusive: Next(1, 4) yields 1, 2 or 3.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            return s_random.Next(minValue, maxValue);
        }

        /// <summary>
        /// A value in [0, 1), never 1.0.
        /// </summary>
        public static double NextDouble()
        {
            return s_random.NextDouble();
        }
    }

    // Orange runes are shown as yellow and white ones as silver (DragonConfig's ability texts).
    private static readonly Dictionary<GameFaction, string> s_factionNames = new Dictionary<GameFaction, string>
    {
        { GameFaction.RED, "Red" },
        { GameFaction.ORANGE, "Yellow" },
        { GameFaction.GREEN, "Green" },
        { GameFaction.BLUE, "Blue" },
        { GameFaction.VIOLET, "Purple" },
        { GameFaction.WHITE, "Silver" },
        { GameFaction.NONE, "" }
    };

    /// <summary>
    /// Must stay declared above FactionColors: static initializers run in text order and
    /// BuildFactionColors reads this map, so declared later it would still be null. Values are
    /// RRGGBB hex digits without a leading '#'.
    /// </summary>
    public static readonly Dictionary<GameFaction, string> FactionHexColors = new Dictionary<GameFaction, string>
    {
        { GameFaction.RED, "E8312A" },
        { GameFaction.ORANGE, "F2C21B" },
        { GameFaction.GREEN, "38B729" },
        { GameFaction.BLUE, "2F7FE8" },
        { GameFaction.VIOLET, "9B45D6" },
        { GameFaction.WHITE, "A9B4C2" },
        { GameFaction.NONE, "FFFFFF" }
    };

    public static readonly Dictionary<GameFaction, Color> FactionColors = BuildFactionColors();

    public static readonly Dictionary<BoosterType, ProductId> BoosterToProductMap = new Dictionary<BoosterType, ProductId>
    {
        { BoosterType.HAMMER, ProductId.RUNIC_HAMMER },
        { BoosterType.WAND, ProductId.RAINBOW_WAND },
        { BoosterType.RAINBOW, ProductId.RAINBOW_EGG_BOOSTER },
        { BoosterType.EGGS, ProductId.EGG_COMBO_BOOSTER },
        { BoosterType.DRAGON_POWER, ProductId.DRAGON_POWER_BOOSTER }
    };

    private static Dictionary<GameFaction, Color> BuildFactionColors()
    {
        var colors = new Dictionary<GameFaction, Color>();
        foreach (KeyValuePair<GameFaction, string> hex in FactionHexColors)
        {
            // Parses the six digits as one base-16 integer.
            int rgb = System.Convert.ToInt32(hex.Value, 16);
            // Shifts out each byte and scales it to 0..1, alpha left at 1; e.g. "FF8000" gives r =
            // 1, g = 128/255 ≈ 0.502, b = 0.
            colors[hex.Key] = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
        }
        return colors;
    }

    /// <summary>
    /// Indexes directly, so a faction absent from FactionHexColors throws KeyNotFoundException.
    /// </summary>
    public static Color FactionColor(GameFaction faction)
    {
        return FactionColors[faction];
    }

    /// <summary>
    /// The faction a data file gives by number (GameFaction's order).
    /// </summary>
    public static GameFaction GetEnumByValue(int value)
    {
        // Numbers that are not defined GameFaction values fall back to NONE rather than casting to
        // an out-of-range enum.
        return System.Enum.IsDefined(typeof(GameFaction), value) ? (GameFaction)value : GameFaction.NONE;
    }

    /// <summary>
    /// The booster a data file gives by number (BoosterType's order).
    /// </summary>
    public static BoosterType GetBoosterEnumByValue(int value)
    {
        // Same fallback as GetEnumByValue, here to BoosterType.NONE.
        return System.Enum.IsDefined(typeof(BoosterType), value) ? (BoosterType)value : BoosterType.NONE;
    }

    public static string TileDisplayName(TileType type, bool plural)
    {
        string name;
        switch (type)
        {
            case TileType.BASIC: name = "Rune"; break;
            case TileType.HBOMB: name = "Row Bomb"; break;
            case TileType.VBOMB: name = "Column Bomb"; break;
            case TileType.ABOMB: name = "Area Bomb"; break;
            case TileType.FBOMB: name = "Color Bomb"; break;
            case TileType.BLOCK: name = "Block"; break;
            // All three charm types share one name, so objectives show them alike.
            case TileType.CHARM:
            case TileType.CHARM1:
            case TileType.CHARM2: name = "Charm"; break;
            case TileType.GIFT: name = "Gift"; break;
            case TileType.TIMEBOMB: name = "Time Bomb"; break;
            case TileType.LOCK: name = "Lock"; break;
            case TileType.KEY: name = "Key"; break;
            default: name = "Tile"; break;
        }
        // Plural only appends "s": "Row Bomb" becomes "Row Bombs", unknown types "Tiles".
        return plural ? name + "s" : name;
    }

    public static string TileDisplayName(TileType type, GameFaction faction, bool plural)
    {
        // NONE maps to an empty name, which drops the prefix; e.g. ORANGE, BASIC, plural gives
        // "Yellow Runes".
        string factionName = s_factionNames[faction];
        return factionName.Length == 0 ? TileDisplayName(type, plural) : factionName + " " + TileDisplayName(type, plural);
    }

    public static string CellFeatureDisplayName(CellFeature feature, bool plural)
    {
        switch (feature)
        {
            // Goo and Creep read the same singular and plural.
            case CellFeature.GOO: return "Goo";
            case CellFeature.CAGE: return plural ? "Cages" : "Cage";
            case CellFeature.WALL: return plural ? "Walls" : "Wall";
            case CellFeature.CREEP: return "Creep";
            // Any feature not matched above gets this name.
            default: return plural ? "Creep Factories" : "Creep Factory";
        }
    }
}
