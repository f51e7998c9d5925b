/*
 * Models one square of the match board: it holds at most one tile plus layered features (goo,
 * cage, creep, wall, portal links) and draws background and drifting cloud sprites. Init stores
 * the config, links the four neighbours through Grid and applies the config through the feature
 * setters. Those setters create or animate child sprites and report feature counts to Grid; Init
 * then places the cell relative to the level size. Matching walks neighbour links recursively
 * along each axis, while ProcessPop strips one layer per pop and, when a tile pops, pops the four
 * neighbours in parallel. Reset and Dispose release child sprites and return objects to the
 * "BoardObjects" pool so the cell can be reused.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances are recycled through the "BoardObjects" pool, so Reset has to bring every field back
/// to a blank state before reuse.
/// </summary>
public class GridCell : BaseScript, Poolable
{
  /// <summary>
  /// Edge length of a cell in local units; being an int, GRID_CELL_SIZE / 2 is exactly 70 and 0.25f
  /// * GRID_CELL_SIZE is 35.
  /// </summary>
  public static readonly int GRID_CELL_SIZE = 140;


  /// <summary>
  /// Set by ProcessPop so a cell reacts only once to direct pops; within this class only Reset sets
  /// it back to false.
  /// </summary>
  public bool IsPopped { get; set; }

  public GridPosition GridPosition { get; set; }
  /// <summary>
  /// Grid and GridPosition must be assigned before Init, because ConfigureCell looks up neighbours
  /// through them and every feature setter reports to Grid.
  /// </summary>
  public Grid Grid { get; set; }


  /// <summary>
  /// Indexes the four-slot array built in ConfigureCell by the direction's integer value; null
  /// means Grid.GetCell found no cell on that side. Throws before Init and after Reset, while the
  /// array is null.
  /// </summary>
  public GridCell GetNeighbor(GridDirection direction)
  {
    return _neighbors[(int)direction];
  }

  /// <summary>
  /// Asks Grid which direction follows curDirection for this winding and returns the neighbour that
  /// way, which may be null.
  /// </summary>
  public GridCell GetNextNeighbor(GridDirection curDirection, Winding winding)
  {
    return GetNeighbor(global::Grid.GetNextDirection(curDirection, winding));
  }

  /// <summary>
  /// Returns the live array rather than a copy, so a caller writing into it changes this cell's
  /// links.
  /// </summary>
  public GridCell[] GetNeighbors()
  {
    return _neighbors;
  }


  #region Neighborhood
  /// <summary>
  /// False while ConfigureCell applies the config so CreepLevel jumps to the grown frame; Init sets
  /// it true afterwards so later creep changes animate.
  /// </summary>
  private bool _started;
  private GridCell[] _neighbors;
  #endregion



  /// <summary>
  /// Assigned by Init and cleared by Reset; ConfigureCell reads every feature from it.
  /// </summary>
  public GridCellConfig Config { get; private set; }


  public GameObject GlowPrefab;
  private Sprite _glowSprite;

  public GameObject InactiveBackgroundSpritePrefab;
  public GameObject DisabledBackgroundSpritePrefab;
  public GameObject BackgroundSpritePrefab;
  /// <summary>
  /// Both arrays are indexed by level - 1 in ErodeWall and ErodeGoo, so each needs an entry for the
  /// highest level a config can set.
  /// </summary>
  public GameObject[] WallDeathPrefabs;
  public GameObject[] GooDeathPrefabs;


  private bool _isEnabled;
  /// <summary>
  /// Disabled cells get only the disabled background and none of the configured features.
  /// </summary>
  public bool IsEnabled
  {
    get { return _isEnabled; }
    set { _isEnabled = value; }
  }

  private bool _isActive;
  /// <summary>
  /// An enabled but inactive cell draws cloud sprites over its background; config features are
  /// applied only when the cell is both enabled and active.
  /// </summary>
  public bool IsActive
  {
    get { return _isActive; }
    set { _isActive = value; }
  }

  // HasCellFeature is used when the level begins to see if this cell needs to be passed in to
  // the MatchGenerator.
  public bool HasCellFeature
  {
    // Portals and the charm arrow are not counted here.
    get { return CreepLevel > 0 || GooLevel > 0 || IsCaged || WallLevel > 0; }
  }

  private GameObject _backgroundObject;

  /// <summary>
  /// Each cloud keeps a time offset of 0 to 99 seconds and a fixed position offset, which
  /// UpdateCloud adds every frame so clouds drift out of step.
  /// </summary>
  private GameObject _cloudTop;
  private int _cloudTopOffset;
  private Vector3 _cloudTopPos;
  private GameObject _cloudRight;
  private int _cloudRightOffset;
  private Vector3 _cloudRightPos;
  private GameObject _cloudUp;
  private int _cloudUpOffset;
  private Vector3 _cloudUpPos;

  #region GridObjects
  /// <summary>
  /// Pooled sprites go back to "BoardObjects" and the rest are destroyed; feature levels are zeroed
  /// through the backing fields, so no Grid feature callbacks fire here.
  /// </summary>
  public void Reset()
  {
    // Stopped first so a running HideGlow, ErodeGoo, ErodeWall, HideCage or HideCreep cannot touch
    // sprites this method is about to release.
    StopAllCoroutines();

    Config = null;

    IsPopped = false;
    GridPosition = null;
    Grid = null;

    ObjectPool pool = ObjectPool.GetInstance("BoardObjects");
    if (_backgroundObject != null)
    {
      // Every pooled object in this class follows the same pattern: hand it back to the pool, and
      // destroy it if ReturnToPool returns false.
      if (!pool.ReturnToPool(_backgroundObject))
      {
        Destroy(_backgroundObject.gameObject);
      }
      _backgroundObject = null;
    }
    if (_cageSprite != null)
    {
      Destroy(_cageSprite.gameObject);
      _cageSprite = null;
    }
    if (_cloudRight != null)
    {
      Destroy(_cloudRight.gameObject);
      _cloudRight = null;
    }
    if (_cloudTop != null)
    {
      Destroy(_cloudTop.gameObject);
      _cloudTop = null;
    }
    if (_cloudUp != null)
    {
      Destroy(_cloudUp.gameObject);
      _cloudUp = null;
    }
    _creepLevel = 0;
    if (_creepSprite != null)
    {
      Destroy(_creepSprite.gameObject);
      _creepSprite = null;
    }
    // Dropping the saved colours lets the next SetSpriteColor capture fresh defaults from the new
    // children.
    _defaultSpriteColors = null;

    _glow = false;
    if (_glowSprite != null)
    {
      Destroy(_glowSprite.gameObject);
      _glowSprite = null;
    }
    _gooLevel = 0;
    if (_gooTopSprite != null)
    {
      if (!pool.ReturnToPool(_gooTopSprite.gameObject))
      {
        Destroy(_gooTopSprite.gameObject);
      }
      _gooTopSprite = null;
    }
    if (_gooBottomSprite != null)
    {
      if (!pool.ReturnToPool(_gooBottomSprite.gameObject))
      {
        Destroy(_gooBottomSprite.gameObject);
      }
      _gooBottomSprite = null;
    }
    _isActive = false;
    _isCaged = false;

    _isEnabled = false;

    // Neighbour queries throw until the next Init rebuilds this array.
    _neighbors = null;

    _portalEntry = null;
    _portalExit = null;
    if (_portalEntrySprite != null)
    {
      Destroy(_portalEntrySprite.gameObject);
      _portalEntrySprite = null;
    }
    if (_portalExitSprite != null)
    {
      Destroy(_portalExitSprite.gameObject);
      _portalExitSprite = null;
    }
    if (_charmArrowSprite != null)
    {
      Destroy(_charmArrowSprite.gameObject);
      _charmArrowSprite = null;
    }

    _started = false;
    // Cleared through the field, not the Tile setter, so Grid.TileRemoved is not called here.
    _tile = null;

    _wallLevel = 0;
    if (_wallSprite != null)
    {
      Destroy(_wallSprite.gameObject);
      _wallSprite = null;
    }
  }

  /// <summary>
  /// Disposes the tile while the reference is still set, then blanks the cell and hands this object
  /// to the pool, destroying it if the pool refuses.
  /// </summary>
  public void Dispose()
  {
    if (Tile != null)
    {
      Tile.Dispose();
    }
    Reset();
    ObjectPool pool = ObjectPool.GetInstance("BoardObjects");
    if (!pool.ReturnToPool(this.gameObject))
    {
      Destroy(this.gameObject);
    }
  }

  /// <summary>
  /// Rebuilds the background from scratch each call; for an enabled cell it needs the neighbour
  /// array from Init.
  /// </summary>
  public void UpdateBackground()
  {
    ObjectPool pool = ObjectPool.GetInstance("BoardObjects");
    
    if (_backgroundObject != null && !pool.ReturnToPool(_backgroundObject))
    {
      Destroy(_backgroundObject);
    }
    _backgroundObject = null;
    
    if (!_isEnabled)
    {
      // Disabled cells use the disabled sprite at TILE depth and get no clouds.
      _backgroundObject = pool.Instantiate(DisabledBackgroundSpritePrefab.name, transform);
      _backgroundObject.transform.position = CenterWorldPosition(RenderOrder.TILE);
    }
    else
    {
      GridCellBackground obj = pool.Instantiate<GridCellBackground>(BackgroundSpritePrefab.name, transform);
      obj.transform.localScale = Vector3.one;
      obj.transform.position = CenterWorldPosition(RenderOrder.BACKGROUND);
      _backgroundObject = obj.gameObject;

      // GridCellBackground receives the active flag and the live neighbour array to choose its own
      // look.
      obj.Configure(_isActive, GetNeighbors());
      if (!_isActive)
      {
        UpdateInactiveBackground(obj.gameObject);
      }
    }
  }

  /// <summary>
  /// Edge clouds go only toward UP and RIGHT neighbours that are enabled and inactive, so when both
  /// cells build backgrounds a shared edge is covered once, by the lower or left cell. A centre
  /// cloud is always added; all clouds are children of the background object.
  /// </summary>
  private void UpdateInactiveBackground(GameObject parent)
  {
    // Cloud shaded by cloud up sprite.
    PackedSprite cloud;
    GridCell neighbor = GetNeighbor(GridDirection.UP);
    if (neighbor != null && neighbor.IsEnabled && !neighbor.IsActive)
    {
      cloud = ScriptUtils.CreateObject<PackedSprite>(this, InactiveBackgroundSpritePrefab, parent, this, RenderOrder.GOO_TOP);
      // NextDouble is in [0, 1), so z moves by 0 to -0.5 to stagger overlapping clouds within one
      // layer.
      cloud.transform.localPosition += new Vector3(0, 0, (float) -Utils.Random.NextDouble() / 2f);
      cloud.transform.localPosition += new Vector3(0, GRID_CELL_SIZE / 2, 0);
      _cloudUp = cloud.gameObject;
      _cloudUpOffset = Utils.Random.Next(100);
      // Next(28) - 14 gives -14 to 13 per axis, and the added 70 in y keeps the cloud on the upper
      // edge; UpdateCloud rewrites x and y every frame from this offset plus its sway.
      _cloudUpPos = new Vector3(Utils.Random.Next(28) - 14, Utils.Random.Next(28) - 14, 0) + new Vector3(0, GRID_CELL_SIZE / 2, 0);
    }

    neighbor = GetNeighbor(GridDirection.RIGHT);
    if (neighbor != null && neighbor.IsEnabled && !neighbor.IsActive)
    {
      cloud = ScriptUtils.CreateObject<PackedSprite>(this, InactiveBackgroundSpritePrefab, parent, this, RenderOrder.GOO_TOP);
      cloud.transform.localPosition += new Vector3(0, 0, (float) -Utils.Random.NextDouble() / 2f);
      cloud.transform.localPosition += new Vector3(GRID_CELL_SIZE / 2, 0, 0);
      _cloudRight = cloud.gameObject;
      _cloudRightOffset = Utils.Random.Next(100);
      _cloudRightPos = new Vector3(Utils.Random.Next(28) - 14, Utils.Random.Next(28) - 14, 0) + new Vector3(GRID_CELL_SIZE / 2, 0, 0);
    }

    // Cloud top is shaded by neighbors.
    bool isShrouded = false;
    // Any enabled, inactive neighbour on any side marks this cell as shrouded.
    foreach (GridCell neighborCell in GetNeighbors())
    {
      if (neighborCell != null && neighborCell.IsEnabled && !neighborCell.IsActive)
      {
        isShrouded = true;
        break;
      }
    }
    // A shrouded centre cloud uses layer value -2, 75% alpha and a random -14..13 offset; an
    // unshrouded one uses -5, full alpha and no offset.
    RenderOrder spriteLayer = (RenderOrder)(isShrouded ? -2 : -5);
    float alpha = isShrouded ? 0.75f : 1.0f;

    cloud = ScriptUtils.CreateObject<PackedSprite>(this, InactiveBackgroundSpritePrefab, parent, this, spriteLayer);
    cloud.SetColor(new Color(1f, 1f, 1f, alpha));
    _cloudTopOffset = Utils.Random.Next(100);
    _cloudTopPos = !isShrouded ? Vector3.zero : new Vector3(Utils.Random.Next(28) - 14, Utils.Random.Next(28) - 14, 0);
    _cloudTop = cloud.gameObject;
  }
  #endregion


  #region Glow
  private bool _glow;
  /// <summary>
  /// Turning glow on creates a sprite that fades in over 0.2 s; turning it off fades it out and
  /// destroys it. Setting true while already true does nothing.
  /// </summary>
  public bool Glow
  {
    get
    {
      return _glow;
    }
    set
    {
      if (value && !_glow)
      {
        _glowSprite = CreateGlow();
      }
      if (!value && _glowSprite != null)
      {
        StartCoroutine(HideGlow());
      }
      _glow = value;
    }
  }

  /// <summary>
  /// The fade and the wait both last 0.2 s, so the sprite is destroyed just as it becomes fully
  /// clear.
  /// </summary>
  private IEnumerator HideGlow()
  {
    FadeSpriteAlpha.Do(_glowSprite, EZAnimation.ANIM_MODE.FromTo, Color.white, Color.clear, EZAnimation.linear, 0.2f, 0.0f, null, null);
    yield return new WaitForSeconds(0.2f);
    Destroy(_glowSprite.gameObject);
  }
  #endregion


  #region Tile
  public bool HasTile
  {
    get
    {
      return Tile != null;
    }
  }

  private Tile _tile;
  /// <summary>
  /// Replacing the tile with a different one tells Grid the old one left; a non-null tile is
  /// reparented under this cell and reported to Grid as added.
  /// </summary>
  public Tile Tile
  {
    get
    {
      return _tile;
    }
    set
    {
      if (_tile != null && _tile != value)
      {
        Grid.TileRemoved(_tile);
      }

      _tile = value;
      if (_tile != null)
      {
        _tile.transform.parent = transform;
        Grid.TileAdded(_tile);
      }
    }
  }
  #endregion


  private PackedSprite _gooTopSprite;
  private PackedSprite _gooBottomSprite;

  public GameObject GooTopSpritePrefab;
  public GameObject GooBottomSpritePrefab;
  private int _gooLevel;
  /// <summary>
  /// Going from 0 to a positive level builds both goo sprites, and lowering plays erosion from the
  /// old level. Raising a level that is already above zero only stores the number; the sprites
  /// catch up at the next idle animation.
  /// </summary>
  public int GooLevel
  {
    get
    {
      return _gooLevel;
    }
    set
    {
      if (value > 0 && _gooLevel == 0)
      {
        // Stored before StartCoroutine because Unity runs AnimateGoo up to its first yield at
        // once, and its loop would exit immediately while GooLevel was still 0.
        _gooLevel = value;
        _gooTopSprite = ObjectPool.GetInstance("BoardObjects").Instantiate<PackedSprite>("GooSpriteDesaturated", transform);
        _gooTopSprite.transform.position = CenterWorldPosition(RenderOrder.GOO_TOP);
        _gooTopSprite.SetColor(new Color(1f, 1f, 1f, 0.4f));
        _gooBottomSprite = ObjectPool.GetInstance("BoardObjects").Instantiate<PackedSprite>("GooSprite", transform);
        _gooBottomSprite.transform.position = CenterWorldPosition(RenderOrder.GOO);
        // Next(4) gives 0 to 3, so both layers share one rotation of 0, 90, 180 or 270 degrees.
        float angle = 90f * Utils.Random.Next(4);
        _gooTopSprite.transform.Rotate(Vector3.forward, angle, Space.Self);
        _gooBottomSprite.transform.Rotate(Vector3.forward, angle, Space.Self);
        Grid.CellFeatureAdded(CellFeature.GOO);

        StartCoroutine(AnimateGoo());

        _gooTopSprite.SetFrame("Idle" + value, 0);
        _gooBottomSprite.SetFrame("Idle" + value, 0);
      }
      else if (value < _gooLevel)
      {
        if (value == 0)
        {
          // Grid learns of goo removal at once, while the sprites are still eroding.
          Grid.CellFeatureRemoved(CellFeature.GOO);
        }
        StartCoroutine(ErodeGoo(_gooLevel, value));
      }
      _gooLevel = value;
    }
  }

  /// <summary>
  /// Plays the current level's death animation, spawns that level's effect 0.15 s in, and waits for
  /// both layers to finish. It then shows the new level's idle frame or returns both sprites to the
  /// pool. Only the starting level animates, so 3 to 1 plays Death3 and then shows Idle1.
  /// </summary>
  private IEnumerator ErodeGoo(int currentLevel, int newLevel)
  {
    if (currentLevel == 0)
    {
      yield break;
    }
    GlobalAudio.Play("Slime_Break");

    _gooTopSprite.PlayAnim("Death" + currentLevel);
    _gooBottomSprite.PlayAnim("Death" + currentLevel);

    yield return new WaitForSeconds(0.15f);

    ScriptUtils.CreateObject(this, GooDeathPrefabs[currentLevel - 1], gameObject, this, RenderOrder.EFFECTS);

    while (_gooTopSprite.IsAnimating() || _gooBottomSprite.IsAnimating())
    {
      yield return null;
    }

    if (newLevel > 0)
    {
      _gooTopSprite.SetFrame("Idle" + newLevel, 0);
      _gooBottomSprite.SetFrame("Idle" + newLevel, 0);
    }
    else
    {
      ObjectPool pool = ObjectPool.GetInstance("BoardObjects");
      if (_gooTopSprite != null && !pool.ReturnToPool(_gooTopSprite.gameObject))
      {
        Destroy(_gooTopSprite.gameObject);
      }
      _gooTopSprite = null;

      if (_gooBottomSprite != null && !pool.ReturnToPool(_gooBottomSprite.gameObject))
      {
        Destroy(_gooBottomSprite.gameObject);
      }
      _gooBottomSprite = null;
    }
  }


  private PackedSprite _cageSprite;

  public GameObject CageSpritePrefab;
  private bool _isCaged;
  /// <summary>
  /// Caging creates the sprite once and reports CAGE; uncaging starts the break animation and
  /// reports removal.
  /// </summary>
  public bool IsCaged
  {
    get
    {
      return _isCaged;
    }
    set
    {
      _isCaged = value;
      if (_isCaged && _cageSprite == null)
      {
        _cageSprite = CreateCage();
        Grid.CellFeatureAdded(CellFeature.CAGE);
      }
      if (!_isCaged && _cageSprite != null)
      {
        StartCoroutine(HideCage());
        Grid.CellFeatureRemoved(CellFeature.CAGE);
      }
    }
  }

  /// <summary>
  /// Plays animation 0 to its end before destroying. The field keeps the destroyed object, which
  /// Unity's overloaded == treats as null, so a later cage builds a new sprite.
  /// </summary>
  private IEnumerator HideCage()
  {
    _cageSprite.PlayAnim(0);
    while (_cageSprite.IsAnimating())
    {
      yield return null;
    }
    Destroy(_cageSprite.gameObject);
  }


  private PackedSprite _creepSprite;

  public GameObject CreepSpritePrefab;
  private int _creepLevel;
  /// <summary>
  /// Level 1 counts as CREEP and level 2 as CREEP_FACTORY in Grid; on a change the old level's
  /// feature is removed and the new one's added, so 2 to 1 removes CREEP_FACTORY and adds CREEP.
  /// </summary>
  public int CreepLevel
  {
    get
    {
      return _creepLevel;
    }
    set
    {
      int oldCreepLevel = _creepLevel;
      _creepLevel = value;

      if (oldCreepLevel != _creepLevel)
      {
        if (oldCreepLevel == 1)
        {
          Grid.CellFeatureRemoved(CellFeature.CREEP);
        }
        if (oldCreepLevel == 2)
        {
          Grid.CellFeatureRemoved(CellFeature.CREEP_FACTORY);
        }
        if (_creepLevel == 1)
        {
          Grid.CellFeatureAdded(CellFeature.CREEP);
        }
        if (_creepLevel == 2)
        {
          Grid.CellFeatureAdded(CellFeature.CREEP_FACTORY);
        }
      }

      if (_creepLevel > 0)
      {
        if (_creepSprite == null)
        {
          _creepSprite = CreateCreep();
        }

        // During Init the sprite jumps to the last frame of animation level - 1 so configured
        // creep appears fully grown; afterwards the growth animation plays.
        if (_started)
        {
          _creepSprite.PlayAnim(_creepLevel - 1);
        }
        else
        {
          _creepSprite.SetFrame(_creepLevel - 1, _creepSprite.animations[_creepLevel - 1].GetFrameCount() - 1);
        }
      }
      else if (_creepSprite != null)
      {
        StartCoroutine(HideCreep());
      }
    }
  }

  /// <summary>
  /// Plays animation 0 backwards whatever the old level was, then destroys the sprite.
  /// </summary>
  private IEnumerator HideCreep()
  {
    _creepSprite.PlayAnimInReverse(0);
    GlobalAudio.Play("Vine_Destroy");
    while (_creepSprite.IsAnimating())
    {
      yield return null;
    }
    Destroy(_creepSprite.gameObject);
  }


  private PackedSprite _wallSprite;

  public GameObject WallSpritePrefab;
  private int _wallLevel;
  /// <summary>
  /// Raising creates the sprite and reports WALL only the first time, then shows the first frame of
  /// animation value - 1; lowering starts erosion. The stored level changes at once, so movement
  /// and match checks see it before the animation ends.
  /// </summary>
  public int WallLevel
  {
    get
    {
      return _wallLevel;
    }
    set
    {
      if (_wallLevel != value)
      {
        if (value < _wallLevel)
        {
          StartCoroutine(ErodeWall(_wallLevel, value));
        }
        else if (value > 0)
        {
          if (_wallSprite == null)
          {
            _wallSprite = CreateWall();
            Grid.CellFeatureAdded(CellFeature.WALL);
          }
          _wallSprite.SetFrame(value - 1, 0);
        }
        _wallLevel = value;
      }
    }
  }

  /// <summary>
  /// Unlike goo, WALL is reported removed only after the crumble ends. Level 1 uses the wood sound
  /// and higher levels the stone sound; the effect spawns after the animation, followed by a 0.1 s
  /// pause.
  /// </summary>
  private IEnumerator ErodeWall(int currentLevel, int newLevel)
  {
    if (currentLevel == 0)
    {
      yield break;
    }
    string audio = currentLevel == 1 ? "Wall_Wood_Destroy" : "Wall_Stone_Destroy";
    GlobalAudio.Play(audio);
    _wallSprite.PlayAnim(currentLevel - 1);
    while (_wallSprite.IsAnimating())
    {
      yield return null;
    }
    ScriptUtils.CreateObject(this, WallDeathPrefabs[currentLevel - 1], gameObject, this, RenderOrder.EFFECTS);
    yield return new WaitForSeconds(0.1f);
    if (newLevel > 0)
    {
      _wallSprite.SetFrame(newLevel - 1, 0);
    }
    else
    {
      Grid.CellFeatureRemoved(CellFeature.WALL);
      Destroy(_wallSprite.gameObject);
    }
  }


  /// <summary>
  /// A cell whose config names a portal sets PortalExit to that position, and the setter sets the
  /// target's PortalEntry back to this cell, so both ends link to each other and each draws its own
  /// sprite.
  /// </summary>
  private GridPosition _portalEntry;
  private PackedSprite _portalEntrySprite;

  public GameObject PortalEntrySpritePrefab;
  public GameObject PortalEntryPopPrefab;
  private PackedSprite _portalEntryPop;
  public GridPosition PortalEntry
  {
    get
    {
      return _portalEntry;
    }
    // Only code in this class sets it, through the partner cell's PortalExit setter.
    private set
    {
      _portalEntry = value;
      if (_portalEntry != null)
      {
        if (_portalEntrySprite == null)
        {
          _portalEntrySprite = CreatePortalEntry();
        }
      }
      else
      {
        if (_portalEntrySprite != null)
        {
          Destroy(_portalEntrySprite.gameObject);
        }
      }
    }
  }

  private GridPosition _portalExit;
  private PackedSprite _portalExitSprite;

  public GameObject PortalExitSpritePrefab;
  public GameObject PortalExitPopPrefab;
  private PackedSprite _portalExitPop;
  public GridPosition PortalExit
  {
    get
    {
      return _portalExit;
    }
    private set
    {
      _portalExit = value;
      if (_portalExit != null)
      {
        if (_portalExitSprite == null)
        {
          _portalExitSprite = CreatePortalExit();
        }
        // The target cell must already exist in Grid when this cell is configured.
        Grid.GetCell(_portalExit).PortalEntry = GridPosition;
      }
      else
      {
        if (_portalExitSprite != null)
        {
          Destroy(_portalExitSprite.gameObject);
          Grid.GetCell(_portalExit).PortalEntry = null;
        }
      }
    }
  }


  public GameObject CharmArrowSpritePrefab;
  private PackedSprite _charmArrowSprite;


  /// <summary>
  /// Config must be set before ConfigureCell reads it, and _started turns true only afterwards so
  /// configured creep shows grown rather than animating.
  /// </summary>
  public void Init(GridCellConfig config)
  {
    Config = config;
    ConfigureCell();
    _started = true;

    // Hack? This is done here because it seems to be the only reliable way to
    // properly center a cell? I don't know.
    float localPosX = (GridPosition.X - GameController.LevelConfig.Grid.Width / 2.0f) * GRID_CELL_SIZE;
    float localPosY = (GridPosition.Y - GameController.LevelConfig.Grid.Height / 2.0f) * GRID_CELL_SIZE;
    // With Width 9, X 0 gives (0 - 4.5) * 140 = -630 and X 8 gives 490; adding the +70 centre
    // offset puts centres at -560 and 560, symmetric about the parent.
    transform.localPosition = new Vector3(localPosX, localPosY, 0);
  }

  /// <summary>
  /// Moves each cloud that exists every frame; cells without clouds do nothing.
  /// </summary>
  public void Update()
  {
    if (_cloudTop != null)
    {
      UpdateCloud(_cloudTop, _cloudTopOffset, _cloudTopPos);
    }

    if (_cloudUp != null)
    {
      UpdateCloud(_cloudUp, _cloudUpOffset, _cloudUpPos);
    }

    if (_cloudRight != null)
    {
      UpdateCloud(_cloudRight, _cloudRightOffset, _cloudRightPos);
    }
  }

  /// <summary>
  /// x and y trace an ellipse 7.5 by 11 units around positionOffset with a 14 s period while z is
  /// kept, and the angle sways up to 10 degrees either way with a 23 s period. At time 3.5 s
  /// interp0 is 0.25, giving x 7.5 and y 0.
  /// </summary>
  private void UpdateCloud(GameObject cloud, int timeOffset, Vector3 positionOffset)
  {
    float time = Time.timeSinceLevelLoad + timeOffset;
    float interp0 = (time % 14) / 14;
    float interp1 = (time % 23) / 23;

    float a = Mathf.Sin(interp0 * 2 * Mathf.PI);
    float b = Mathf.Cos(interp0 * 2 * Mathf.PI);
    float c = Mathf.Sin(interp1 * 2 * Mathf.PI);
    cloud.transform.localPosition = new Vector3(a * 7.5f, b * 11, cloud.transform.localPosition.z) + positionOffset;
    // Resetting to identity first makes the sway angle absolute instead of accumulating frame to
    // frame.
    cloud.transform.rotation = Quaternion.identity;
    cloud.transform.Rotate(Vector3.forward, c * 10, Space.Self);
  }

  /// <summary>
  /// Replays the current level's idle animation after random waits of 20 to 120 s; the loop ends
  /// once GooLevel is 0 after a wait, or when Reset stops all coroutines.
  /// </summary>
  private IEnumerator AnimateGoo()
  {
    while (GooLevel > 0)
    {
      yield return new WaitForSeconds(20 + (float)Utils.Random.NextDouble() * 100);
      if (_gooTopSprite != null && GooLevel > 0)  // Just in case goo is gone?
      {
        _gooTopSprite.PlayAnim("Idle" + GooLevel);
        _gooBottomSprite.PlayAnim("Idle" + GooLevel);
      }
    }
  }

  /// <summary>
  /// Captures each child sprite's colour only on the first call after a reset, so repeated tints
  /// never overwrite the saved originals.
  /// </summary>
  private Dictionary<PackedSprite, Color> _defaultSpriteColors;
  public void SetSpriteColor(Color c)
  {
    PackedSprite[] sprites = GetComponentsInChildren<PackedSprite>();

    if (_defaultSpriteColors == null)
    {
      _defaultSpriteColors = new Dictionary<PackedSprite, Color>();
      foreach (PackedSprite sprite in sprites)
      {
        _defaultSpriteColors.Add(sprite, sprite.Color);
      }
    }

    foreach (PackedSprite sprite in sprites)
    {
      sprite.SetColor(c);
    }
  }

  /// <summary>
  /// Restores the captured colours and forgets them. Every current PackedSprite child must have
  /// existed at the first SetSpriteColor call, since the dictionary indexer throws for sprites it
  /// never saved.
  /// </summary>
  public void ResetSpriteColor()
  {
    if (_defaultSpriteColors == null)
    {
      return;
    }
    PackedSprite[] sprites = GetComponentsInChildren<PackedSprite>();
    foreach (PackedSprite sprite in sprites)
    {
      sprite.SetColor(_defaultSpriteColors[sprite]);
    }
    _defaultSpriteColors = null;
  }

  /// <summary>
  /// UP is Y + 1, matching Init, which places higher Y further up. Feature setters run only for
  /// enabled, active cells, and each one calls Grid.
  /// </summary>
  private void ConfigureCell()
  {
    // Setup neighbor relationships.
    _neighbors = new GridCell[4];
    _neighbors[(int)GridDirection.LEFT] = Grid.GetCell(GridPosition.X - 1, GridPosition.Y);
    _neighbors[(int)GridDirection.RIGHT] = Grid.GetCell(GridPosition.X + 1, GridPosition.Y);
    _neighbors[(int)GridDirection.UP] = Grid.GetCell(GridPosition.X, GridPosition.Y + 1);
    _neighbors[(int)GridDirection.DOWN] = Grid.GetCell(GridPosition.X, GridPosition.Y - 1);

    // Configure.
    IsEnabled = Config.Enabled;
    IsActive = Config.Active;

    if (IsEnabled && IsActive)
    {
      GooLevel = Config.GooLevel;
      IsCaged = Config.Cage;
      WallLevel = Config.WallLevel;
      CreepLevel = Config.CreepLevel;
      PortalExit = Config.Portal;

      // Only in levels whose objectives include charms, an arrow marks enabled active cells with
      // no cell below and no portal leading out.
      if (GameController.LevelConfig.Objectives.HasCharms() && GetNeighbor(GridDirection.DOWN) == null && PortalExit == null)
      {
        _charmArrowSprite = CreateCharmArrow();
      }
    }
  }

  /// <summary>
  /// Offset (70, 70) from the transform, with the render order's integer value as z, so draw depth
  /// follows RenderOrder.
  /// </summary>
  public Vector3 CenterLocalPosition(RenderOrder order)
  {
    return new Vector3(GRID_CELL_SIZE / 2, GRID_CELL_SIZE / 2, (int)order);
  }

  /// <summary>
  /// Adds the offset to the world position without applying the transform's rotation or scale.
  /// </summary>
  public Vector3 CenterWorldPosition(RenderOrder order)
  {
    return transform.position + CenterLocalPosition(order);
  }

  /// <summary>
  /// Half-scale glow on the GOO layer, faded in from clear to white over 0.2 s.
  /// </summary>
  private Sprite CreateGlow()
  {
    Sprite createdObject = ScriptUtils.CreateObject<Sprite>(this, GlowPrefab, gameObject, this, RenderOrder.GOO);
    createdObject.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
    FadeSpriteAlpha.Do(createdObject, EZAnimation.ANIM_MODE.FromTo, Color.clear, Color.white, EZAnimation.linear, 0.2f, 0.0f, null, null);
    return createdObject;
  }

  /// <summary>
  /// Every feature sprite goes through this helper, parented to this cell at the given render
  /// order.
  /// </summary>
  private PackedSprite CreateChildPackedSprite(GameObject prefab, RenderOrder renderOrder)
  {
    return ScriptUtils.CreateObject<PackedSprite>(this, prefab, gameObject, this, renderOrder);
  }

  private PackedSprite CreateCage()
  {
    return CreateChildPackedSprite(CageSpritePrefab, RenderOrder.CAGE);
  }

  private PackedSprite CreateCreep()
  {
    return CreateChildPackedSprite(CreepSpritePrefab, RenderOrder.CREEP);
  }

  private PackedSprite CreateWall()
  {
    // This breaks the pattern set by others, but this sprite needs to be under the tile background
    // for aesthetic reasons.
    return CreateChildPackedSprite(WallSpritePrefab, RenderOrder.WALL);
  }

  /// <summary>
  /// The entry sprite moves 35 units up; the exit sprite below moves 105 down and the charm arrow
  /// 63 down.
  /// </summary>
  private PackedSprite CreatePortalEntry()
  {
    PackedSprite createdObject = CreateChildPackedSprite(PortalEntrySpritePrefab, RenderOrder.PORTAL);
    createdObject.transform.localPosition += new Vector3(0, 0.25f * GRID_CELL_SIZE, 0);
    return createdObject;
  }

  private PackedSprite CreatePortalExit()
  {
    PackedSprite createdObject = CreateChildPackedSprite(PortalExitSpritePrefab, RenderOrder.PORTAL);
    createdObject.transform.localPosition += new Vector3(0, -0.75f * GRID_CELL_SIZE, 0);
    return createdObject;
  }

  private PackedSprite CreateCharmArrow()
  {
    PackedSprite createdObject = CreateChildPackedSprite(CharmArrowSpritePrefab, RenderOrder.OVERLAY);
    createdObject.transform.localPosition += new Vector3(0, -0.45f * GRID_CELL_SIZE, 0);
    // The prefab must carry an IngredientArrow component; its bounce starts as soon as the arrow
    // is made.
    createdObject.GetComponent<IngredientArrow>().StartBounce();
    return createdObject;
  }

  /// <summary>
  /// Clears through the Tile setter first so Grid.TileRemoved fires, then disposes the tile;
  /// returns false for an empty cell.
  /// </summary>
  public bool DestroyTile()
  {
    if (Tile == null)
    {
      return false;
    }

    Tile t = Tile;
    Tile = null;
    t.Dispose();
    return true;
  }

  /// <summary>
  /// Compares references over the four slots, so passing null returns true whenever a side has no
  /// neighbour.
  /// </summary>
  public bool HasNeighbor(GridCell cell)
  {
    for (int i = 0; i < 4; ++i)
    {
      if (_neighbors[i] == cell)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Checks both axes, GridAxis values 0 and 1, and keeps runs of at least three, so a cell at an L
  /// corner or a plus centre returns two matches. Returns an empty list when this cell's tile is
  /// not matchable.
  /// </summary>
  public List<TileMatch> FindTileMatches()
  {
    List<TileMatch> matches = new List<TileMatch>();
    if (IsTileMatchable)
    {
      for (int i = 0; i < 2; ++i)
      {
        GridAxis axis = (GridAxis)i;
        TileMatch match = FindTileMatchAlongAxis(axis);
        if (match.Cells.Count >= 3)
        {
          matches.Add(match);
        }
      }
    }
    return matches;
  }

  /// <summary>
  /// Cells found toward directions[0] are reversed so the run reads from that far end, through this
  /// cell, to the far end toward directions[1]. Two matches on the first side and one on the second
  /// give [far, near, this, near], four cells. Needs a tile here, and the run is not filtered by
  /// length.
  /// </summary>
  public TileMatch FindTileMatchAlongAxis(GridAxis axis)
  {
    GridDirection[] directions = global::Grid.GetAxisDirections(axis);
    GridCell neighbor0 = GetNeighbor(directions[0]);
    GridCell neighbor1 = GetNeighbor(directions[1]);

    List<GridCell> cells = new List<GridCell>();
    if (neighbor0 != null)
    {
      List<GridCell> cells0 = neighbor0.SearchDirectionForMatchingTiles(directions[0], Tile.Type, Tile.Faction);
      cells0.Reverse();
      cells.AddRange(cells0);
    }
    cells.Add(this);
    if (neighbor1 != null)
    {
      List<GridCell> cells1 = neighbor1.SearchDirectionForMatchingTiles(directions[1], Tile.Type, Tile.Faction);
      cells.AddRange(cells1);
    }

    return new TileMatch(Tile.Faction, this, axis, cells);
  }

  /// <summary>
  /// Adds this cell and recurses in dir while cells are matchable and their tiles match the type
  /// and faction, stopping at the first failure or missing neighbour; results run nearest first.
  /// </summary>
  private List<GridCell> SearchDirectionForMatchingTiles(GridDirection dir, TileType type, GameFaction faction)
  {
    List<GridCell> result = new List<GridCell>();
    if (!IsTileMatchable || !Tile.IsMatch(type, faction))
    {
      return result;
    }

    result.Add(this);

    GridCell neighbor = GetNeighbor(dir);
    if (neighbor != null)
    {
      result.AddRange(neighbor.SearchDirectionForMatchingTiles(dir, type, faction));
    }

    return result;
  }


  public bool IsBlocker
  {
    get
    {
      return HasTile && Tile.Type == TileType.BLOCK;
    }
  }

  /// <summary>
  /// A cage stops tiles moving but, unlike walls and creep, not matching, which is why
  /// IsMatchAllowed leaves it out.
  /// </summary>
  public bool IsTileMovementAllowed
  {
    get
    {
      return IsEnabled && IsActive && !IsCaged && WallLevel == 0 && CreepLevel == 0;
    }
  }

  public bool IsMatchAllowed
  {
    get
    {
      return IsEnabled && IsActive && WallLevel == 0 && CreepLevel == 0;
    }
  }

  public bool IsTileMatchable
  {
    get
    {
      return IsMatchAllowed && HasTile && Tile.IsMatchable;
    }
  }

  /// <summary>
  /// Both cells must be matchable, and cell must not be null.
  /// </summary>
  public bool IsTileMatch(GridCell cell)
  {
    return IsTileMatchable && cell.IsTileMatchable && Tile.IsMatch(cell.Tile);
  }

  public virtual void OnPreMove()
  {
    if (Tile != null)
    {
      Tile.OnPreMove();
    }
  }

  public virtual void OnPostMove()
  {
    if (Tile != null)
    {
      Tile.OnPostMove();
    }
  }

  /// <summary>
  /// Sends a CELLPOP event carrying the properties built in ProcessPop.
  /// </summary>
  private void FirePopEvent(Dictionary<string, int> properties)
  {
    Grid.Game.GameEventManager.FireEvent(new GameEvent(GameEventType.CELLPOP, properties));
  }

  /// <summary>
  /// Score is (depth + 1) times the ScoreMap entry for this feature's CELLPOP key, so depth 1 with
  /// an entry of 50 shows 100; nothing shows when the key is absent. Text spawns at the centre
  /// shifted (-8, 20), white unless a faction is given.
  /// </summary>
  private void CreateFloatingScoreText(CellFeature feature, GameFaction faction = GameFaction.NONE, int depth = 0, int drift = -1)
  {
    int depthMult = depth + 1;
    string key = StatCounter.CreateKey(GameEventType.CELLPOP, feature);
    if (GameController.ScoreConfig.ScoreMap.ContainsKey(key))
    {
      int score = depthMult * GameController.ScoreConfig.ScoreMap[key];
      Vector3 spawnPos = CenterWorldPosition(RenderOrder.EFFECTS);
      spawnPos += new Vector3(-8f, 20f, 0f);
      Color c = faction == GameFaction.NONE ? Color.white : Utils.FactionColor(faction);
      FloatingText_NoShadow.DisplayText(score.ToString(), c, spawnPos, 0f, 0.1f, 0.5f, 1f, drift, null);
    }
  }

  /// <summary>
  /// Strips one layer per pop. NEIGHBOR pops ignore IsPopped, so several can hit a cell in one
  /// cascade, and they never spread further. Other pop types act only while IsPopped is false:
  /// creep, wall, cage, then goo plus tile, in that priority. Disabled or inactive cells return
  /// without an event; others fire CELLPOP, with only "depth" when nothing cleared.
  /// </summary>
  public IEnumerator ProcessPop(GameFaction popFaction, PopType popType, int depth = 0)
  {
    Dictionary<string, int> properties = new Dictionary<string, int>();
    properties["depth"] = depth;
    if (!IsEnabled || !IsActive)
    {
      yield break;
    }
    if (popType == PopType.NEIGHBOR)
    {
      // A level-2 factory is marked popped but kept.
      if (CreepLevel > 0)
      {
        IsPopped = true;
        if (CreepLevel == 1)  // Don't clear factories due to neighbor pops.
        {
          CreepLevel = 0;
          CreateFloatingScoreText(CellFeature.CREEP, depth: depth, drift: 0);
          properties.Add(CellFeature.CREEP.ToString(), 1);
        }
      }
      else if (WallLevel > 0)
      {
        IsPopped = true;
        WallLevel -= 1;
        CreateFloatingScoreText(CellFeature.WALL, depth: depth, drift: 0);
        properties.Add(CellFeature.WALL.ToString(), 1);
      }
      else if (Tile != null && Tile.IsPoppable(popType))
      {
        // A tile popped by a neighbour does not set IsPopped.
        yield return StartAndWaitFor(Tile.ProcessPop(popFaction, popType, depth));
      }
    }
    else if (!IsPopped)
    {
      IsPopped = true;

      if (CreepLevel > 0)
      {
        // Direct pops likewise leave factories standing.
        if (CreepLevel == 1)
        {
          CreepLevel = 0;
          CreateFloatingScoreText(CellFeature.CREEP, depth: depth, drift: 0);
          properties.Add(CellFeature.CREEP.ToString(), 1);
        }
      }
      else if (WallLevel > 0)
      {
        WallLevel -= 1;
        CreateFloatingScoreText(CellFeature.WALL, depth: depth, drift: 0);
        properties.Add(CellFeature.WALL.ToString(), 1);
      }
      else if (IsCaged)
      {
        IsCaged = false;
        CreateFloatingScoreText(CellFeature.CAGE, depth: depth, drift: 0);
        properties.Add(CellFeature.CAGE.ToString(), 1);
      }
      else
      {
        // Goo and tile both react to one pop, whereas creep, wall and cage each absorb the whole
        // pop.
        bool poppableTile = Tile != null && Tile.IsPoppable(popType);
        if (GooLevel > 0)
        {
          GooLevel--;
          // Drift is -1 when a tile will also pop and the pop is not USER_PATH, otherwise 0.
          CreateFloatingScoreText(CellFeature.GOO, depth: depth, drift: (poppableTile && popType != PopType.USER_PATH ? -1 : 0));
          properties.Add(CellFeature.GOO.ToString(), 1);
        }
        if (poppableTile)
        {
          yield return StartAndWaitFor(Tile.ProcessPop(popFaction, popType, depth));

          // NOTE: Game logic relies on when neighbor pops occur for factories.
          List<IEnumerator> neighborOps = new List<IEnumerator>();
          // Neighbour pops start only after this tile's pop completes; all four run at once at the
          // same depth, and this waits for every one before firing its own event.
          foreach (GridCell neighbor in GetNeighbors())
          {
            if (neighbor != null)
            {
              neighborOps.Add(neighbor.ProcessPop(popFaction, PopType.NEIGHBOR, depth));
            }
          }
          yield return StartAndWaitForParallelExecution(neighborOps, 0f, 0f);
        }
      }
    }
    FirePopEvent(properties);
  }
}
