/*
 * A faction tile that matches only other charms and pops only from matches or boosters. Its frame
 * is chosen by faction, and its death plays that faction's animation before the tile is disposed.
 * Violet and orange charms have their own appear and destroy sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharmTile : Tile
{
	public CharmTile()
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
		return type == TileType.CHARM;
	}

	public override bool IsPoppable(PopType popType)
	{
		return popType == PopType.MATCH || popType == PopType.BOOSTER;
	}
	
	
	public override void UpdateAnimation()
	{
		Sprite.SetFrame((int)Faction, 0);
	}

	protected override IEnumerator RemoveTile()
	{
		yield return StartAndWaitFor(Death());
	}

	protected override IEnumerator Death()
	{
		Sprite.PlayAnim((int)Faction);
		// Waits one frame at a time until the animation ends, so Dispose runs only after it has
		// finished.
		while (Sprite.IsAnimating())
		{
			yield return null;
		}
		Dispose();
	}

	protected override void PlayPopAudio(PopType popType)
	{
		// The base sound is never played, so charms of other factions pop silently.
		if (Faction == GameFaction.VIOLET)
		{
			GlobalAudio.Play("Potion_Destroy");
		}
		if((Faction == GameFaction.ORANGE))
		{
			GlobalAudio.Play("Scroll_Destroy");
		}
	}

	public override void Show()
	{
		// Only tiles still marked new play an appear sound; the base Show runs in every case.
		if (_isNew)
        {
			if (Faction == GameFaction.VIOLET)
			{
				GlobalAudio.Play("Potion_Appear");
			}
			if((Faction == GameFaction.ORANGE))
			{
				GlobalAudio.Play("Scroll_Appear");
			}
        }

		base.Show();
	}
}
