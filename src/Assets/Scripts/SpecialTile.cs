/*
 * Shared base for bomb tiles that carry a faction. It matches with basic, bomb and time-bomb tile
 * types, and any pop but NEIGHBOR can set it off. While it is enabled, it plays an idle wobble
 * with a sound at random intervals. When removed, it vanishes at once instead of fading.
 */
using UnityEngine;
using System.Collections;

public abstract class SpecialTile : Tile
{
    /// <summary>
    /// Name of the sound played at each idle wobble; it is passed straight to GlobalAudio.Play.
    /// </summary>
    public string idleAudioCue = string.Empty;

    protected SpecialTile()
    {
    }

    public override bool HasFaction
    {
        get
        {
            return true;
        }
    }

    public override bool CanMatchWithType(TileType type)
    {
        return
            type == TileType.NONE ||
            type == TileType.ABOMB ||
            type == TileType.BASIC ||
            type == TileType.FBOMB ||
            type == TileType.HBOMB ||
            type == TileType.VBOMB ||
            type == TileType.TIMEBOMB;
    }

    /// <summary>
    /// Only a NEIGHBOR pop is refused, so matches, swaps, specials and boosters can all set it off.
    /// </summary>
    public override bool IsPoppable(PopType popType)
    {
        return popType != PopType.NEIGHBOR;
    }

    /// <summary>
    /// Runs until the coroutine stops. Each pass waits 30 to 90 seconds, then punches the rotation
    /// and position for 1.25 s and waits for both before waiting again.
    /// </summary>
    protected override IEnumerator IdleAnimation()
    {
        while (true)
        {
            yield return new WaitForSeconds((float)(30.0 + Utils.Random.NextDouble() * 60.0));
            GlobalAudio.Play(idleAudioCue);
            // Next(2) gives 0 or 1, so dir is -1 or +1: the tile tilts 20 degrees one way and
            // shifts 16 units the other way.
            int dir = -1 + 2 * Utils.Random.Next(2);
            yield return StartAndWaitForParallelExecution( new IEnumerator[] {
                iTween.PunchRotation(this.gameObject, new Vector3(0,0,dir * 20), 1.25f),
                iTween.PunchPosition(this.gameObject, new Vector3(dir * -16,0,0), 1.25f)
            });
        }
    }

    /// <summary>
    /// Pops a line from this tile's cell in the given direction, using this tile's faction as
    /// SPECIAL pops at the same depth.
    /// </summary>
    protected IEnumerator PopCellLine(GridDirection dir, int depth)
    {
        return Cell.Grid.PopCellLine(Cell, dir, Faction, PopType.SPECIAL, depth, false);
    }

    /// <summary>
    /// Called by RemoveTile when the sprite has no Death animation. It hides the sprite and returns
    /// the tile to the pool at once, without the FADE_TIME fade.
    /// </summary>
    protected override IEnumerator Fade()
    {
        // Nothing special should really fade out, but BOOM instead!
        Hide();
        Dispose();
        yield break;
    }
}
