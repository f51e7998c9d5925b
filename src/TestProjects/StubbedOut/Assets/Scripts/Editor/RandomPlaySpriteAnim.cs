/*
 * Plays a named sprite animation at random intervals, optionally hiding the sprite between plays.
 */
using UnityEngine;
using System.Collections;

public class RandomPlaySpriteAnim : MonoBehaviour
{
	public PackedSprite Sprite;
	public string AnimName;
	public bool HideWhenNotAnimating;
	public float MinDelay = 3;
	public float MaxDelay = 5;
	
	public void Start()
	{
		StartCoroutine(Animate());
	}
	
	public IEnumerator Animate()
	{
		while (true) {
			
			if (HideWhenNotAnimating) { Sprite.Hide(true); }
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinDelay, MaxDelay));
			
			if (HideWhenNotAnimating) { Sprite.Hide(false); }

			Sprite.PlayAnim(AnimName);
			
			// Polls each frame until the animation ends, so the next random delay starts only
			// after it finishes.
			while (Sprite.IsAnimating()) {
				yield return null;
			}
		}
	}
}
