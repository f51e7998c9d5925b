/// <summary>
/// How one cell of a level's board starts; cells a level doesn't list take the defaults
/// (enabled, active, a basic tile of a random faction).
/// </summary>
public class GridCellConfig
{
  public GridCellConfig()
  {
    Enabled = true;
    Active = true;
    TileType = TileType.BASIC;
    TileFaction = GameFaction.NONE;
  }

  public GridPosition Position { get; private set; }
  public bool Enabled { get; private set; }
  public bool Active { get; private set; }
  public int GooLevel { get; private set; }
  public bool Cage { get; private set; }
  public int WallLevel { get; private set; }
  public int CreepLevel { get; private set; }
  public GridPosition Portal { get; private set; }
  public TileType TileType { get; private set; }
  public GameFaction TileFaction { get; private set; }
}
