/// <summary>
/// A level's board: its size, the cells that differ from the default, and the factions
/// new tiles are drawn from (a faction listed twice comes twice as often).
/// </summary>
public class GridConfig
{
  public GridConfig()
  {
    Cells = new GridCellConfig[0];
  }

  public int Width { get; private set; }
  public int Height { get; private set; }
  public GridCellConfig[] Cells { get; private set; }
  public GameFaction[] WeightedFactions { get; private set; }
}
