/*
 * Base class for every board tile, used as a pooled object inside a grid cell. It holds the tile's
 * faction, sprite and an optional dragon-power effect, and it decides which tile types it can
 * match with. ProcessPop runs a pop in a fixed order: it fires the event, shows the score text and
 * effects, plays the sound, gives a treat, runs the subclass's ProcessPopSpecial, runs any
 * dragon-power effect, removes the tile from its cell and yields the score last. The dragon-power
 * effect lasts for a count of moves that OnPostMove counts down. MoveAlongPath and Bounce move the
 * tile through its parent cell's grid, using Time.time and coroutines.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Tile : BaseScript, Poolable
{
    /// <summary>
    /// Length in seconds of the fade-out that Fade plays when the sprite has no Death animation.
    /// </summary>
    protected static readonly float FADE_TIME = 0.175f;

    //************************************************************************//
    //* Transient State

    private GameFaction _faction = GameFaction.NONE;
    /// <summary>
    /// The setter redraws the sprite at once, so a new faction shows as soon as it is assigned.
    /// </summary>
    public GameFaction Faction
    {
        get { return _faction; }
        set { _faction = value; UpdateAnimation(); }
    }

    public TileType Type;
    /// <summary>
    /// Faction whose dragon-power effect this tile holds. NONE means no effect is active.
    /// </summary>
    private GameFaction _dragonPowerEffectState = GameFaction.NONE;
    /// <summary>
    /// Moves left before the dragon-power effect expires. It is set to 3 whenever an effect is
    /// assigned.
    /// </summary>
    private int _dragonPowerEffectTurns;
    /// <summary>
    /// The renderer's shared material, cached in Start so DisableHighlight can undo the tinted copy
    /// that EnableHighlight creates.
    /// </summary>
    private Material _originalMaterial;

    //************************************************************************//
    //* Shareable Components

    public PackedSprite Sprite;
    public GameObject[] DragonPowerEffectPrefabs;
    public GameObject DefaultPopPrefab;
    public float PopEffectDelay;

    //************************************************************************//
    //* Prefabs

    public GameObject TreatPrefab;
    public GameObject[] PopPrefabs;

    //************************************************************************//
    //* Audio

    public string PopAudioClip;

    //************************************************************************//
    //* Methods

    public GridCell Cell
    {
        get
        {
            // The tile lives as a child of its GridCell's game object, and this lookup depends on
            // that.
            GameObject go = this.transform.parent.gameObject;
            if (go != null)
            {
                return go.GetComponent<GridCell>();
            }
            return null;
        }
    }

    /// <summary>
    /// Effect object spawned for the current dragon-power state. The setter and Reset destroy it.
    /// </summary>
    public GameObject DragonPowerEffect { get; private set; }

    public GameFaction DragonPowerEffectState
    {
        get
        {
            return _dragonPowerEffectState;
        }
        // Any assignment destroys the current effect object first. A faction other than NONE then
        // spawns a new effect from the prefab list for that faction and restarts the count at 3
        // moves, so assigning the same faction again restarts the effect.
        set
        {
            _dragonPowerEffectState = value;
            if (_dragonPowerEffectState == GameFaction.NONE)
            {
                if (DragonPowerEffect != null)
                {
                    GameObject.Destroy (DragonPowerEffect);
                }
            }
            else
            {
                if (DragonPowerEffect != null)
                {
                    GameObject.Destroy (DragonPowerEffect);
                }

                DragonPowerEffect = ScriptUtils.CreateObject(this, DragonPowerEffectPrefabs, _dragonPowerEffectState, this.gameObject, Cell, RenderOrder.EFFECTS);
                _dragonPowerEffectTurns = 3;
            }
        }
    }

    public bool IsMatchable
    {
        get
        {
            // A tile without a faction, or one whose faction is still NONE, can never match.
            return HasFaction && Faction != GameFaction.NONE;
        }
    }

    public bool IsMatch(TileType type, GameFaction faction)
    {
        // Both the tile type and the faction are tested from this tile's side; this tile's
        // CanMatchWithType decides which types are accepted.
        return IsMatchable && CanMatchWithType(type) && Faction == faction;
    }

    public bool IsMatch(Tile tile)
    {
        // The other tile must also be matchable, so a special tile can match a basic tile of the
        // same faction, but neither matches a faction-less key or lock tile.
        return tile != null && tile.IsMatchable && IsMatch(tile.Type, tile.Faction);
    }

    public abstract bool HasFaction { get; }
    public abstract bool CanMatchWithType(TileType type);
    public abstract bool IsPoppable(PopType popType);

    public void Start()
    {
        _originalMaterial = Sprite.renderer.sharedMaterial;
    }

    /// <summary>
    /// Pooled tiles are enabled again when they are reused, so each reuse clears the old state
    /// before the idle animation starts again.
    /// </summary>
    public void OnEnable()
    {
        Reset();
        Init();
    }

    protected virtual void Init()
    {
        StartCoroutine(IdleAnimation());
        _isNew = true;
    }

    public void OnDisable()
    {
        Reset();
    }

    /// <summary>
    /// Puts the tile back to a hidden, plain state. It destroys any dragon-power effect, restores
    /// the material and white tint, and clears the effect counters. The backing field is set
    /// directly, so the setter does not run and no new effect is spawned.
    /// </summary>
    protected virtual void Reset()
    {
        if (DragonPowerEffect != null)
        {
            GameObject.Destroy (DragonPowerEffect);
        }
        DisableHighlight();
        Sprite.Color = Color.white;
        _dragonPowerEffectState = GameFaction.NONE;
        _dragonPowerEffectTurns = 0;
        _isShown = false;
        Sprite.Hide(true);
    }

    /// <summary>
    /// Returns the tile to the "BoardObjects" pool. If the pool does not take it back, the object
    /// is destroyed instead.
    /// </summary>
    public void Dispose()
    {
        ObjectPool pool = ObjectPool.GetInstance("BoardObjects");
        if (!pool.ReturnToPool(gameObject))
        {
            GameObject.Destroy (gameObject);
        }
    }

    protected virtual IEnumerator IdleAnimation()
    {
        // No-op
        yield break;
    }

    public virtual void OnPreMove()
    {

    }

    /// <summary>
    /// Called after each move. While an effect is active, its count drops by one, and when the
    /// count reaches 0 the effect is removed. For example, after the effect is assigned, the count
    /// goes 3, 2, 1, 0 and the effect is cleared on the third move.
    /// </summary>
    public virtual void OnPostMove()
    {
        if (_dragonPowerEffectState != GameFaction.NONE)
        {
            --_dragonPowerEffectTurns;
        }
        if (_dragonPowerEffectTurns == 0)
        {
            DragonPowerEffectState = GameFaction.NONE;
        }
    }

    public virtual void UpdateAnimation()
    {
        if (HasFaction)
        {
            // Tiles with a faction pick the frame from the "Faction" animation by the enum's
            // integer value, so the frame order must follow the GameFaction order.
            Sprite.SetFrame("Faction", (int)_faction);
        }
        else
        {
            Sprite.SetFrame(0, 0);
        }
    }

    //************************************************************************//
    //* Visibility

    protected bool _isShown = false;
    public bool IsShown
    {
        get { return _isShown; }
    }

    protected bool _isNew = true;

    /// <summary>
    /// Clears the new flag and shows the sprite. MoveAlongPath calls this before the tile starts
    /// moving.
    /// </summary>
    public virtual void Show()
    {
        _isShown = true;
        _isNew = false;
        Sprite.Hide(false);
    }

    public void Hide()
    {
        _isShown = false;
        Sprite.Hide(true);
    }

    //************************************************************************//
    //* Highlight

    public void EnableHighlight()
    {
        // Reading renderer.material gives this tile its own copy of the material, which is faded
        // to 70% gray over 0.25 s. Other tiles that share the material are not changed.
        FadeMaterial.Do(Sprite.renderer.material, EZAnimation.ANIM_MODE.To, new Color(0.7f, 0.7f, 0.7f),
            new EZAnimation.Interpolator(EZAnimation.linear), 0.25f, 0.0f, null, null);
    }

    /// <summary>
    /// Putting back the cached shared material removes the gray tint. Before Start has run, there
    /// is nothing cached, so nothing changes.
    /// </summary>
    public void DisableHighlight()
    {
        if (_originalMaterial != null)
        {
            Sprite.renderer.material = _originalMaterial;
        }
    }

    //************************************************************************//
    //* Removal

    public virtual IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        yield break;
    }

    /// <summary>
    /// Score is the configured base value for this tile type times a depth multiplier. CHARM tiles
    /// always use 1; other tiles use depth + 1. For example, a base of 10 at depth 2 gives 30. A
    /// type with no entry in the score map scores 0.
    /// </summary>
    public int ComputeScore(int depth = 0)
    {
        int realDepth = Type == TileType.CHARM ? 1 : depth + 1; // Charm tiles always count as depth one... since they're relatively weak

        string statKey = StatCounter.CreateKey(GameEventType.TILEPOP, this.Type);
        int score = 0;
        if (GameController.ScoreConfig.ScoreMap.ContainsKey(statKey))
        {
            score = realDepth * GameController.ScoreConfig.ScoreMap[statKey];
        }
        return score;
    }

    /// <summary>
    /// Uses the same formula as ComputeScore. It shows the value in the faction's colour, placed 8
    /// units left of and 20 units above the cell's centre.
    /// </summary>
    private void CreateFloatingScoreText(int depth)
    {
        int realDepth = Type == TileType.CHARM ? 1 : depth + 1; // Charm tiles always count as depth one... since they're relatively weak

        string statKey = StatCounter.CreateKey(GameEventType.TILEPOP, Type);
        if (GameController.ScoreConfig.ScoreMap.ContainsKey(statKey))
        {
            int score = realDepth * (GameController.ScoreConfig.ScoreMap[statKey]);

            Vector3 scorePosition = Cell.CenterWorldPosition(RenderOrder.EFFECTS);
            scorePosition += new Vector3(-8f, 20f, 0.0f);
            FloatingText_NoShadow.DisplayText(score, Utils.FactionColors[Faction], scorePosition);
        }
    }


    /// <summary>
    /// Dragon power grows only while the game allows it. The flying treat and the open mouth are
    /// only visuals, shown when treats are enabled.
    /// </summary>
    private void CreateTreat()
    {
        if (Cell.Grid.Game.IsDragonPowerIncrementable)
        {
            // Create visual indicator if treats are enabled.
            if (Cell.Grid.Game.AreTreatsEnabled)
            {
                Treat treat = CreateTreat(this.Faction);
                Vector3 mouth = Cell.Grid.Game.Dragon.MouthPosition;
                treat.StartCoroutine(treat.MoveAndDie(mouth));

                // Open the mouth – we're getting treats!
                Cell.Grid.Game.Dragon.OpenMouth();
            }

            // Award dragon power regardless – specified alongside treats
            Cell.Grid.Game.IncrementDragonPower();
        }
    }

    /// <summary>
    /// Runs the whole pop. The last value it yields is the integer from ComputeScore, so a caller
    /// stepping through this enumerator can read the score from Current after the last step.
    /// </summary>
    public virtual IEnumerator ProcessPop(GameFaction popFaction, PopType popType, int depth = 0)
    {
        FirePopEvent(popType, depth);

        if (popType != PopType.NONE) // Don't show floating score text if tile is matching during initial grid population
        {
            CreateFloatingScoreText(depth);
        }

        if (popType != PopType.SWAP)
        {
            // A tile that is popped by a swap shows no pop effect.
            CreatePopEffect(popType);
        }

        PlayPopAudio(popType);

       // Only tiles whose faction matches the current dragon's rune faction feed the dragon.
       if(Faction ==  Cell.Grid.Game.DragonMetadata.RuneFaction){
			CreateTreat();
        }

        // Waits for the subclass's special pop, such as a bomb clearing its row, before this
        // tile's own effect runs and before it leaves the cell.
        yield return StartAndWaitFor(ProcessPopSpecial(popFaction, popType, depth));

        if (_dragonPowerEffectState != GameFaction.NONE)
        {
            // The dragon-power effect fires only for NONE and BOOSTER pops. The state is then
            // cleared through the field, so the setter is skipped and no new effect is spawned.
            if (popType == PopType.NONE || popType == PopType.BOOSTER)
            {
                yield return StartAndWaitFor(ProcessDragonPowerEffect(depth));
                _dragonPowerEffectState = GameFaction.NONE;
            }
        }

        // Clears the cell only if it still holds this tile, so a tile that has already taken its
        // place is not removed.
        if (Cell.Tile == this)
        {
            Cell.Tile = null;
        }
        yield return StartAndWaitFor(RemoveTile());
        yield return ComputeScore(depth);
    }

    /// <summary>
    /// With a Death animation, this waits until the animation and the Dispose call are done.
    /// Without one, the fade is started but not waited for, so this returns before the tile is
    /// disposed.
    /// </summary>
    protected virtual IEnumerator RemoveTile()
    {
        if (Sprite.GetAnim("Death") == null)
        {
            // If there isn't a Death animation, just fade.
            StartCoroutine(Fade());
        }
        else
        {
            yield return StartAndWaitFor(Death());
        }
    }

    /// <summary>
    /// GREEN pops the active cells within radius 1 around this tile. WHITE picks at random either
    /// its column (up and down) or its row (left and right). Any other faction adds no operations,
    /// so the parallel wait finishes at once.
    /// </summary>
    protected virtual IEnumerator ProcessDragonPowerEffect(int depth)
    {
        List<IEnumerator> ops = new List<IEnumerator>();
        switch (_dragonPowerEffectState)
        {
            case GameFaction.GREEN:
                GridCell[] areaCells = Cell.Grid.GetActiveAreaCells(Cell.GridPosition, 1);
                foreach (GridCell areaCell in areaCells)
                {
                    ops.Add(areaCell.ProcessPop(_dragonPowerEffectState, PopType.SPECIAL, depth));
                }
                break;
            case GameFaction.WHITE:
                if (Utils.Random.Next(2) == 0)
                {
                    ops.Add(Cell.Grid.PopCellLine(Cell, GridDirection.UP, _dragonPowerEffectState, PopType.SPECIAL, depth, false));
                    ops.Add(Cell.Grid.PopCellLine(Cell, GridDirection.DOWN, _dragonPowerEffectState, PopType.SPECIAL, depth, false));
                }
                else
                {
                    ops.Add(Cell.Grid.PopCellLine(Cell, GridDirection.LEFT, _dragonPowerEffectState, PopType.SPECIAL, depth, false));
                    ops.Add(Cell.Grid.PopCellLine(Cell, GridDirection.RIGHT, _dragonPowerEffectState, PopType.SPECIAL, depth, false));
                }
                break;
        }
        yield return StartAndWaitForParallelExecution(ops);
    }

    /// <summary>
    /// Checks once per frame until the animation stops, then returns the tile to the pool.
    /// </summary>
    protected virtual IEnumerator Death()
    {
        Sprite.PlayAnim("Death");

        while (Sprite.IsAnimating())
        {
            yield return null;
        }        

        Dispose();
    }

    protected virtual IEnumerator Fade()
    {
        yield return ScriptUtils.FadeOut(this, Sprite, FADE_TIME);
        Dispose();
    }
        

    /// <summary>
    /// Sends a TILEPOP event with a count of 1 for each of three keys: type and faction joined by a
    /// dot (for example "BASIC.GREEN"), the type alone, and the faction alone. It also sends the
    /// depth, which is always 0 for CHARM tiles.
    /// </summary>
    public virtual void FirePopEvent(PopType popType, int depth)
    {
        GameEventManager manager = Cell.Grid.Game.GameEventManager;
        var data = new Dictionary<string, int>();
        data.Add(Type + "." + Faction, 1);
        data.Add(Type.ToString(), 1);
        data.Add(Faction.ToString(), 1);
        data.Add("depth", Type == TileType.CHARM ? 0 : depth);
        manager.FireEvent(new GameEvent(GameEventType.TILEPOP, data));
    }


    /// <summary>
    /// Spawns a treat at the centre of the tile's cell on the OVERLAY layer and gives it the
    /// faction, which also sets its sprite frame.
    /// </summary>
    public Treat CreateTreat(GameFaction faction)
    {
        GameObject o = Instantiate(TreatPrefab) as GameObject;
        o.transform.position = Cell.CenterWorldPosition(RenderOrder.OVERLAY);
        Treat t = o.GetComponent<Treat>();
        t.Faction = faction;
        return t;
    }

    /// <summary>
    /// Pop prefabs are indexed by the faction's integer value. Tiles without a faction, or with an
    /// empty list, use the default prefab.
    /// </summary>
    public virtual GameObject GetPopPrefab()
    {
        if (!HasFaction || PopPrefabs.Length == 0)
        {
            return DefaultPopPrefab;
        }
        return PopPrefabs[(int)Faction];
    }

    public virtual void CreatePopEffect(PopType popType)
    {
        GameObject popPrefab = GetPopPrefab();
        // A missing prefab just means no visual effect.
        if (!popPrefab)
        {
            return;
        }
        StartCoroutine(CreatePopEffectPrefab(popPrefab));
    }

    /// <summary>
    /// Waits PopEffectDelay seconds, then has the grid spawn the effect at the tile's cell.
    /// </summary>
    protected virtual IEnumerator CreatePopEffectPrefab(GameObject prefab)
    {
        yield return new WaitForSeconds(PopEffectDelay);
        Cell.Grid.CreateEffect(prefab, Cell);
    }

    protected virtual void PlayPopAudio(PopType popType)
    {
        GlobalAudio.Play(PopAudioClip);
    }

    //************************************************************************//
    //* Bounce animation

    public IEnumerator Bounce()
    {
        float velocityFactor = 1;
        // Two hops, each weaker than the last: the first uses TILE_MOVE_DAMPENING times full
        // speed, the second uses its square.
        for (int i = 0; i < 2; ++i)
		{
            velocityFactor *= Grid.TILE_MOVE_DAMPENING;
            yield return StartAndWaitFor(SingleBounce(velocityFactor));
		}
    }

    /// <summary>
    /// One vertical hop under constant gravity: d = v·t + ½·a·t². It lasts until d returns to 0 at
    /// t = -2v/a, and then the tile snaps back to its resting spot. For example, a factor of 0.5
    /// and a gravity factor of 4 give 2·0.5/4 = 0.25 s.
    /// </summary>
    IEnumerator SingleBounce(float velocityFactor)
    {
        Vector3 startPos = Cell.Grid.GridPositionToWorldPosition(Cell.GridPosition, RenderOrder.TILE);

        float maxVelocity = Cell.Grid.TileMoveSpeed * GridCell.GRID_CELL_SIZE;
        float velocity = velocityFactor * maxVelocity;
        float acceleration = -Grid.TILE_MOVE_GRAVITY_FACTOR * maxVelocity;
        float runTime = -2.0f * velocity / acceleration;
        float startTime = Time.time;
        float endTime = startTime + runTime;
        while (Time.time <= endTime)
        {
            float t = Time.time - startTime;
            float d = t * (velocity + 0.5f * acceleration * t);
            transform.position = startPos + new Vector3(0, d, 0);
            yield return null;
        }
        transform.position = startPos;
    }

    //************************************************************************//
    //* Movement animation

    public IEnumerator MoveAlongPath(Grid.TilePath path)
    {
        GridPosition current = null;
        GridPosition next = null;
        if (path.Delay > 0)
		{
            // Staggers when each tile starts: each unit of Delay waits two thirds of the grid's
            // acceleration time.
            yield return new WaitForSeconds(path.Delay * 0.6666667f * Cell.Grid.TileAccelerationTime);
        }
        if (path.IsNewTile)
        {
            // New tiles fade in over 3 / TileMoveSpeed seconds while they move.
            ScriptUtils.FadeIn(this, Sprite, 3 / Cell.Grid.TileMoveSpeed, EZAnimation.EASING_TYPE.ExponentialIn);
        }
        Show();
		float leftover = 0.0f;
        bool first = true;
        foreach (Grid.TilePath.Step step in path.Steps)
        {
            current = next;
            next = step.Position;
            if (current == null)
            {
                continue;
            }

            float startTime = Time.time - leftover;

            Vector3 currentWorldPos = Cell.Grid.GridPositionToWorldPosition(current, RenderOrder.TILE_MOVE);
            Vector3 nextWorldPos = Cell.Grid.GridPositionToWorldPosition(next, RenderOrder.TILE_MOVE);
            // A teleport shrinks the tile to 20% scale, jumps to the target and grows back, each
            // half taking 0.5 / TileMoveSpeed seconds. A random ±45° tilt is turned back to 0 over
            // 0.25 s.
            if (step.Teleport)
            {
                float runTime = 0.5f / Cell.Grid.TileMoveSpeed;
                float endTime = startTime + runTime;
				
				var randomTilt = UnityEngine.Random.Range(0f, 1f);
				gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, randomTilt > 0.5f ? 45 : -45));
				StartCoroutine(iTween.RotateTo(gameObject, iTween.Hash("name", "TurnPortalTile", "z", 0, "time", 0.25f, "easetype", iTween.EaseType.easeOutSine)));
				
                while (Time.time <= endTime)
                {
                    float progress = (Time.time - startTime) / runTime;
                    transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(0.2f, 0.2f, 1f), progress);
                    yield return null;
				}
				
                transform.position = nextWorldPos;
                startTime = endTime;
                endTime = startTime + runTime;
                while (Time.time <= endTime)
                {
                    float progress = (Time.time - startTime) / runTime;
                    transform.localScale = Vector3.Lerp(new Vector3(0.2f, 0.2f, 1f), Vector3.one, progress);
                    yield return null;
                }
				
                transform.localScale = Vector3.one;
                leftover = Time.time - endTime;
			}
		else
        {
            // The distance counts only the change in rows, so plain moves are expected to be
            // vertical.
            int distance = Mathf.Abs(next.Y - current.Y);
            // Only the first plain segment speeds up: its first cell is covered with d = ½·a·t²
            // over TileAccelerationTime, and the rest of the cells move at constant speed. For
            // example, 3 cells at 10 cells/s take the acceleration time and then 0.2 s for the
            // last 2 cells.
            if (first)
            {
                Vector3 endPos = Vector3.Lerp(currentWorldPos, nextWorldPos, 1f / distance);
                float accelerationEnd = startTime + Cell.Grid.TileAccelerationTime;
                while (Time.time <= accelerationEnd)
                {
                    float dt = Time.time - startTime;
                    float d = 0.5f * Cell.Grid.TileAcceleration * dt * dt; // [0, 1]
                    transform.position = Vector3.Lerp(currentWorldPos, endPos, d);
                    yield return null;
                }
                startTime = accelerationEnd;
                currentWorldPos = endPos;
                distance -= 1;
                first = false;
            }
            float runTime = distance / Cell.Grid.TileMoveSpeed;
            float endTime = startTime + runTime;
            while (Time.time <= endTime)
            {
                float progress = (Time.time - startTime) / runTime;
                transform.position = Vector3.Lerp(currentWorldPos, nextWorldPos, progress);
                yield return null;
            }
            transform.position = nextWorldPos;
            leftover = Time.time - endTime;
            }
        }
        // After the path, the tile drops from the moving layer back to the resting layer, then
        // bounces.
        transform.position = Cell.Grid.GridPositionToWorldPosition(next, RenderOrder.TILE);
        StartCoroutine(Bounce());
    }
}
