/*
 * Abstract base for the board dragons. It creates a virtual animated familiar on Start or Init. It
 * gives subclasses shared visuals for a power: a beam that travels from the dragon to a target
 * cell, and a burst at a point. It also handles flight, mood animations with voice lines, and the
 * mouth animation. Each subclass supplies RuneFaction and ExecutePower.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class DragonController : BaseScript
{
    /// <summary>
    /// Seconds that subclasses wait after starting the beam and burst and before the power changes
    /// the board.
    /// </summary>
    public static readonly float powerEffectDelay = 0.85f;

    public GameObject DragonGlowPrefab;

    public string FamiliarName;
    public string PowerAudioEffect;
    public VirtualAnimatedFamiliar DragonVAF { get; set; }
    public GameObject[] PowerEffects;

    public Transform MouthOffset;

    /// <summary>
    /// Init is called only if DragonVAF is still null, so code that calls Init before Start does
    /// not get a second familiar.
    /// </summary>
    public void Start()
    {
        if (DragonVAF == null)
        {
            Init();
        }
    }

    public void Init()
    {
        this.DragonVAF = AnimatedFamiliarManager.Instance.CreateVirtual(FamiliarName, transform);
        // Turns the familiar 180 degrees about Y.
        this.DragonVAF.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
    }

    /// <summary>
    /// True when there is at least one basic tile of RuneFaction, the same query the powers use to
    /// pick a target.
    /// </summary>
    public bool CanExecutePower(Grid grid)
    {
        GridCell[] cells = grid.GetCellsByTileTypeAndFaction(TileType.BASIC, this.RuneFaction);
        return cells.Length > 0;
    }

    /// <summary>
    /// The line effect is created at the dragon's position and moved by the offset to the target
    /// centre over 0.5 s at a linear rate. It stays for another 0.5 s, then goes back to the
    /// "BoardEffects" pool, or is destroyed if the pool does not take it back.
    /// </summary>
    protected IEnumerator CreateLineEffect(Grid grid, GridCell target)
    {
        Vector3 startPos = DragonVAF.transform.position;
        Vector3 endPos = target.CenterWorldPosition(RenderOrder.EFFECTS);
        Vector3 diff = endPos - startPos;

        EggsplosionEffect lightning = grid.CreateLineEffect(startPos, RuneFaction);

        Hashtable args = iTween.Hash("amount", diff, "time", 0.5f, "easetype", iTween.EaseType.linear);
        IEnumerator lineMover = iTween.MoveBy(lightning.gameObject, args);
        yield return StartAndWaitFor(lineMover);

        yield return new WaitForSeconds(0.5f);

        ObjectPool pool = ObjectPool.GetInstance("BoardEffects");
        if (!pool.ReturnToPool(lightning.gameObject))
        {
            Destroy(lightning.gameObject);
        }
    }

    /// <summary>
    /// Only the first entry of PowerEffects is used. An empty array gives null and spawns nothing.
    /// </summary>
    protected GameObject CreatePowerEffect(Vector3 pos)
    {
        GameObject effect = null;

        if (PowerEffects.Length > 0)
        {
            effect = (GameObject)Instantiate(this.PowerEffects[0]);
            effect.transform.position = pos;
        }

        return effect;
    }

    /// <summary>
    /// Starts the launch animation, waits launchTime so the take-off shows, then eases to worldPos
    /// over flightTime and plays the landing animation.
    /// </summary>
    public IEnumerator FlyTo(Vector3 worldPos, float launchTime, float flightTime)
    {
        StartFlight();

        yield return new WaitForSeconds(launchTime);

        Hashtable args = iTween.Hash("position", worldPos, "easetype", iTween.EaseType.easeInOutSine, "time", flightTime);
        yield return StartAndWaitFor(iTween.MoveTo(gameObject, args));

        EndFlight();
    }

    public void StartFlight()
    {
        this.DragonVAF.AnimatedFamiliar.PlayAnimation("fly launch", "fly loop");
    }

    public void EndFlight()
    {
        this.DragonVAF.AnimatedFamiliar.PlayAnimation("fly land", "idle");
    }

    public abstract GameFaction RuneFaction { get; }

    public abstract IEnumerator ExecutePower(Grid grid, DragonAge age);

    public void PlayHappy(DragonAge age)
    {
        this.DragonVAF.AnimatedFamiliar.PlayAnimation("happy");
        // The clip name is built from the age string, as in "Dragon_" + age string + "_VO_Happy".
        GlobalAudio.Play("Dragon_" + DragonData.GetAgeString(age) + "_VO_Happy");
    }

    public void PlayHappyWin(DragonAge age)
    {
        this.DragonVAF.AnimatedFamiliar.PlayAnimation("happy win");
        GlobalAudio.Play("Dragon_" + DragonData.GetAgeString(age) + "_VO_Happy_Win");
    }

    public void PlaySadLose(DragonAge age)
    {
        this.DragonVAF.AnimatedFamiliar.PlayAnimation("sad lose");
        GlobalAudio.Play("Dragon_" + DragonData.GetAgeString(age) + "_VO_Sad_Lose");
    }

    public void OpenMouth()
    {
        // While "eat" is still playing the call does nothing, so repeated calls do not restart the
        // animation or stack the sound.
        if (this.DragonVAF.AnimatedFamiliar.animation.IsPlaying("eat"))
        {
            return;
        }

        this.DragonVAF.AnimatedFamiliar.PlayAnimation("eat");
        GlobalAudio.Play("Dragon_Gem_Eat");
    }

    public Vector3 MouthPosition
    {
        get
        {
            // Adds MouthOffset's local position straight to the world position, so the dragon's
            // rotation and scale do not move the point.
            return this.transform.position + this.MouthOffset.localPosition;
        }
    }

    protected IEnumerator DestroyTile(Tile tile, float delay)
    {
        yield return new WaitForSeconds(delay);
        tile.Dispose();
    }
}
