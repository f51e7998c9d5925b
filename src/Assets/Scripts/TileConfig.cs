/// <summary>
/// A kind of tile: its type and faction. NONE in either stands for any, as the grid counts tiles.
/// </summary>
public class TileConfig
{
  public TileConfig(TileType type, GameFaction faction)
  {
    Type = type;
    Faction = faction;
  }

  public TileType Type { get; private set; }
  public GameFaction Faction { get; private set; }

  public override bool Equals(object obj)
  {
    TileConfig other = obj as TileConfig;
    return other != null && other.Type == Type && other.Faction == Faction;
  }

  public override int GetHashCode()
  {
    return ((int)Type * 31) ^ (int)Faction;
  }
}
