/*
 * Loops a grow-and-fade animation on a sprite. After an optional random start delay, each cycle
 * resets the sprite to zero scale and opaque grey, scales it up linearly to a random size, and
 * fades its alpha out over the cycle's last fifth. The fade's completion callback starts the next
 * cycle.
 */
using UnityEngine;
using System.Collections;

public class LavaBubble : MonoBehaviour 
{
	public SpriteBase Sprite;
	
	public float MinLifetime = 1.5f;
	public float MaxLifetime = 3.0f;

	public float MinDelay = 0.1f;
	public float MaxDelay = 0.4f;

	public float MinGrowScale = .5f;
	public float MaxGrowScale = 1.25f;

	public float MaxRandomStartDelay = 0.5f;

	public IEnumerator Start()
	{
		if (MaxRandomStartDelay > 0f)
		{
			yield return new WaitForSeconds(Random.Range(0f, MaxRandomStartDelay));
		}
		Animate();
	}

	public void Animate()
	{
		// Stopping tweens with the shared name keeps a restarted cycle from overlapping the
		// previous one.
		iTween.StopByName(this.Sprite.gameObject, "LavaBubble");

		Sprite.transform.localScale = Vector3.zero;

		Sprite.renderer.material.SetColor("_Color", new Color(.5f,.5f,.5f,1f));

		float lifetime = UnityEngine.Random.Range(MinLifetime, MaxLifetime);

		float delay = UnityEngine.Random.Range(MinDelay, MaxDelay);

		StartCoroutine(iTween.ScaleTo(this.Sprite.gameObject, 
					new Hashtable() 
					{ 	{"name", "LavaBubble"},
						{"scale", Vector3.one * UnityEngine.Random.Range(MinGrowScale, MaxGrowScale)},
						{"time", lifetime}, 		 
						{"easetype", iTween.EaseType.linear},
						{"delay", delay}
					}));

		StartCoroutine(iTween.ColorTo(this.Sprite.gameObject, 
					new Hashtable() 
					{ 	{"name", "LavaBubble"},
						{"a", 0f},
						{"time", lifetime * 0.2f}, 		 
						{"easetype", iTween.EaseType.linear},
						{"delay", lifetime + delay - lifetime * 0.2f},
						{"oncomplete", "Animate"},
						{"oncompletetarget", gameObject}
					}));
	}
}
