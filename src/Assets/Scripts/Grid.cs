/*
 * Runs the match-three board: it builds one pooled GridCell per position in the level's
 * GridConfig, fills the cells with tiles, and keeps counts of tiles by type and faction and of
 * cell features. Start must build the cells before placing tiles, and _cells, _matrix, _rows and
 * _columns are four views of the same cell objects. FindAllTileMatches2 finds runs of three or
 * more, ProcessTileMatches2 pops them and promotes tiles into bombs, ProcessSwapCombos resolves
 * special swaps, and Refill drops existing and new tiles into gaps. Most actions are coroutines
 * that yield until their animations finish, timed from SpeedFactor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class Grid : BaseScript {

  public static readonly int MAX_GRID_SIZE = 9;
  public static readonly float TILE_MOVE_DAMPENING = 0.4f;
  public static readonly float TILE_MOVE_GRAVITY_FACTOR = 10.0f;
  /// <summary>
  /// Base speed and factor scaled by SpeedFactor; its setter derives TileMoveSpeed,
  /// TileAcceleration, TileAccelerationTime and BoltSpeed from them.
  /// </summary>
  private static readonly float BASE_TILE_MOVE_SPEED = 11.0f;
  private static readonly float TILE_ACCELERATION_FACTOR = 0.5f;
  /// <summary>
  /// The short MoveTileToCellPosition overload uses 1 / TILE_MOVE_SWAP_SPEED as its duration, which
  /// is 0.125 s at 8.
  /// </summary>
  public static readonly float TILE_MOVE_SWAP_SPEED = 8.0f;
  private static readonly float BASE_BOLT_SPEED = 0.07f;
  
  /// <summary>
  /// Must be assigned before tiles are created, because CreateBasicTile,
  /// CreateRandomDropTileSequence, Refill and the match code all dereference it.
  /// </summary>
  public GameController Game = null;
  
  /// <summary>
  /// Taken from GameController.LevelConfig.Grid in Awake; its Width and Height size the cell arrays
  /// and bound every GetCell lookup.
  /// </summary>
  private GridConfig _gridConfig = null;
  public GameObject GridCellPrefab = null;
  public GameObject BasicTilePrefab = null;
  public GameObject BlockTilePrefab = null;
  public GameObject FactionBombTilePrefab = null;
  public GameObject AreaBombTilePrefab = null;
  public GameObject HorizontalBombTilePrefab = null;
  public GameObject VerticalBombTilePrefab = null;
  public GameObject CharmTilePrefab = null;
  public GameObject GiftTilePrefab = null;
  public GameObject TimeBombTilePrefab = null;
  public GameObject LockTilePrefab = null;
  public GameObject KeyTilePrefab = null;
  /// <summary>
  /// Effect prefabs are indexed by (int) faction. The array forms of CreateEffect return null for a
  /// null array or one with fewer than 6 entries, so no effect is shown.
  /// </summary>
  public GameObject[] Match4EffectPrefabs = null;
  public GameObject[] Match5EffectPrefabs = null;
  public GameObject[] MatchTEffectPrefabs = null;
  public GameObject LineEffectPrefab = null;
  /// <summary>
  /// For special-with-special swaps, ProcessSwapCombos falls back to each tile's own pop effect
  /// when CreateEffect returns null for one of these prefabs.
  /// </summary>
  public GameObject SwapFBombFBombComboPrefab = null;
  public GameObject SwapFBombSpecialComboPrefab = null;
  public GameObject SwapFBombBasicComboPrefab = null;
  public GameObject SwapABombABombComboPrefab = null;
  public GameObject SwapABombHBombComboPrefab = null;
  public GameObject SwapABombVBombComboPrefab = null;
  public GameObject SwapHBombHBombComboPrefab = null;
  public GameObject SwapVBombVBombComboPrefab = null;
  public GameObject SwapVBombHBombComboPrefab = null;
  public GameObject SwapLockKeyComboPrefab = null;

  /// <summary>
  /// Backing value of SpeedFactor. Awake sets it through the property so that the derived speeds
  /// are computed before first use.
  /// </summary>
  private float _speedFactor = 1.0f;
  /// <summary>
  /// _cells is row-major (index y * Width + x), _matrix is indexed [x, y], _rows[y][x] and
  /// _columns[x][y]. CreateCells fills all four with the same cell objects, so a change seen
  /// through one view shows in the others.
  /// </summary>
  private GridCell[] _cells = null;
  private GridCell[,] _matrix = null;
  private GridCell[][] _rows = null;
  private GridCell[][] _columns = null;
  /// <summary>
  /// The pool named "BoardObjects", fetched in Start. The private CreateTile falls back to
  /// ScriptUtils.CreateObject while this is null or lacks the prefab.
  /// </summary>
  private ObjectPool _boardObjectPool = null;

  /// <summary>
  /// Keyed by (type, faction). For tiles with a faction, TileAdded also fills the (type, NONE) and
  /// (NONE, faction) totals, so a single key lookup answers both per-type and per-faction queries.
  /// </summary>
  private Dictionary<TileConfig, int> _tileCounts = new Dictionary<TileConfig, int>();
  /// <summary>
  /// Number of cells carrying each CellFeature, kept by CellFeatureAdded and CellFeatureRemoved;
  /// UpdateCells compares the CREEP entry against a snapshot.
  /// </summary>
  private Dictionary<CellFeature, int> _cellFeatureCounts = new Dictionary<CellFeature, int>();

  public float SpeedFactor
  {
    get
    {
      return _speedFactor;
    }
    // Rederives every motion value. TileAcceleration is 0.5 * speed², so TileAccelerationTime =
    // sqrt(2 / a) equals 2 / speed, the time to cover a distance of 1 from rest. At factor 1:
    // speed 11, a = 60.5, time ≈ 0.18 s. BoltSpeed is a time per cell and shrinks as the factor
    // grows: 0.07 s at factor 1 and 0.035 s at factor 2.
    set
    {
      _speedFactor = value;
      TileMoveSpeed = BASE_TILE_MOVE_SPEED * SpeedFactor;
      TileAcceleration = TILE_ACCELERATION_FACTOR * TileMoveSpeed * TileMoveSpeed;
      TileAccelerationTime = (Mathf.Sqrt(2.0f / TileAcceleration));
      BoltSpeed = BASE_BOLT_SPEED / SpeedFactor;
    }
  }

  public float TileMoveSpeed { get; private set; }
  
  public float TileAcceleration { get; private set; }

  public float TileAccelerationTime { get; private set; }

  public float BoltSpeed { get; private set; }
  
  /// <summary>
  /// False from Awake until Start has created every cell and its starting tiles.
  /// </summary>
  public bool Initialized { get; private set; }

  /// <summary>
  /// Indexed by (int) GridAxis. Each entry lists the two directions along that axis, negative side
  /// first.
  /// </summary>
  static GridDirection[][] _axisDirections = new GridDirection[][]
  {
    new GridDirection[] { GridDirection.LEFT, GridDirection.RIGHT },
    new GridDirection[] { GridDirection.DOWN, GridDirection.UP }
  };

  public static GridDirection[] GetAxisDirections(GridAxis axis)
  {
    return _axisDirections[(int)axis];
  }
  
  /// <summary>
  /// Turns by one quarter around the four-direction cycle. Adding 4 before % 4 keeps the result
  /// non-negative when (int) winding is negative and the direction value is 0.
  /// </summary>
  public static GridDirection GetNextDirection(GridDirection direction, Winding winding)
  {
    return (GridDirection)(((int)direction + (int)winding + 4) % 4);
  }
  
  /// <summary>
  /// Moves two steps around the four-direction cycle; for example, value 3 maps to 1.
  /// </summary>
  public static GridDirection GetOppositeDirection(GridDirection direction)
  {
    return (GridDirection)(((int)direction + 2) % 4);
  }

  /// <summary>
  /// Updates up to three counters per tile. A RED basic tile adds 1 to (BASIC, RED), (BASIC, NONE)
  /// and (NONE, RED), while a tile without a faction adds only to its own (type, faction) key. Null
  /// tiles are ignored, and missing keys start at 0.
  /// </summary>
  public void TileAdded(Tile tile)
  {
    if (tile == null)
    {
      return;
    }
    TileConfig config = new TileConfig(tile.Type, tile.Faction);
    if (!_tileCounts.ContainsKey(config))
    {
      _tileCounts[config] = 0;
    }
    _tileCounts[config]++;
    if (tile.HasFaction)
    {
      config = new TileConfig(tile.Type, GameFaction.NONE);
      if (!_tileCounts.ContainsKey(config))
      {
        _tileCounts[config] = 0;
      }
      _tileCounts[config]++;
      config = new TileConfig(TileType.NONE, tile.Faction);
      if (!_tileCounts.ContainsKey(config))
      {
        _tileCounts[config] = 0;
      }
      _tileCounts[config]++;
    }
  }

  /// <summary>
  /// Reverses TileAdded. The keys must already exist, so each call needs an earlier TileAdded for a
  /// tile with the same type and faction; otherwise the dictionary indexer throws.
  /// </summary>
  public void TileRemoved(Tile tile)
  {
    if (tile == null)
    {
      return;
    }
    TileConfig config = new TileConfig(tile.Type, tile.Faction);
    _tileCounts[config]--;
    if (tile.HasFaction)
    {
      config = new TileConfig(tile.Type, GameFaction.NONE);
      _tileCounts[config]--;
      config = new TileConfig(TileType.NONE, tile.Faction);
      _tileCounts[config]--;      
    }
  }

  /// <summary>
  /// Counts per feature, starting a missing feature at 0. CellFeatureRemoved expects the feature to
  /// have been added first.
  /// </summary>
  public void CellFeatureAdded(CellFeature feature)
  {
    if (!_cellFeatureCounts.ContainsKey(feature))
    {
      _cellFeatureCounts[feature] = 0;
    }
    _cellFeatureCounts[feature]++;
  }

  /// <summary>
  /// Compares only Y: cells on the same row count as horizontal and any other pair as vertical,
  /// with no adjacency check.
  /// </summary>
  public GridAxis GetAxisForCells(GridCell cell1, GridCell cell2)
  {
    return (cell1.GridPosition.Y == cell2.GridPosition.Y) ? GridAxis.HORIZONTAL : GridAxis.VERTICAL;
  }

  public void CellFeatureRemoved(CellFeature feature)
  {
    _cellFeatureCounts[feature]--;
  }

  /// <summary>
  /// A feature that was never added reports 0 instead of throwing.
  /// </summary>
  public int GetCellFeatureCount(CellFeature feature)
  {
    if (_cellFeatureCounts.ContainsKey(feature))
    {
      return _cellFeatureCounts[feature];
    }
    return 0;
  }

  /// <summary>
  /// Exact key lookup. Passing NONE for one argument reads the totals that TileAdded keeps for
  /// tiles with a faction.
  /// </summary>
  public int GetTileCount(TileType type, GameFaction faction)
  {
    TileConfig config = new TileConfig(type, faction);
    if (_tileCounts.ContainsKey(config))
    {
      return _tileCounts[config];
    }
    else
    {
      return 0;
    }
  }

  /// <summary>
  /// Total across factions, for example all BASIC tiles with a faction. A tile without a faction is
  /// counted here only if its own faction value is NONE.
  /// </summary>
  public int GetTileCount(TileType type)
  {
    return GetTileCount(type, GameFaction.NONE);
  }

  public int GetTileCount(GameFaction faction)
  {
    return GetTileCount(TileType.NONE, faction);
  }

  /// <summary>
  /// Setting SpeedFactor runs its setter, so TileMoveSpeed and the other derived values exist
  /// before any coroutine reads them.
  /// </summary>
  public void Awake()
  {
    Initialized = false;
    _gridConfig = GameController.LevelConfig.Grid;
    SpeedFactor = 1.0f;
  }

  /// <summary>
  /// Order matters. Both steps create pooled objects, so the pool must be fetched first, and
  /// InitializeTiles reads each cell's Config, which CreateCells sets.
  /// </summary>
  public IEnumerator Start()
  {
    _boardObjectPool = ObjectPool.GetInstance("BoardObjects");
    yield return StartAndWaitFor(CreateCells());
    yield return StartAndWaitFor(InitializeTiles());
    Initialized = true;
  }

  /// <summary>
  /// Requires Start to have built _cells.
  /// </summary>
  public void Dispose()
  {
    foreach (GridCell cell in _cells)
    {
      cell.Dispose();
    }
  }

  public GridCell GetCell(GridPosition pos)
  {
    return GetCell(pos.X, pos.Y);
  }

  /// <summary>
  /// Returns null for coordinates outside Width × Height, so callers such as GetActiveAreaCells and
  /// ProcessSwirlCombo can step off the edge and simply skip the null.
  /// </summary>
  public GridCell GetCell(int x, int y)
  {
    if (x < 0 || x >= _gridConfig.Width)
    {
      return null;
    }
    if (y < 0 || y >= _gridConfig.Height)
    {
      return null;
    }
    return _matrix[x, y];
  }

  /// <summary>
  /// Returns the internal jagged array, not a copy. GetRow, GetColumns and GetColumn do the same,
  /// and the indexed forms perform no bounds check of their own.
  /// </summary>
  public GridCell[][] GetRows()
  {
    return _rows;
  }

  public GridCell[] GetRow(int y)
  {
    return _rows[y];
  }

  public GridCell[][] GetColumns()
  {
    return _columns;
  }

  public GridCell[] GetColumn(int x)
  {
    return _columns[x];
  }

  public GridCell[] GetCells()
  {
    return _cells;
  }
  
  /// <summary>
  /// Empty, enabled, active cells that allow tile movement; Refill uses their count to size the
  /// drop sequence.
  /// </summary>
  public GridCell[] GetEmptyActiveTileableCells()
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile == null && cell.IsTileMovementAllowed)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }
  
  /// <summary>
  /// Unlike the tileable variant, this keeps cells that forbid movement; Refill rechecks
  /// IsTileMovementAllowed itself.
  /// </summary>
  public GridCell[] GetEmptyActiveCells()
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile == null)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }

  /// <summary>
  /// Each of these queries scans every cell, keeps only enabled and active ones that match, and
  /// returns a fresh array.
  /// </summary>
  public GridCell[] GetPopulatedActiveCells()
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }

  public GridCell[] GetCellsByTileFaction(GameFaction faction)
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null && cell.Tile.Faction == faction)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }

  public GridCell[] GetCellsByTileType(TileType type)
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null && cell.Tile.Type == type)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }

  /// <summary>
  /// Cells whose tile's DragonPowerEffectState holds any value other than NONE.
  /// </summary>
  public GridCell[] GetCellsWithDragonPowerEffect()
  {
    var list = new List<GridCell>();
    foreach (var cell in GetCells())
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null && cell.Tile.DragonPowerEffectState != GameFaction.NONE)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }

  public GridCell[] GetCellsByTileTypeAndFaction(TileType type, GameFaction faction)
  {
    var list = new List<GridCell>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null && 
          cell.Tile.Faction == faction && cell.Tile.Type == type)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }
  
  /// <summary>
  /// Built from the live count dictionaries; UpdateCells later compares a snapshot's CREEP count
  /// with the current one.
  /// </summary>
  public GridSnapshot GetSnapshot()
  {
    return new GridSnapshot(_tileCounts, _cellFeatureCounts);
  }

  /// <summary>
  /// One entry per faction value 0 through 5, each from a full scan by GetCellsByTileFaction.
  /// </summary>
  public int[] GetCellCountsByTileFaction()
  {  
    int[] counts = new int[6];
    for (int i = 0; i < counts.Length; ++i)
    {
      counts[i] = GetCellsByTileFaction((GameFaction) i).Length;
    }
    return counts;
  }

  /// <summary>
  /// Covers a square of side 2 * extent + 1 around origin, clipped to the grid by GetCell. Origin
  /// (0,0) with extent 1 scans x and y from -1 to 1, but only (0,0), (1,0), (0,1) and (1,1) exist.
  /// </summary>
  public GridCell[] GetActiveAreaCells(GridPosition origin, int extent)
  {
    var list = new List<GridCell>();
    for (int x = origin.X - extent; x < origin.X + 1 + extent; ++x)
    {
      for (int y = origin.Y - extent; y < origin.Y + 1 + extent; ++y)
      {
        GridCell cell = GetCell(x, y);
        if (cell != null && cell.IsEnabled && cell.IsActive)
        {
          list.Add(cell);
        }
      }
    }
    return list.ToArray();
  }

  /// <summary>
  /// Exchanges only the cells' Tile references and starts no animation, which lets
  /// GetAvailableMoves try a swap and undo it.
  /// </summary>
  public void SwapCellTiles(GridCell cell1, GridCell cell2)
  {
    Tile tmp = cell1.Tile;
    cell1.Tile = cell2.Tile;
    cell2.Tile = tmp; 
  }

  /// <summary>
  /// FindAllTileMatches skips popped cells, so cells left marked stay out of every later match
  /// search.
  /// </summary>
  public void ClearCellPoppedFlag()
  {
    foreach (var cell in _cells)
    {
      cell.IsPopped = false;
    }
  }
  
  /// <summary>
  /// Uses a default duration of 1 / TILE_MOVE_SWAP_SPEED, which is 0.125 s.
  /// </summary>
  public IEnumerator MoveTileToCellPosition(GridCell cell, RenderOrder layer = RenderOrder.TILE)
  {
    return MoveTileToCellPosition(cell, 1.0f / TILE_MOVE_SWAP_SPEED, layer);
  }
  
  /// <summary>
  /// Moves the cell's current tile to the cell centre on the given render layer with an ease-out.
  /// The enumerator from iTween.MoveTo is returned, so the caller must run it, and the cell must
  /// hold a tile.
  /// </summary>
  public IEnumerator MoveTileToCellPosition(GridCell cell, float time, RenderOrder layer = RenderOrder.TILE)
  {
    Hashtable args = iTween.Hash("position", cell.CenterWorldPosition(layer),
                                 "time", time,
                                 "easetype", iTween.EaseType.easeOutSine);
    return iTween.MoveTo(cell.Tile.gameObject, args);
  }

  /// <summary>
  /// Every cell passed must hold a tile. All shakes run together through ParallelMerge.
  /// </summary>
  public IEnumerator ShakeTileSprites(GridCell[] cells)
  {
    var ops = new List<IEnumerator>();
    foreach (GridCell cell in cells)
    {
      ops.Add(
        iTween.ShakePosition(cell.Tile.gameObject,
                             new Vector3(0.5f, 0.5f, 0.0f),
                             0.15f)
      );
    }
    return ParallelMerge(ops, 0.0f);
  }
  
  /// <summary>
  /// pos must lie inside the grid, because GetCell returns null outside it and the Tile access then
  /// throws; ClearTileHighlight has the same requirement.
  /// </summary>
  public void HighlightTile(GridPosition pos)
  {
    GridCell cell = GetCell(pos);
    if (cell.Tile != null)
    {
      cell.Tile.EnableHighlight();
    }
  }
  
  public void ClearTileHighlight(GridPosition pos)
  {
    GridCell cell = GetCell(pos);
    if (cell.Tile != null)
    {
      cell.Tile.DisableHighlight();
    }
  }
  
  /// <summary>
  /// Both cells glow at the same time for one second, in coroutines that this call does not wait
  /// for.
  /// </summary>
  public void HighlightMove(PlayerMove move)
  {
    StartCoroutine(HighlightMoveCell(move.Cell1));
    StartCoroutine(HighlightMoveCell(move.Cell2));
  }
  
  private IEnumerator HighlightMoveCell(GridCell cell)
  {
    cell.Glow = true;
    yield return new WaitForSeconds(1.0f);
    cell.Glow = false;
  }
  
  /// <summary>
  /// Captures the current scale, shrinks the tile to half size over 0.35 s, then restores the
  /// captured scale over another 0.35 s.
  /// </summary>
  private void ThrobTile(Tile tile)
  {
    Vector3 originalScale = tile.transform.localScale;
    StartCoroutine(
      SerialMerge(
        iTween.ScaleTo(
          tile.gameObject,
          new Vector3(0.5f, 0.5f, 1.0f),
          0.35f
        ),
        iTween.ScaleTo(
          tile.gameObject,
          originalScale,
          0.35f
        )
      )
    );
  }

  public void ResetGridCellColor()
  {
    foreach (GridCell cell in _cells)
    {
      cell.ResetSpriteColor();
    }
  }

  /// <summary>
  /// Colours every cell except the excluded positions. Exclusions are matched with List.Contains,
  /// and so through GridPosition.Equals.
  /// </summary>
  public void SetGridCellColor(Color c, GridPosition[] exclusionList = null)
  {
    List<GridPosition> exclusions = new List<GridPosition>();
    if (exclusionList != null)
    {
      exclusions.AddRange(exclusionList);
    }
    foreach (GridCell cell in _cells)
    {
      if (exclusions.Contains(cell.GridPosition))
      {
        continue;
      }
      cell.SetSpriteColor(c);
    }
  }

  /// <summary>
  /// Returns null for screen points that fall outside the grid.
  /// </summary>
  public GridCell ScreenToGridCell(Vector3 screenPos)
  {
    GridPosition pos = ScreenToGridPosition(screenPos);
    if (pos == null)
    {
      return null;
    }
    return GetCell(pos);
  }

  /// <summary>
  /// The grid is centred on its transform. With Width 9, local x starts at -4.5 cells: localX =
  /// -4.5 * size gives floor(0) = 0, and localX = 0 gives floor(4.5) = 4, the centre column.
  /// Positions outside the grid return null.
  /// </summary>
  public GridPosition ScreenToGridPosition(Vector3 screenPos)
  {
    Vector3 worldPos = Camera.main.ScreenToWorldPoint(screenPos);
    Vector3 localPos = gameObject.transform.InverseTransformPoint(worldPos);
     
    int gridX = Mathf.FloorToInt((localPos.x + (GameController.LevelConfig.Grid.Width / 2.0f * GridCell.GRID_CELL_SIZE)) / GridCell.GRID_CELL_SIZE);
    int gridY = Mathf.FloorToInt((localPos.y + (GameController.LevelConfig.Grid.Height / 2.0f * GridCell.GRID_CELL_SIZE)) / GridCell.GRID_CELL_SIZE);
    if (gridX < 0 || gridX >= _gridConfig.Width || gridY < 0 || gridY >= _gridConfig.Height)
    {
      return null;
    }
    return new GridPosition(gridX, gridY); 
  }
  
  public Vector3 GridPositionToWorldPosition(GridPosition pos, RenderOrder zOrder)
  {
    return GridPositionToWorldPosition(pos, (float) zOrder);
  }

  /// <summary>
  /// Inverse of ScreenToGridPosition, using cell centres. With Width 9, X = 4 gives (4 + 0.5 - 4.5)
  /// * size = 0, and X = 0 gives -4 * size. The RenderOrder overload passes its enum value as z.
  /// </summary>
  public Vector3 GridPositionToWorldPosition(GridPosition pos, float z = 0.0f)
  {
    float localX = (pos.X + 0.5f - GameController.LevelConfig.Grid.Width / 2.0f) * GridCell.GRID_CELL_SIZE;
    float localY = (pos.Y + 0.5f - GameController.LevelConfig.Grid.Height / 2.0f) * GridCell.GRID_CELL_SIZE;
    return gameObject.transform.TransformPoint(localX, localY, z); 
  }
  
  /// <summary>
  /// Returns the grid origin with z set from the render layer's numeric value.
  /// </summary>
  public Vector3 CenterWorldPosition(RenderOrder order)
  {
    return (gameObject.transform.position + new Vector3(0, 0, (int) order));
  }

  /// <summary>
  /// Checks only movability, the presence of both tiles and adjacency; whether the swap achieves
  /// anything is left to IsMoveValid.
  /// </summary>
  public bool IsMoveLegal(PlayerMove move)
  {
    // Cant make a move if either cell does not accept tile movement
    if (!(move.Cell1.IsTileMovementAllowed && move.Cell2.IsTileMovementAllowed))
    {
      return false;
    }

    if (move.Cell1.Tile == null || move.Cell2.Tile == null)
    {
      return false;
    }
    
    // cant make a move if cells are not neighbours
    if (!move.Cell1.HasNeighbor(move.Cell2))
    {
      return false;
    }
    
    return true;
  }
  
  /// <summary>
  /// Rearranges BASIC tiles in data only. Each movable BASIC tile is swapped with one random cell
  /// if that cell also holds a movable BASIC tile; otherwise it stays put. A tile can move more
  /// than once in a pass, and sprites keep their old places until CommitShuffle animates them.
  /// </summary>
  public void Shuffle()
  {
    foreach (var cell in _cells)
    {
      if (!cell.IsTileMovementAllowed || cell.Tile == null || cell.Tile.Type != TileType.BASIC)
      {
        continue;
      }
      GridCell randomCell = _cells[Utils.Random.Next(_cells.Length)];
      if (randomCell == null || !randomCell.IsTileMovementAllowed || randomCell.Tile == null || randomCell.Tile.Type != TileType.BASIC)
      {
        continue;
      }
      SwapCellTiles(cell, randomCell);
    }
  }

  /// <summary>
  /// Animates every tile in an enabled, active cell to its cell centre over 0.8 s, all at once. It
  /// shows the result of an earlier Shuffle.
  /// </summary>
  public IEnumerator CommitShuffle()
  {
    var ops = new List<IEnumerator>();
    var cells = GetCells();
    foreach (var cell in cells)
    {
      if (cell.IsEnabled && cell.IsActive && cell.Tile != null)
      {
        ops.Add(MoveTileToCellPosition(cell, 0.80f, RenderOrder.TILE));
      }
    }
    return ParallelMerge(ops, 0.0f, 0.0f);
  }
  
  /// <summary>
  /// Does a run-length scan along one row or column. A run breaks at an unmatchable or popped cell,
  /// or where IsTileMatch fails against the run's first cell. Factions R R R B B give one match of
  /// three, and the trailing B B is too short. Each match takes its faction from the first tile and
  /// has no origin.
  /// </summary>
  public List<TileMatch> FindAllTileMatches(GridCell[] cells, GridAxis axis)
  {
    var matches = new List<TileMatch>();
    var buffer = new List<GridCell>();
    foreach (var cell in cells)
    {
      if (cell.IsTileMatchable && !cell.IsPopped)
      {
        if (buffer.Count == 0 || buffer[0].IsTileMatch(cell))
        {
          buffer.Add(cell);
        }
        else
        {
          // A run counts as a match only at three or more cells.
          if (buffer.Count > 2)
          {
            matches.Add(new TileMatch(buffer[0].Tile.Faction, null, axis, buffer));
          }
          buffer = new List<GridCell>();
          if (cell.IsTileMatchable && !cell.IsPopped)
          {
            buffer.Add(cell);
          }
        }
      }
      else
      {
        if (buffer.Count > 2)
        {
          matches.Add(new TileMatch(buffer[0].Tile.Faction, null, axis, buffer));
        }
        buffer = new List<GridCell>();
      }
    }
    // final sequence needs to be checked
    if (buffer.Count > 2)
    {
      matches.Add(new TileMatch(buffer[0].Tile.Faction, null, axis, buffer));
    }
    return matches;
  }

  /// <summary>
  /// Rows give horizontal matches and columns give vertical ones. A cell at a T or L crossing
  /// appears in one of each, which ProcessTileMatches2 detects.
  /// </summary>
  public TileMatch[] FindAllTileMatches2()
  {
    var matches = new List<TileMatch>();
    foreach (var row in GetRows())
    {
      matches.AddRange(FindAllTileMatches(row, GridAxis.HORIZONTAL));
    }
    foreach (var column in GetColumns())
    {
      matches.AddRange(FindAllTileMatches(column, GridAxis.VERTICAL));
    }
    return matches.ToArray();
  }

  /// <summary>
  /// Tries every adjacent pair once, along rows and then along columns. Each legal pair is swapped
  /// in data, both cells search for matches, and the pair is swapped back whatever the result, so
  /// the board is unchanged on return.
  /// </summary>
  public PlayerMove[] GetAvailableMoves()
  {
    List<PlayerMove> available = new List<PlayerMove>();
    
    // Check rows for H-swappable tiles
    foreach (var row in _rows)
    {
      for (int i = 1; i < row.Length; ++i)
      {
        GridCell cell1 = row[i - 1];
        GridCell cell2 = row[i];
        
        PlayerMove move = new PlayerMove(cell1, cell2);
        if (IsMoveLegal(move))
        {
          SwapCellTiles(cell1, cell2);          // swap tiles to test
          
          // Both cells are searched because either moved tile can complete a run.
          List<TileMatch> matches1 = cell1.FindTileMatches();
          List<TileMatch> matches2 = cell2.FindTileMatches();
          
          if (IsMoveValid(move, matches1, matches2))
          {
            available.Add(move);
          }
          
          SwapCellTiles(cell1, cell2);          // swap them back for the rest of the analyses.
        }
      }
    }
    
    // Check columns for V-swappable tiles
    foreach (var column in _columns)
    {
      for (int i = 1; i < column.Length; ++i)
      {
        GridCell cell1 = column[i - 1];
        GridCell cell2 = column[i];
        
        PlayerMove move = new PlayerMove(cell1, cell2);
        if (IsMoveLegal(move))
        {
          SwapCellTiles(cell1, cell2);          // swap tiles to test

          List<TileMatch> matches1 = cell1.FindTileMatches();
          List<TileMatch> matches2 = cell2.FindTileMatches();
          
          if (IsMoveValid(move, matches1, matches2))
          {
            available.Add(move);
          }
          
          SwapCellTiles(cell1, cell2);          // swap them back for the rest of the analyses.
        }
      }
    }

    return available.ToArray();
  }
  
  /// <summary>
  /// Any one passing check is enough. The tiles are already swapped when GetAvailableMoves calls
  /// this, so each pairing is tested in both orders. An FBOMB beside a matchable tile that accepts
  /// FBOMB, a key and lock of the same faction, or any two SpecialTiles are valid without forming a
  /// run.
  /// </summary>
  public bool IsMoveValid(PlayerMove move, List<TileMatch> cell1Matches, List<TileMatch> cell2Matches)
  {
    // Swaps that do not create a match are invalid
    if (move.Cell1.Tile is FactionBombTile && move.Cell2.Tile is FactionBombTile)
    {
      return true;
    }

    if ((move.Cell1.Tile is KeyTile) && (move.Cell2.Tile is LockTile) && 
        (move.Cell1.Tile.Faction == move.Cell2.Tile.Faction))
    {
      return true;
    }

    if ((move.Cell2.Tile is KeyTile) && (move.Cell1.Tile is LockTile) && 
      (move.Cell1.Tile.Faction == move.Cell2.Tile.Faction))
    {
      return true;
    }

    if ((move.Cell1.Tile is FactionBombTile) && move.Cell2.IsTileMatchable && 
        move.Cell2.Tile.CanMatchWithType(TileType.FBOMB))
    {
      return true;
    }

    if ((move.Cell2.Tile is FactionBombTile) && move.Cell1.IsTileMatchable && 
        move.Cell1.Tile.CanMatchWithType(TileType.FBOMB))
    {
      return true;
    }

    if ((move.Cell1.Tile is SpecialTile) && (move.Cell2.Tile is SpecialTile))
    {
      return true;
    }

    // Otherwise the swap needs a match at either cell.
    if ((cell1Matches.Count > 0) || (cell2Matches.Count > 0))
    {
      return true;
    }
    return false;
  }
  
  /// <summary>
  /// Builds the cells across three frames: first it allocates and places pooled cells, then it runs
  /// Init on each from its config, then it refreshes backgrounds once every cell is initialised.
  /// </summary>
  private IEnumerator CreateCells()
  {
    int w = _gridConfig.Width;
    int h = _gridConfig.Height;
    
    _cells = new GridCell[w * h];
    _matrix = new GridCell[w, h];
    _rows = new GridCell[h][];
    for (int y = 0; y < h; ++y)
    {
      _rows[y] = new GridCell[w];
    }
    _columns = new GridCell[w][];
    for (int x = 0; x < w; ++x)
    {
      _columns[x] = new GridCell[h];
    }
    
    for (int y = 0; y < h; ++y)
    {
      for (int x = 0; x < w; ++x)
      {
        GridCell cell = _boardObjectPool.Instantiate<GridCell>(GridCellPrefab.name, transform);
        cell.transform.localScale = Vector3.one;
        cell.GridPosition = new GridPosition(x, y);
        cell.Grid = this;

        // Row-major index: with Width 9, cell (2, 1) lands at 1 * 9 + 2 = 11.
        _cells[(y * w) + x] = cell;
        
        _matrix[x, y] = cell;
        _rows[y][x] = cell;
        _columns[x][y] = cell;
      }
    }
    // Yielding here spreads the work across frames.
    yield return null;

    Dictionary<GridPosition, GridCellConfig> configsByGridPosition = new Dictionary<GridPosition, GridCellConfig>();
    foreach (var cellConfig in _gridConfig.Cells)
    {
      configsByGridPosition[cellConfig.Position] = cellConfig;
    }
    // Cells with no entry in _gridConfig.Cells all share this one default config object. A later
    // entry for the same position overwrites an earlier one.
    var defaultConfig = new GridCellConfig();
    foreach (var cell in _cells)
    {
      GridCellConfig config = defaultConfig;
      if (configsByGridPosition.ContainsKey(cell.GridPosition))
      {
        config = configsByGridPosition[cell.GridPosition];
      }
      cell.Init(config);
    }
    yield return null;

    foreach (var cell in _cells)
    {
      cell.UpdateBackground();
    }
  }
  
  /// <summary>
  /// Maps a tile type to its factory. FBOMB, BLOCK and GIFT ignore faction, and CHARM1 and CHARM2
  /// fix it. BASIC and the H, V and A bombs replace NONE with RandomFaction, CHARM replaces it with
  /// one of the first two faction values, and LOCK, KEY and TIMEBOMB keep NONE. Unlisted types
  /// return null.
  /// </summary>
  public Tile CreateTile(TileType type, GridCell cell = null, GameFaction faction = GameFaction.NONE)
  {
    switch(type)
    {
      case TileType.BASIC:
        return CreateBasicTile(faction, cell);
      case TileType.HBOMB:
        return CreateHorizontalBombTile(faction, cell);
      case TileType.VBOMB:
        return CreateVerticalBombTile(faction, cell);
      case TileType.ABOMB:
        return CreateAreaBombTile(faction, cell);
      case TileType.FBOMB:
        return CreateFactionBombTile(cell);
      case TileType.BLOCK:
        return CreateBlockTile(cell);
      case TileType.CHARM:
        return CreateCharmTile(faction, cell);
      case TileType.CHARM1:
        return CreateCharmTile(GameFaction.RED, cell);
      case TileType.CHARM2:
        return CreateCharmTile(GameFaction.ORANGE, cell);
      case TileType.GIFT:
        return CreateGiftTile(cell);
      case TileType.LOCK:
        return CreateLockTile(faction, cell);
      case TileType.KEY:
        return CreateKeyTile(faction, cell);
      case TileType.TIMEBOMB:
        return CreateTimeBombTile(faction, cell);

    }
    return null;
  }
  
  /// <summary>
  /// Places the new tile at the cell centre on the given layer, or at the grid origin when no cell
  /// is given. It neither assigns the tile to the cell nor shows it; callers set cell.Tile and call
  /// Show.
  /// </summary>
  private Tile CreateTile(GameObject obj, GridCell cell = null, GameFaction faction = GameFaction.NONE, RenderOrder layer = RenderOrder.TILE)
  {
    Vector3 pos = this.transform.position;
    if (cell != null)
    {
      pos = cell.CenterWorldPosition(layer);
    }
    Tile tile = null;
    // Pooled instances are created with no parent; otherwise ScriptUtils.CreateObject builds a new
    // one from the prefab.
    if (_boardObjectPool != null && _boardObjectPool.HasPrefab(obj.name))
    {
      tile = _boardObjectPool.Instantiate<Tile>(obj.name, null);
      tile.transform.position = pos;
    }
    else
    {
      tile = ScriptUtils.CreateObject<Tile>(this, obj, pos);
    }
    // Setting the faction after creation overwrites whatever faction the instance already carried.
    tile.Faction = faction;
    return tile;
  }

  /// <summary>
  /// The countdown starts from the level's TimeBombTurns constraint.
  /// </summary>
  private Tile CreateTimeBombTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    var tile = (TimeBombTile) CreateTile(TimeBombTilePrefab, cell, faction, RenderOrder.TILE);
    tile.Counter = GameController.LevelConfig.Constraints.TimeBombTurns;
    return tile;
  }

  /// <summary>
  /// NONE is replaced by a weighted random faction; the horizontal and vertical bombs follow the
  /// same rule.
  /// </summary>
  public Tile CreateAreaBombTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    return CreateTile(AreaBombTilePrefab, cell, (faction == GameFaction.NONE) ? RandomFaction() : faction, RenderOrder.TILE);
  }
  public Tile CreateFactionBombTile(GridCell cell = null)
  {
    return CreateTile(FactionBombTilePrefab, cell, GameFaction.NONE, RenderOrder.TILE);
  }
  public Tile CreateHorizontalBombTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    return CreateTile(HorizontalBombTilePrefab, cell, (faction == GameFaction.NONE) ? RandomFaction() : faction, RenderOrder.TILE);
  }
  public Tile CreateVerticalBombTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    return CreateTile(VerticalBombTilePrefab, cell, (faction == GameFaction.NONE) ? RandomFaction() : faction, RenderOrder.TILE);
  }
  public Tile CreateBlockTile(GridCell cell = null)
  {
    return CreateTile(BlockTilePrefab, cell, GameFaction.NONE, RenderOrder.TILE);
  }
  public Tile CreateGiftTile(GridCell cell = null)
  {
    return CreateTile(GiftTilePrefab, cell, GameFaction.NONE, RenderOrder.TILE);
  }
  
  /// <summary>
  /// Lock and key keep the faction as given, NONE included; IsMoveValid pairs them only when their
  /// factions are equal.
  /// </summary>
  public Tile CreateLockTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    return CreateTile(LockTilePrefab, cell, faction, RenderOrder.TILE);
  }

  public Tile CreateKeyTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    return CreateTile(KeyTilePrefab, cell, faction, RenderOrder.TILE);
  }

  /// <summary>
  /// Creates a basic tile, replacing NONE with RandomFaction, and may attach a time bonus.
  /// </summary>
  public Tile CreateBasicTile(GameFaction faction = GameFaction.NONE, GridCell cell = null)
  {
    var tile = (BasicTile) CreateTile(BasicTilePrefab, cell, (faction == GameFaction.NONE) ? RandomFaction() : faction, RenderOrder.TILE);

    // A bonus is rolled only on time-constrained levels with time bonuses enabled while the game
    // is not paused; otherwise ConstraintBonus is left untouched.
    if (Game.EnableTimeBonuses && (Game.Constraints != null) && Game.Constraints.HasTimeConstraint && !Game.IsPaused())
    {
      tile.ConstraintBonus = 0;
      // Next(1000) gives 0-999. Rolls 0-3 (0.4%) give 10, 4-9 (0.6%) give 5, 10-18 (0.9%) give 3,
      // and the remaining 98.1% give 0.
      int roll = Utils.Random.Next(1000);
      if (roll <= 3)
      {
        tile.ConstraintBonus = 10;
      } else if (roll <= 9) 
      {
        tile.ConstraintBonus = 5;
      } else if (roll <= 18) 
      {
        tile.ConstraintBonus = 3;
      } else
      {
        tile.ConstraintBonus = 0;
      }
    }
    
    return tile;
  }

  /// <summary>
  /// NONE becomes one of the first two GameFaction values at random, not a weighted faction.
  /// </summary>
  public Tile CreateCharmTile(GameFaction faction, GridCell cell = null)
  {
    if (faction == GameFaction.NONE)
    {
      faction = (GameFaction) (Utils.Random.Next(2));
    }
    return CreateTile(CharmTilePrefab, cell, faction, RenderOrder.TILE);
  }
  
  /// <summary>
  /// Builds the list of tiles that Refill drops, with at most one time bomb and one charm placed
  /// ahead of the basic filler. A count of 0 returns an empty list before any random roll.
  /// </summary>
  public List<TileConfig> CreateRandomDropTileSequence(int count)
  {
    List<TileConfig> tileSequence = new List<TileConfig>();
    if (count == 0)
    {
      return tileSequence;
    }
    
    // bias for timebombs due to timebomb counter
    int bombCount = GameController.LevelConfig.Constraints.MinimumTimeBombs;
    if (bombCount > 0)
    {
      // While the board holds fewer time bombs than the level's minimum, a 25% roll (Next(100) <
      // 25) adds a RED time bomb.
      if (GetTileCount(TileType.TIMEBOMB) < bombCount && Utils.Random.Next(100) < 25)
      {
        tileSequence.Add(new TileConfig(TileType.TIMEBOMB, GameFaction.RED));
      }
    }
    
    // second bias for charms due to charm objective
    foreach (var objective in Game.Objectives.TileObjectives)
    {
      // Only charm objectives count, and needed is what remains of the target.
      if (objective.Type == TileType.CHARM)
      {
        int needed = objective.Target - objective.Current;
        if (needed > 0)
        {
          int onBoardCount = GetTileCount(objective.Type, objective.Faction);
          // With none of that faction on the board, a charm is always added. Otherwise one is
          // added only when the board holds fewer than needed and a 2.5% roll (Next(1000) < 25)
          // succeeds. The loop stops after the first charm added, but an objective that adds
          // nothing lets the next one try.
          if (onBoardCount == 0)
          {
            tileSequence.Add(new TileConfig(TileType.CHARM, objective.Faction));
            break; // only add one charm per refill
          } else
          {
            if ((needed - onBoardCount) > 0 && Utils.Random.Next(1000) < 25)
            {
              tileSequence.Add(new TileConfig(TileType.CHARM, objective.Faction));
              break; // only add one charm per refill
            }
          }
        }
      }
    }
    
    // after biases are applied, fill the rest with basic tiles
    while (tileSequence.Count < count)
    {
      // Fills up to count with BASIC entries; their NONE faction becomes a random one when
      // Refill's CreateTile call builds them.
      tileSequence.Add(new TileConfig(TileType.BASIC, GameFaction.NONE));
    }

    // Shuffling means the biased entries are not always the first tiles that Refill spawns.
    return RandomizeTileSequence(tileSequence);
  }
  
  public GameObject CreateEffect(GameObject[] prefabsByFaction, GameFaction faction, GridCell cell)
  {
    return CreateEffect(prefabsByFaction, faction, cell.CenterWorldPosition(RenderOrder.EFFECTS));
  }

  /// <summary>
  /// Faction arrays need at least 6 entries and are indexed by (int) faction; a shorter or null
  /// array yields null and no effect.
  /// </summary>
  public GameObject CreateEffect(GameObject[] prefabsByFaction, GameFaction faction, GridPosition pos)
  {
    if (prefabsByFaction == null || prefabsByFaction.Length < 6)
    {
      return null;
    }
    return CreateEffect(prefabsByFaction[(int) faction], pos);
  }

  public GameObject CreateEffect(GameObject[] prefabsByFaction, GameFaction faction, Vector3 pos)
  {
    if (prefabsByFaction == null || prefabsByFaction.Length < 6)
    {
      return null;
    }
    return CreateEffect(prefabsByFaction[(int) faction], pos);
  }

  /// <summary>
  /// Places the effect at the midpoint of the two cells' effect-layer centres.
  /// </summary>
  public GameObject CreateEffect(GameObject prefab, GridCell cell1, GridCell cell2)
  {
    Vector3 pos = (cell1.CenterWorldPosition(RenderOrder.EFFECTS) + cell2.CenterWorldPosition(RenderOrder.EFFECTS)) / 2.0f;
    return CreateEffect(prefab, pos);
  }

  public GameObject CreateEffect(GameObject prefab, GridCell cell)
  {
    return CreateEffect(prefab, cell.CenterWorldPosition(RenderOrder.EFFECTS));
  }

  public GameObject CreateEffect(GameObject prefab, GridPosition pos)
  {
    return CreateEffect(prefab, GridPositionToWorldPosition(pos, RenderOrder.EFFECTS));
  }

  /// <summary>
  /// Takes an instance of the prefab by name from the "BoardEffects" pool and moves it to worldPos.
  /// If the pool returns null, a new object is created there instead. A null prefab gives null.
  /// </summary>
  public GameObject CreateEffect(GameObject prefab, Vector3 worldPos)
  {
    if (prefab == null)
    {
      return null;
    }
    ObjectPool pool = ObjectPool.GetInstance("BoardEffects");
    GameObject obj = pool.Instantiate(prefab.name);
    if (obj == null)
    {
      obj = ScriptUtils.CreateObject(this, prefab, worldPos);
    } else
    {
      obj.transform.position = worldPos;
    }
    return obj;
  }

  public EggsplosionEffect CreateLineEffect(GridCell start, GameFaction faction)
  {
    return CreateLineEffect(start.CenterWorldPosition(RenderOrder.EFFECTS), faction);
  }

  /// <summary>
  /// Takes the pooled "effect_egg_splosion", tints it with the faction's colour and starts it
  /// rendering at start; RunLineEffect moves it and hands it back.
  /// </summary>
  public EggsplosionEffect CreateLineEffect(Vector3 start, GameFaction faction)
  {
    ObjectPool pool = ObjectPool.GetInstance("BoardEffects");
    EggsplosionEffect line = pool.Instantiate<EggsplosionEffect>("effect_egg_splosion");
    line.SetTintColor(Utils.FactionColors[faction]);
    line.transform.position = start;
    line.StartRendering();
    return line;
  }

  public IEnumerator PopCellLine(GridCell origin, GridDirection dir, GameFaction popFaction, PopType popType, int depth, bool ignoreBlockers = false)
  {
    return PopCellLine(origin, null, dir, popFaction, popType, depth, ignoreBlockers);
  }

  /// <summary>
  /// Pops a straight line of cells and sends one line effect along it. Without end, popping starts
  /// at origin's neighbour, leaves origin alone, and stops at the grid edge or at a blocker unless
  /// ignoreBlockers is set. With end, origin itself is popped first and the walk stops after end.
  /// When origin == end, nothing is popped.
  /// </summary>
  public IEnumerator PopCellLine(GridCell origin, GridCell end, GridDirection dir, GameFaction popFaction, PopType popType, int depth, bool ignoreBlockers = false)
  {
    if (origin == end)
    {
      yield break;
    }
    List<IEnumerator> ops = new List<IEnumerator>();
    GridCell neighbor = (end == null) ? origin.GetNeighbor(dir) : origin;
    GridCell endCell = origin;
    // Each visited cell's pop enumerator is collected, not run yet. endCell ends at the last
    // visited cell, or stays at origin when no cell was visited.
    while (neighbor != null && (ignoreBlockers || !neighbor.IsBlocker))
    {
      endCell = neighbor;
      ops.Add(neighbor.ProcessPop(popFaction, popType, depth));
      if (end != null && neighbor == end)
      {
        break;
      }
      neighbor = neighbor.GetNeighbor(dir);
    }
    Vector3 startPos = origin.CenterWorldPosition(RenderOrder.EFFECTS);
    Vector3 endPos = endCell.CenterWorldPosition(RenderOrder.EFFECTS);
    Vector3 diff = endPos - startPos;
    // Example: origin at x = 2 on a 9-wide row, direction right, no blockers. Cells 3 through 8
    // give a distance of 6, so at factor 1 the effect travels for 6 * 0.07 = 0.42 s.
    int distance = ops.Count;
    StartCoroutine(RunLineEffect(startPos, popFaction, diff, distance));
    // The effect coroutine is not awaited; the pops are. BoltSpeed is passed on here, the same
    // per-cell time the effect uses.
    yield return StartAndWaitForParallelExecution(ops, 0.0f, BoltSpeed);
  }
  
  /// <summary>
  /// Moves the effect linearly by trajectory over distance * BoltSpeed seconds.
  /// </summary>
  private IEnumerator RunLineEffect(Vector3 startPos, GameFaction popFaction, Vector3 trajectory, int distance)
  { 
    EggsplosionEffect lightning = CreateLineEffect(startPos, popFaction);
    Hashtable args = iTween.Hash("amount", trajectory,
                                 "time", distance * BoltSpeed,
                                 "easetype", iTween.EaseType.linear);
    IEnumerator lineMover = iTween.MoveBy(lightning.gameObject, args);
    yield return StartAndWaitFor(lineMover);
    // Waits for the trail to finish before recycling the object.
    yield return new WaitForSeconds(lightning.trail.time);

    ObjectPool pool = ObjectPool.GetInstance("BoardEffects");
    // The object is destroyed when the pool does not accept it back.
    if (!pool.ReturnToPool(lightning.gameObject))
    {
      Destroy(lightning.gameObject);
    }
  }

  /// <summary>
  /// Picks uniformly from WeightedFactions, so a faction listed twice is twice as likely: [RED,
  /// RED, ORANGE] yields RED two times in three.
  /// </summary>
  public GameFaction RandomFaction()
  {
    return _gridConfig.WeightedFactions[Utils.Random.Next(_gridConfig.WeightedFactions.Length)];
  }

  /// <summary>
  /// Runs two passes over the cells. The first places every tile whose config fixes both type and
  /// faction; the second fills the rest, so random factions can avoid matches with the fixed tiles
  /// already placed. Cells that are disabled, inactive, creeped, or walled without a cage get no
  /// tile in either pass.
  /// </summary>
  private IEnumerator InitializeTiles()
  {
    foreach (var cell in _cells)
    {
      if (!cell.IsEnabled)
      {
        continue;
      }
      if (!cell.IsActive)
      {
        continue;
      }
      if (cell.CreepLevel != 0)
      {
        continue;
      }
      if (cell.WallLevel != 0 && !cell.IsCaged)
      {
        continue;
      }
      if (cell.Config == null)
      {
        continue;
      }
      if (cell.Config.TileType == TileType.NONE)
      {
        continue;
      }
      if (cell.Config.TileFaction == GameFaction.NONE)
      {
        continue;
      }
      TileType configType = cell.Config.TileType;
      GameFaction configFaction = cell.Config.TileFaction;
      // The config's faction is used as is.
      cell.Tile = CreateTile(configType, cell, configFaction);
      cell.Tile.Show();
    }

    // Waits one frame between the passes.
    yield return null;
    
    foreach (var cell in _cells)
    {
      if (!cell.IsEnabled)
      {
        continue;
      }
      if (!cell.IsActive)
      {
        continue;
      }
      if (cell.CreepLevel != 0)
      {
        continue;
      }
      if (cell.WallLevel != 0 && !cell.IsCaged)
      {
        continue;
      }
      // Skips cells the first pass already filled.
      if (cell.Config != null && cell.Config.TileType != TileType.NONE && cell.Config.TileFaction != GameFaction.NONE)
      {
        continue;
      }
      // With no config, a cell gets a BASIC tile of random faction; a config with type NONE leaves
      // the cell empty.
      TileType configType = TileType.BASIC;
      GameFaction configFaction = GameFaction.NONE;
      if (cell.Config != null)
      {
        configType = cell.Config.TileType;
        configFaction = cell.Config.TileFaction;
      }

      if (configType != TileType.NONE)
      {
        Tile newTile = CreateTile(configType, cell, configFaction);
        // A tile with a faction but no fixed faction rerolls until the cell forms no match. On
        // each try the tile is cleared from the cell, recoloured and assigned again before
        // FindTileMatches examines the cell.
        if (newTile.HasFaction && (configFaction == GameFaction.NONE))
        {
          do
          {
            cell.Tile = null;
            newTile.Faction = RandomFaction(); 
            cell.Tile = newTile;
          } while (cell.FindTileMatches().Count > 0);
        }
        else
        {
          cell.Tile = newTile;
        }
        cell.Tile.Show();
      }
    }
  }

  /// <summary>
  /// Forwards the pre-move hook to every cell; OnPostMove does the same for the post-move hook.
  /// </summary>
  public void OnPreMove()
  {
    foreach (var cell in GetCells())
    {
      cell.OnPreMove();
    }
  }
  
  public void OnPostMove()
  {
    foreach (var cell in GetCells())
    {
      cell.OnPostMove();
    }
  }

  /// <summary>
  /// Creep spreads by one cell only when the CREEP feature count equals the snapshot's; when the
  /// counts differ, the spread is skipped.
  /// </summary>
  public IEnumerator UpdateCells(GridSnapshot snapshot)
  {
    if (snapshot.GetCellFeatureCount(CellFeature.CREEP) == GetCellFeatureCount(CellFeature.CREEP))
    {
      yield return StartAndWaitFor(AdvanceCreep());
    }
  }

  /// <summary>
  /// Picks one cell next to existing creep and turns it into creep. Candidates must be enabled,
  /// active and movable, and either empty or holding a tile other than CHARM, LOCK, KEY, BLOCK or
  /// TIMEBOMB. The HashSet stops a cell that borders two creep cells from counting twice.
  /// </summary>
  private IEnumerator AdvanceCreep()
  {
    var creepCells = GetCreepCells();

    var neighbors = new HashSet<GridCell>();
    foreach (var creepCell in creepCells)
    {
      foreach (var neighbor in creepCell.GetNeighbors())
      {
        if (neighbor != null && neighbor.IsEnabled && neighbor.IsActive && neighbor.IsTileMovementAllowed)
        {
          if (neighbor.Tile == null || (neighbor.Tile.Type != TileType.CHARM && neighbor.Tile.Type != TileType.LOCK && 
                                        neighbor.Tile.Type != TileType.KEY && neighbor.Tile.Type != TileType.BLOCK &&
                                        neighbor.Tile.Type != TileType.TIMEBOMB))
          {
            neighbors.Add(neighbor);
          }
        }
      }
    }

    if (neighbors.Count == 0)
    {
      yield break;
    }
    GridCell advanceCell = null;

    var allNeighbors = new List<GridCell>(neighbors);
    var nonSpecialTiles = new List<GridCell>();
    foreach (var neighbor in allNeighbors)
    {
      if ((neighbor.Tile == null) || (neighbor.Tile.Type == TileType.BASIC))
      {
        nonSpecialTiles.Add(neighbor);
      }
    }
    // Preference order: empty or BASIC cells first, then anything except FBOMB, then any
    // candidate, each picked uniformly.
    if (nonSpecialTiles.Count > 0)
    {
      advanceCell = nonSpecialTiles[Utils.Random.Next(nonSpecialTiles.Count)];
    } else
    {
      var nonFBombTiles = new List<GridCell>();
      foreach(var neighbor in allNeighbors)
      {
        if ((neighbor.Tile == null) || (neighbor.Tile.Type != TileType.FBOMB))
        {
          nonFBombTiles.Add(neighbor);
        }
      }
      if (nonFBombTiles.Count > 0)
      {
        advanceCell = nonFBombTiles[Utils.Random.Next(nonFBombTiles.Count)];
      } else
      {
        advanceCell = allNeighbors[Utils.Random.Next(allNeighbors.Count)];
      }
    }

    // The chosen cell loses its tile and gets creep level 1.
    if (advanceCell != null)
    {
      advanceCell.DestroyTile();
      advanceCell.CreepLevel = 1;
      GlobalAudio.Play("Vine_Spread");
    }
  }

  private GridCell[] GetCreepCells()
  {
    var list = new List<GridCell>();
    foreach (var cell in GetCells())
    {
      if (cell.IsEnabled && cell.IsActive && cell.CreepLevel > 0)
      {
        list.Add(cell);
      }
    }
    return list.ToArray();
  }
  
  /// <summary>
  /// Empties the caller's list while building a random permutation: each step moves one random
  /// remaining entry to the result. RandomizeTiles does the same for tiles.
  /// </summary>
  private List<TileConfig> RandomizeTileSequence(List<TileConfig> tiles)
  {
    List<TileConfig> result = new List<TileConfig>();    
    while (tiles.Count > 0) 
    { 
      int index = Utils.Random.Next(0, tiles.Count); 
      result.Add(tiles[index]);
      tiles.RemoveAt(index);
    }
    return result;
  }

  private List<Tile> RandomizeTiles(List<Tile> tiles)
  {
    List<Tile> result = new List<Tile>();    
    while (tiles.Count > 0) 
    { 
      int index = Utils.Random.Next(0, tiles.Count); 
      result.Add(tiles[index]);
      tiles.RemoveAt(index);
    }
    return result;
  }

  /// <summary>
  /// Pops each charm tile in a cell with no DOWN neighbour and no portal exit, refreshing the UI
  /// once per charm.
  /// </summary>
  public IEnumerator ResolveCharms() 
  {
    // Charms fall
    GridCell[] charmCells = GetCellsByTileType(TileType.CHARM);
    var charmOps = new List<IEnumerator>();
    foreach (GridCell cell in charmCells)
    {
      if (cell.GetNeighbor(GridDirection.DOWN) == null && cell.PortalExit == null)
      {
        charmOps.Add(cell.Tile.ProcessPop(GameFaction.NONE, PopType.SPECIAL, 0));
        Game.UI.UpdateUI();
      }
    }
    yield return StartAndWaitForParallelExecution(charmOps, 0.0f, 0.0f);
    // After all pops finish, yields the number of popped charms as its last value.
    yield return charmOps.Count;
  }
  
  /// <summary>
  /// Drops tiles into empty cells until nothing moves, then animates every move at once and yields
  /// the filled cells. The board changes in data first: each tile's moves are gathered into one
  /// TilePath, and only after the board settles does each tile animate along its path.
  /// </summary>
  public IEnumerator Refill()
  {
    // Waits one frame before reading the board.
    yield return null;
    List<IEnumerator> ops = new List<IEnumerator>();

    HashSet<GridCell> updatedCells = new HashSet<GridCell>();
    Dictionary<Tile, TilePath> paths = new Dictionary<Tile, TilePath>();
    Dictionary<Tile, HashSet<GridCell>> usedPortals = new Dictionary<Tile, HashSet<GridCell>>();
    // Counts, per column, how many new tiles have spawned so far; this gives each spawn its start
    // delay.
    int[] newTileCount = new int[GetColumns().Length];
    
    bool done = true;

    GridCell[] emptyCells = GetEmptyActiveTileableCells();
    // One drop entry per empty movable cell; the vertical pass takes entries from the front.
    List<TileConfig> newTiles = CreateRandomDropTileSequence(emptyCells.Length);

    // The outer loop repeats vertical passes until nothing falls, then runs one diagonal pass, and
    // starts over while either pass moved anything.
    do
    {
      done = true;
      // shift down
      bool movedVertical = false;
      GridCell[] cells = null;
      do
      {
        movedVertical = false;
        // A tile moved in this round cannot move again until the round restarts, so tiles descend
        // one cell per round and each path gets one step per cell.
        List<Tile> movedTiles = new List<Tile>();
      
        bool loopDone = true;
        // Sweeps the empty cells again until a sweep moves nothing.
        do
        {
          loopDone = true;
          cells = GetEmptyActiveCells();
          foreach (GridCell cell in cells)
          {
            if (!cell.IsTileMovementAllowed)
            {
              continue;
            }
            // check for portal entry first, as entry faces up
            bool teleport = false;
            GridCell up = null;
            // A portal entry pulls the tile from the linked cell, unless that tile already moved
            // this round or has already passed through this same portal cell.
            if (cell.PortalEntry != null)
            {
              GridCell portalCell = GetCell(cell.PortalEntry);
              if (portalCell.Tile == null)
              {
                up = null;
              }
              else if (!movedTiles.Contains(portalCell.Tile))
              {
                if (!usedPortals.ContainsKey(portalCell.Tile) || !usedPortals[portalCell.Tile].Contains(portalCell))
                {
                  up = portalCell;
                  teleport = true;
                }
              }
            }
            // Otherwise it looks straight up, skipping cells that are enabled but inactive. A
            // disabled cell ends the search, and the next check refuses to take a tile from it.
            if (up == null)
            {
              up = cell.GetNeighbor(GridDirection.UP);
              while (up != null && (!up.IsActive && up.IsEnabled))
              {
                up = up.GetNeighbor(GridDirection.UP);
              }
            }
            // move tile down?
            if (up == null)
            {
              // no cell above this one; create a new tile that starts above the column
              TileConfig newTileConfig = newTiles[0];
              // Spawns a tile: takes the next drop entry, hides the tile, and starts its path one
              // row above the cell.
              Tile newTile = CreateTile(newTileConfig.Type, cell, newTileConfig.Faction);
              newTiles.RemoveAt(0);
              newTile.Hide();
              cell.Tile = newTile;
              if (Game.IsDimmed)
              {
                cell.SetSpriteColor(Game.DimColor);
              }
              // Post-increment, so spawns in one column get delays 0, 1, 2 in order.
              int delay = newTileCount[cell.GridPosition.X]++;
                
              updatedCells.Add(cell);
              TilePath path = new TilePath(delay, new GridPosition(cell.GridPosition.X, cell.GridPosition.Y + 1), true);
              path.AddStep(cell.GridPosition);
              paths.Add(newTile, path);
              movedTiles.Add(newTile);
              movedVertical = true;
              loopDone = false;
            }
            else if (up.IsEnabled && up.IsTileMovementAllowed && up.Tile != null && !movedTiles.Contains(up.Tile))
            {
              // copy the tile above us to us
              TilePath path = paths.ContainsKey(up.Tile) ? paths[up.Tile] : new TilePath(0, up.GridPosition, false);
              paths[up.Tile] = path;
              path.AddStep(cell.GridPosition, teleport);
              // A teleport into a cell with no UP neighbour also raises that column's spawn count,
              // which delays later spawns there. The portal cell is recorded against this tile.
              if (teleport)
              {
                if (cell.GetNeighbor(GridDirection.UP) == null)
                {
                  ++newTileCount[cell.GridPosition.X];
                }
                if (!usedPortals.ContainsKey(up.Tile))
                {
                  usedPortals[up.Tile] = new HashSet<GridCell>();
                }
                usedPortals[up.Tile].Add(up);
              }
              // This is a data move only; the sprite is animated later.
              cell.Tile = up.Tile;
              up.Tile = null;
              
              updatedCells.Add(cell); 
              movedTiles.Add(cell.Tile);
              movedVertical = true;
              loopDone = false;
            }
          }
        } while (!loopDone);
        // Any vertical move makes the outer loop run again.
        done &= !movedVertical;
      } while (movedVertical);


      // southwest fall
      // now move any neighbouring tiles that cannot accept a typical movement
      cells = GetEmptyActiveCells();
      // Diagonal pass: an empty movable cell whose upper neighbour is empty or immovable takes a
      // tile from the cell to the upper left or upper right.
      bool movedDiagonal = false;
      foreach (GridCell cell in cells)
      {
        if (!cell.IsTileMovementAllowed)
        {
          continue;
        }
        
        if (cell.Tile != null)
        {
          continue;
        }
        
        GridCell up = cell.GetNeighbor(GridDirection.UP);
        if (up == null)
        {
          continue;
        }
        
        if (up.IsTileMovementAllowed && up.Tile != null)
        {
          continue;
        }
        
        // Tries a random side first, then the other side; at most one tile moves into each cell
        // per pass.
        int side = Utils.Random.Next(2);
        GridDirection[] dirs = GetAxisDirections(GridAxis.HORIZONTAL);
        for (int i = 0; i < 2; ++i)
        {
          int index = (i + side) % 2;
          GridCell diagonal = up.GetNeighbor(dirs[index]);
          if (diagonal == null || diagonal.Tile == null || !diagonal.IsTileMovementAllowed)
          {
            continue;
          }
          
          TilePath path = paths.ContainsKey(diagonal.Tile) ? paths[diagonal.Tile] : new TilePath(0, diagonal.GridPosition, false);
          paths[diagonal.Tile] = path; 
          path.AddStep(cell.GridPosition);
          cell.Tile = diagonal.Tile;
          diagonal.Tile = null;

          updatedCells.Add(cell);
          movedDiagonal = true;
          break;
        }
      }

      // Yields one frame per outer round.
      done &= !movedDiagonal;
      yield return null;

    } while (!done);

    // move tiles
    foreach (var entry in paths)
    {
      Tile tile = entry.Key;
      TilePath path = entry.Value;
      // Each moved tile follows its whole path, and all of them run in parallel.
      ops.Add(tile.MoveAlongPath(path));
    }
    yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
    // Yields the cells that received a tile as the coroutine's final value.
    yield return new List<GridCell>(updatedCells).ToArray();
  }

  /// <summary>
  /// A tile's route: its starting cell, followed by the cells it moved into. Delay and IsNewTile
  /// are stored as given.
  /// </summary>
  public class TilePath
  {
    public class Step
    {
      public GridPosition Position;
      public bool Teleport;
      public Step(GridPosition pos, bool teleport)
      {
        Position = pos;
        Teleport = teleport;
      }
    }

    private List<Step> _steps = new List<Step>();
    
    /// <summary>
    /// The origin step is never a teleport and is never merged away.
    /// </summary>
    public TilePath(int delay, GridPosition origin, bool isNew)
    {
      Delay = delay;
      IsNewTile = isNew;
      _steps.Add(new Step(origin, false));
    }

    public bool IsNewTile { get; private set; }
    public int Delay { get; private set; }
    
    /// <summary>
    /// Collapses straight falls. When the last two steps and the new one share X, the new Y is
    /// below the earlier step's, and neither the last step nor the new one teleports, the middle
    /// step is dropped. Steps (3,5), (3,4) plus (3,3) become (3,5), (3,3). Diagonal and teleport
    /// steps are kept.
    /// </summary>
    public void AddStep(GridPosition pos, bool teleport = false)
    {
      Step newStep = new Step(pos, teleport);
      if (_steps.Count > 1 && !teleport)
      {
        Step last = _steps[_steps.Count - 1];
        Step prev = _steps[_steps.Count - 2];
        if (!last.Teleport && prev.Position.X == last.Position.X && last.Position.X == newStep.Position.X &&
            newStep.Position.Y < prev.Position.Y)
        {
          _steps.RemoveAt(_steps.Count - 1);
        }
      }
      _steps.Add(newStep);
    }

    /// <summary>
    /// ToArray returns a new array on each read.
    /// </summary>
    public Step[] Steps { get { return _steps.ToArray(); } }
  }

  /// <summary>
  /// Shows score * multiplier at the midpoint of the two cells, offset by (-8, 20). The font scale
  /// is 1.15^multiplier, so multiplier 2 gives about 1.32.
  /// </summary>
  private void CreateFloatingScoreText(GridCell cell1, GridCell cell2, GameFaction faction, int score, int multiplier)
  {
    Vector3 pos = (cell1.CenterWorldPosition(RenderOrder.EFFECTS) + cell2.CenterWorldPosition(RenderOrder.EFFECTS)) / 2.0f;
    pos += new Vector3(-8, 20, 0);
    float fontScale = Mathf.Pow(1.15f, (float) multiplier);
    FloatingText_NoShadow.DisplayText(score * multiplier, Utils.FactionColors[faction], pos, 0, 0.275f*fontScale, 0.625f*fontScale);
  }

  /// <summary>
  /// Sums tile scores while the tiles are still present, then pops every cell in parallel. The text
  /// multiplier is depth + 1, so depth 0 shows the plain score.
  /// </summary>
  public IEnumerator ProcessTileMatch(TileMatch match, int depth)
  {
    int score = 0;
    var ops = new List<IEnumerator>();
    
    foreach (var cell in match.Cells)
    {
      if (cell.Tile != null)
      {
        score += cell.Tile.ComputeScore();
      }

      ops.Add(cell.ProcessPop(match.Faction, PopType.MATCH, depth));
    }
    if (score > 0)
    {
      CreateFloatingScoreText(match.FirstCell, match.LastCell, match.Faction, score, depth + 1);
    }
    
    yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
  }

  /// <summary>
  /// Resolves a swap by its tile pairing. If cell2 holds an FBOMB or LOCK, the cells are exchanged
  /// so that tile sits in cell1, and both factions are read again to match.
  /// </summary>
  public IEnumerator ProcessSwapCombos(GridCell cell1, GridCell cell2)
  {
    GameFaction faction1 = cell1.Tile.Faction;
    GameFaction faction2 = cell2.Tile.Faction;
  
    if (cell2.Tile.Type == TileType.FBOMB || cell2.Tile.Type == TileType.LOCK)
    {
      GridCell tmp = cell1;
      cell1 = cell2;
      cell2 = tmp;
      faction1 = cell1.Tile.Faction;
      faction2 = cell2.Tile.Faction;
    }

    // A lock pairs only with a key; with any other tile this method does nothing.
    if (cell1.Tile.Type == TileType.LOCK)
    {
      if (cell2.Tile.Type == TileType.KEY)
      {
        CreateEffect(SwapLockKeyComboPrefab, cell1, cell2);

        // pop both
        yield return StartAndWaitForParallelExecution(
          cell1.ProcessPop(cell1.Tile.Faction, PopType.SWAP, 0),
          cell2.ProcessPop(cell2.Tile.Faction, PopType.SWAP, 0)
        );
        
        // create one random special bomb
        int roll = Utils.Random.Next(100);
        // Next(100): 0-9 (10%) gives an FBOMB, 10-29 (20%) an area bomb, 30-64 (35%) a horizontal
        // bomb and 65-99 (35%) a vertical bomb, placed in cell2.
        if (roll < 10)
        {
          cell2.Tile = CreateFactionBombTile(cell2);
          cell2.Tile.Show();
        } else if (roll < 30)
        {
          cell2.Tile = CreateAreaBombTile(GameFaction.NONE, cell2);
          cell2.Tile.Show();
        } else if (roll < 65)
        {
          cell2.Tile = CreateHorizontalBombTile(GameFaction.NONE, cell2);
          cell2.Tile.Show();
        } else 
        {
          cell2.Tile = CreateVerticalBombTile(GameFaction.NONE, cell2);
          cell2.Tile.Show();
        }
      }
    } else if (cell1.Tile.Type == TileType.FBOMB)
    {
      // cells collects the extra targets; any other partner type leaves it empty, so only the two
      // swapped tiles pop.
      GridCell[] cells = new GridCell[0];
      // An FBOMB with an A, H or V bomb turns every BASIC tile of the partner's faction into a
      // tile of the partner's type. cell2 is read on each iteration, so this must run before cell2
      // pops.
      if (cell2.Tile.Type == TileType.ABOMB || cell2.Tile.Type == TileType.HBOMB || cell2.Tile.Type == TileType.VBOMB)
      {
        CreateEffect(SwapFBombSpecialComboPrefab, cell1);
        cells = GetCellsByTileTypeAndFaction(TileType.BASIC, faction2);
        foreach (GridCell cell in cells)
        {
          cell.DestroyTile();
          cell.Tile = CreateTile(cell2.Tile.Type, cell, faction2);
          cell.Tile.Show();
        }
        yield return new WaitForSeconds(0.1f);
      }
      else
      {
        // Two FBOMBs target every cell on the board; a BASIC partner targets every tile of its own
        // faction.
        if (cell2.Tile.Type == TileType.FBOMB)
        {
          CreateEffect(SwapFBombFBombComboPrefab, cell1);
          cells = GetCells();
        } 
        if (cell2.Tile.Type == TileType.BASIC)
        {
          CreateEffect(SwapFBombBasicComboPrefab, cell1);
          cells = GetCellsByTileFaction(faction2);
        } 
      }

      yield return StartAndWaitForParallelExecution(
        cell1.ProcessPop(faction1, PopType.SWAP, 0),
        cell2.ProcessPop(faction2, PopType.SWAP, 0)
      );

      // The targets pop with the FBOMB's faction, after both swapped tiles have popped.
      var ops = new List<IEnumerator>();
      foreach (GridCell cell in cells)
      {
        ops.Add(cell.ProcessPop(faction1, PopType.SPECIAL, 0));
      }
      yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
    } 
    else if (cell1.Tile is SpecialTile && cell2.Tile is SpecialTile)
    {
      // Two area bombs: both pop, then a spiral spreads out from cell2.
      if (cell1.Tile.Type == TileType.ABOMB && cell2.Tile.Type == TileType.ABOMB)
      {
        // When CreateEffect yields null, the tiles' own pop effects are shown instead.
        if (CreateEffect(SwapABombABombComboPrefab, cell1, cell2) == null)
        {
          cell1.Tile.CreatePopEffect(PopType.SWAP);
          cell2.Tile.CreatePopEffect(PopType.SWAP);
        }

        yield return StartAndWaitForParallelExecution(
          cell1.ProcessPop(faction1, PopType.SWAP, 0),
          cell2.ProcessPop(faction2, PopType.SWAP, 0)
        );
        
        // Larger: just do swirl up to 9x9
        yield return StartAndWaitFor(
          ProcessSwirlCombo(cell2, faction1)
        );
      } 
      else if (cell1.Tile.Type == TileType.ABOMB || cell2.Tile.Type == TileType.ABOMB)
      {
        // An area bomb with another special gets a combo effect only for an H or V partner, but
        // every such pair pops both tiles and runs the 3x3 combo from cell2.
        if (cell1.Tile.Type == TileType.HBOMB || cell2.Tile.Type == TileType.HBOMB)
        {
          if (CreateEffect(SwapABombHBombComboPrefab, cell1, cell2) == null)
          {
            cell1.Tile.CreatePopEffect(PopType.SWAP);
            cell2.Tile.CreatePopEffect(PopType.SWAP);
          }
        }
        else if (cell1.Tile.Type == TileType.VBOMB || cell2.Tile.Type == TileType.VBOMB)
        {
          if (CreateEffect(SwapABombVBombComboPrefab, cell1, cell2) == null)
          {
            cell1.Tile.CreatePopEffect(PopType.SWAP);
            cell2.Tile.CreatePopEffect(PopType.SWAP);
          }
        }
        

        yield return StartAndWaitForParallelExecution(
          cell1.ProcessPop(faction1, PopType.SWAP, 0),
          cell2.ProcessPop(faction2, PopType.SWAP, 0)
        );
        
        yield return StartAndWaitFor(
          Process3x3Combo(cell2, faction1)
        );
      }
      else if (cell1.Tile.Type == cell2.Tile.Type)
      {
        // Equal types other than area bombs: HBOMB pairs take this branch, and every other equal
        // pair takes the VBOMB branch below.
        if (cell1.Tile.Type == TileType.HBOMB)
        {
          if (CreateEffect(SwapHBombHBombComboPrefab, cell1, cell2) == null)
          {
            cell1.Tile.CreatePopEffect(PopType.SWAP);
            cell2.Tile.CreatePopEffect(PopType.SWAP);
          }

          yield return StartAndWaitForParallelExecution(
            cell1.ProcessPop(faction1, PopType.SWAP, 0),
            cell2.ProcessPop(faction2, PopType.SWAP, 0)
          );

          var ops = new List<IEnumerator>();
          // A cross through cell2: the horizontal arms carry cell1's faction and the vertical arms
          // carry cell2's.
          ops.Add(PopCellLine(cell2, GridDirection.LEFT, faction1, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.RIGHT, faction1, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.UP, faction2, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.DOWN, faction2, PopType.SPECIAL, 0));
          yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
        }
        else
        {
          if (CreateEffect(SwapVBombVBombComboPrefab, cell1, cell2) == null)
          {
            cell1.Tile.CreatePopEffect(PopType.SWAP);
            cell2.Tile.CreatePopEffect(PopType.SWAP);
          }

          yield return StartAndWaitForParallelExecution(
            cell1.ProcessPop(faction1, PopType.SWAP, 0),
            cell2.ProcessPop(faction2, PopType.SWAP, 0)
          );

          // Here the vertical arms take cell1's faction and the horizontal arms take cell2's.
          var ops = new List<IEnumerator>();
          ops.Add(PopCellLine(cell2, GridDirection.UP, faction1, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.DOWN, faction1, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.LEFT, faction2, PopType.SPECIAL, 0));
          ops.Add(PopCellLine(cell2, GridDirection.RIGHT, faction2, PopType.SPECIAL, 0));
          yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
        }
      }
      else if (cell1.Tile.Type != cell2.Tile.Type)
      {
        // Mixed types, such as a horizontal and a vertical bomb, produce the same cross as the
        // VBOMB pair.
        if (CreateEffect(SwapVBombHBombComboPrefab, cell1, cell2) == null)
        {
          cell1.Tile.CreatePopEffect(PopType.SWAP);
          cell2.Tile.CreatePopEffect(PopType.SWAP);
        }
        yield return StartAndWaitForParallelExecution(
          cell1.ProcessPop(faction1, PopType.SWAP, 0),
          cell2.ProcessPop(faction2, PopType.SWAP, 0)
        );

        var ops = new List<IEnumerator>();
        ops.Add(PopCellLine(cell2, GridDirection.UP, faction1, PopType.SPECIAL, 0));
        ops.Add(PopCellLine(cell2, GridDirection.DOWN, faction1, PopType.SPECIAL, 0));
        ops.Add(PopCellLine(cell2, GridDirection.LEFT, faction2, PopType.SPECIAL, 0));
        ops.Add(PopCellLine(cell2, GridDirection.RIGHT, faction2, PopType.SPECIAL, 0));
        yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);
      }
      else
      {
        yield return StartAndWaitForParallelExecution(
          cell1.ProcessPop(faction1, PopType.SPECIAL, 0),
          cell2.ProcessPop(faction2, PopType.SPECIAL, 0)
        );
      }
    }
  }
  
  /// <summary>
  /// Pops the columns through origin and its left and right neighbours, all in parallel.
  /// PopCellLine skips its start cells, so when both combos run, the horizontal one covers the
  /// neighbours. Blockers stop each line.
  /// </summary>
  public IEnumerator ProcessVertical3x1Combo(GridCell origin, GameFaction faction)
  {
    var ops = new List<IEnumerator>();
    ops.Add(PopCellLine(origin, GridDirection.UP, faction, PopType.SPECIAL, 0));
    ops.Add(PopCellLine(origin, GridDirection.DOWN, faction, PopType.SPECIAL, 0));

    GridCell left = origin.GetNeighbor(GridDirection.LEFT);
    if (left != null)
    {
      ops.Add(PopCellLine(left, GridDirection.UP, faction, PopType.SPECIAL, 0));
      ops.Add(PopCellLine(left, GridDirection.DOWN, faction, PopType.SPECIAL, 0));
    }

    GridCell right = origin.GetNeighbor(GridDirection.RIGHT);
    if (right != null)
    {
      ops.Add(PopCellLine(right, GridDirection.UP, faction, PopType.SPECIAL, 0));
      ops.Add(PopCellLine(right, GridDirection.DOWN, faction, PopType.SPECIAL, 0));
    }

    return ParallelMerge(ops, 0.0f, 0.0f);
  }

  /// <summary>
  /// The row counterpart: pops the rows through origin and the cells above and below it.
  /// </summary>
  public IEnumerator ProcessHorizontal3x1Combo(GridCell origin, GameFaction faction)
  {
    var ops = new List<IEnumerator>();
    ops.Add(PopCellLine(origin, GridDirection.RIGHT, faction, PopType.SPECIAL, 0));
    ops.Add(PopCellLine(origin, GridDirection.LEFT, faction, PopType.SPECIAL, 0));

    GridCell up = origin.GetNeighbor(GridDirection.UP);
    if (up != null)
    {
      ops.Add(PopCellLine(up, GridDirection.LEFT, faction, PopType.SPECIAL, 0));
      ops.Add(PopCellLine(up, GridDirection.RIGHT, faction, PopType.SPECIAL, 0));
    }

    GridCell down = origin.GetNeighbor(GridDirection.DOWN);
    if (down != null)
    {
      ops.Add(PopCellLine(down, GridDirection.LEFT, faction, PopType.SPECIAL, 0));
      ops.Add(PopCellLine(down, GridDirection.RIGHT, faction, PopType.SPECIAL, 0));
    }

    return ParallelMerge(ops, 0.0f, 0.0f);
  }

  /// <summary>
  /// Pops a square spiral around origin one segment at a time. Segment lengths grow 1, 2, 3 and so
  /// on for 20 segments, turning a quarter after each. The first direction runs towards the centre
  /// along the axis on which origin lies farther from it, and winding picks the side of the turn.
  /// </summary>
  public IEnumerator ProcessSwirlCombo(GridCell origin, GameFaction faction)
  {
    const int MAX_LOOPS = 20;
    
    int depth = 1;
    int winding = 1;
    
    GridDirection direction = (GridDirection) (Utils.Random.Next(4));
    // Offsets to the centre: on a 9x9 grid the centre is (4, 4), and origin (1, 3) gives dx = 3,
    // dy = 1, so the spiral starts RIGHT with winding 1.
    float dx = ((GameController.LevelConfig.Grid.Width - 1) / 2.0f) - origin.GridPosition.X;
    float dy = ((GameController.LevelConfig.Grid.Height - 1) / 2.0f) - origin.GridPosition.Y;

    if (Math.Abs(dx) > Math.Abs(dy))
    {
      if (dx < 0)
      {
        direction = GridDirection.LEFT; 
        if (dy > 0)
        {
          winding = -1;
        }
      }
      else
      {
        direction = GridDirection.RIGHT;
        if (dy > 0)
        {
          winding = 1;
        }
      }
    }
    else
    {
      if (dy < 0)
      {
        direction = GridDirection.DOWN;
        if (dx > 0)
        {
          winding = 1;
        }
      }
      else
      {
        direction = GridDirection.UP;
        if (dx > 0)
        {
          winding = -1;
        }
      }
    }

    GridPosition curPos = origin.GridPosition;
    for (int i = 0; i < MAX_LOOPS; ++i)
    {
      GridCell first = null;
      GridCell last = null;
      // Walks depth positions. Off-grid positions are skipped but still advance curPos, and first
      // and last record the on-grid ends of the segment.
      for (int j = 0; j < depth; ++j)
      {
        GridCell cell = GetCell(curPos);
        if (cell != null)
        {
          last = cell;
        }
        if (cell != null && first == null)
        {
          first = cell;
        }
        curPos = curPos.Neighbor(direction);
      }

      // Pops first through last inclusive, ignoring blockers, and waits before the next segment.
      // When first and last are the same cell, PopCellLine returns at once.
      if (first != null)
      {                                            
        yield return StartAndWaitFor(PopCellLine(first, last, direction, faction, PopType.SPECIAL, 0, true));
      }
      
      ++depth;
      // Same quarter turn as GetNextDirection.
      direction = (GridDirection) (((int) direction + winding + 4) % 4);
    }
  }

  /// <summary>
  /// Pops three rows and three columns through origin, in parallel.
  /// </summary>
  public IEnumerator Process3x3Combo(GridCell origin, GameFaction faction)
  {
    return ParallelMerge(
      ProcessHorizontal3x1Combo(origin, faction),
      ProcessVertical3x1Combo(origin, faction)
    );
  }

  /// <summary>
  /// Maps each cell to every match that contains it; a cell with two matches lies where a row run
  /// crosses a column run.
  /// </summary>
  private Dictionary<GridCell, List<TileMatch>> AggregateTileMatches(TileMatch[] matches)
  {
    Dictionary<GridCell, List<TileMatch>> matchesByCell = new Dictionary<GridCell, List<TileMatch>>();
    foreach (var match in matches)
    {
      foreach (var cell in match.Cells)
      {
        if (!matchesByCell.ContainsKey(cell))
        {
          matchesByCell[cell] = new List<TileMatch>();
        }
        matchesByCell[cell].Add(match);
      }
    }
    return matchesByCell;
  }

  /// <summary>
  /// Pops all matches in parallel, then promotes tiles, first at crossings and then for lone runs
  /// of four or more. Matches used at a crossing create no other bomb.
  /// </summary>
  public IEnumerator ProcessTileMatches2(TileMatch[] matches, int depth)
  {
    var matchesByCell = AggregateTileMatches(matches);
    
    var ops = new List<IEnumerator>();
    foreach (var match in matches)
    {
      ops.Add(ProcessTileMatch(match, depth));
    }
    yield return StartAndWaitForParallelExecution(ops, 0.0f, 0.0f);

    var processedMatches = new HashSet<TileMatch>();
    foreach (var entry in matchesByCell) 
    {
      var cellMatches = entry.Value;
      // At a crossing, only the first two matches are marked as used, and the new tile takes the
      // first match's faction.
      if (cellMatches.Count > 1)
      {
        // T-Match hijacks and replaces a "deeper" tile
        GridCell cell = entry.Key;
        GameFaction faction = cellMatches[0].Faction;
        
        processedMatches.Add(cellMatches[0]);
        processedMatches.Add(cellMatches[1]);

        // Any tile left after the pops is destroyed before the new one is placed.
        if (cell.HasTile)
        {
          cell.DestroyTile();
        }
        
        // An exact length of 5 in either run gives an FBOMB; any other crossing gives an area
        // bomb. A GameEvent reports the type created.
        if (cellMatches[0].Length == 5 || cellMatches[1].Length == 5)
        {
          var props = new Dictionary<string, int>() { { TileType.FBOMB.ToString(), 1 } };
          Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
          cell.Tile = CreateFactionBombTile(cell);
          cell.Tile.Show();
          CreateEffect(Match5EffectPrefabs, faction, cell.GridPosition);
          GlobalAudio.Play("Tile_Match_Rainbow");
        }
        else 
        {
          var props = new Dictionary<string, int>() { { TileType.ABOMB.ToString(), 1 } };
          Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
          cell.Tile = CreateAreaBombTile(faction, cell);
          cell.Tile.Show();
          CreateEffect(MatchTEffectPrefabs, faction, cell.GridPosition);
          GlobalAudio.Play("Tile_Match_Swirl");
        }
      }
    }

    foreach(var match in matches)
    {
      GameFaction faction = match.Faction;
      if (!processedMatches.Contains(match))
      {
        // A run of four places a bomb at the match origin, or at the second or third cell by coin
        // flip. A horizontal run creates a VBOMB and a vertical run an HBOMB.
        if (match.Cells.Count == 4)
        {
          // match 4: create a bomb, give matching tiles to bomb
          GridCell origin = (match.Origin != null) ? match.Origin : ((Utils.Random.Next(2) == 0) ? match.Cells[1] : match.Cells[2]);
          if (origin.HasTile)
          {
            origin.DestroyTile();
          }
          if (match.Axis == GridAxis.HORIZONTAL)
          {
            var props = new Dictionary<string, int>() { { TileType.VBOMB.ToString(), 1 } };
            Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
            origin.Tile = CreateVerticalBombTile(faction, origin);
            origin.Tile.Show();
          }
          if (match.Axis == GridAxis.VERTICAL)
          {
            var props = new Dictionary<string, int>() { { TileType.HBOMB.ToString(), 1 } };
            Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
            origin.Tile = CreateHorizontalBombTile(faction, origin);
            origin.Tile.Show();
          }

          CreateEffect(Match4EffectPrefabs, faction, origin.GridPosition);
          GlobalAudio.Play("Tile_Match_Four");
        } 

        if (match.Cells.Count >= 5)
        {
          // match5/6/7... promote one tile to fbomb
          GridCell origin = (match.Origin != null) ? match.Origin : match.Cells[2];
          if (origin.HasTile)
          {
            origin.DestroyTile(); 
          }
          var props = new Dictionary<string, int>() { { TileType.FBOMB.ToString(), 1 } };
          Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
          origin.Tile = CreateFactionBombTile(origin);
          origin.Tile.Show();
          
          CreateEffect(Match5EffectPrefabs, faction, origin.GridPosition);
          GlobalAudio.Play("Tile_Match_Rainbow");
        } 
        
        // Runs of three create nothing; they only fire the BASIC event and play the match sound.
        if (match.Cells.Count == 3)
        {
          var props = new Dictionary<string, int>() { { TileType.BASIC.ToString(), 1 } };
          Game.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, props));
          GlobalAudio.Play("Tile_Match");
        }
      }
    }
  }
}
