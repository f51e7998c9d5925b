using System;
using ClientSDK.Renrevel;
using JsonFx.Json;

/// <summary>
/// One level as its data file gives it (Levels/{campaign}/{id}): the board, the limits and the goals.
/// Levels sort by id.
/// </summary>
public class LevelConfig : DataObject, IComparable<LevelConfig>
{
   public string Id { get; private set; }
   public string HumanId { get; private set; }
   public string Description { get; private set; }

   public GridConfig Grid { get; private set; }
   public ConstraintConfig Constraints { get; private set; }
   public ObjectiveConfig Objectives { get; private set; }

   /// <summary>
   /// The quest milestone this level was loaded for (none when played outside the quests).
   /// </summary>
   [JsonIgnore]
   public Milestone Milestone { get; set; }

   public int CompareTo(LevelConfig other)
   {
      return (other == null) ? 1 : string.CompareOrdinal(Id, other.Id);
   }
}
