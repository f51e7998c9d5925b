/*
 * Plays Walk on its PackedSprite while a Slide animation runs and Idle when it completes.
 */
using UnityEngine;

public class Crab : Slide 
{
	private PackedSprite _sprite;
	
	public void Awake()
	{
		_sprite = Sprite.GetComponent<PackedSprite>();
	}
	
	protected override void OnAnimationCompleted ()
	{
		_sprite.PlayAnim("Idle");
	}

	protected override void OnAnimationStarted ()
	{
		_sprite.PlayAnim("Walk");
	}
}
