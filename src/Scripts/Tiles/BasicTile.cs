/*
 * A faction tile that matches basic and bomb types and pops for any reason except a neighbor pop.
 * It may carry a time bonus shown in a label; popping it in a running timed game spawns an effect
 * and adds the bonus to the earned time before the base pop runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasicTile : Tile
{
    public SpriteText ConstraintBonusLabel;
    public GameObject TimeBonusEffectPrefab;

	protected int _constraintBonus;

	public override bool HasFaction
	{
		get
		{
			return true;
		}
	}

	public override bool CanMatchWithType(TileType type)
	{
		// CHARM, BLOCK, GIFT, LOCK and KEY are not in this list, so they never match with a basic
		// tile.
		return (
			type == TileType.MATCH3
			|| type == TileType.ABOMB
			|| type == TileType.BASIC
			|| type == TileType.FBOMB
			|| type == TileType.HBOMB
			|| type == TileType.VBOMB
			|| type == TileType.TIMEBOMB
		);
	}

	public override bool IsPoppable(PopType popType)
	{
		return popType != PopType.NEIGHBOR;
	}

    public int ConstraintBonus
    {
        get { return _constraintBonus; }
        set
        {
            // Zero hides the label; any other value shows it with a plus sign, so 5 shows "+5".
            if (value == 0)
            {
                ConstraintBonusLabel.gameObject.SetActive(false);
            }
            else
            {
                ConstraintBonusLabel.gameObject.SetActive(true);
                ConstraintBonusLabel.Text = "+" + value;
            }
            _constraintBonus = value;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        // Runs after the base reset so that every reused tile starts with no bonus and a hidden
        // label.
        ConstraintBonus = 0;
    }

	public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
	{
        // Cell is checked first because the rest goes through Cell.Grid; no time is added while
        // the game is paused or when the bonus is zero.
        if(Cell != null && Cell.Grid.Game.Constraints.HasTimeConstraint && !Cell.Grid.Game.IsPaused() && _constraintBonus > 0)
        {
            ScriptUtils.CreateObject(this, TimeBonusEffectPrefab, Cell, RenderOrder.OVERLAY);
            Cell.Grid.Game.AddEarnedTime(_constraintBonus);
        }

        // This is not an iterator, so the bonus is granted when the method is called, not when the
        // returned enumerator is run.
        return base.ProcessPopSpecial(popFaction, popType, depth);
	}

	protected override void PlayPopAudio(PopType popType)
	{
		// Match pops are silent here; every other pop type plays the base sound.
		if (popType != PopType.MATCH)
		{
			base.PlayPopAudio(popType);
		}
	}

	public override void CreatePopEffect(PopType popType)
	{
		// Special pops skip the base pop effect.
		if (popType != PopType.SPECIAL)
		{
			base.CreatePopEffect(popType);
		}
	}
}
