/*
 * Loops forever, playing Flap for 1.5–2 seconds and then Coast for 1–3 seconds.
 */
using UnityEngine;
using System.Collections;

public class Bird : MonoBehaviour {
	
	public PackedSprite Sprite;
	
	public void Start()
	{
		StartCoroutine(RandomFlap());
	}
	
	IEnumerator RandomFlap()
	{
		while(true)
		{
			Sprite.PlayAnim("Flap");
			yield return new WaitForSeconds(Random.Range(1.5f, 2f));
			// Waits until the flap animation is back at frame 0, so Coast starts at the end of a
			// cycle.
			while(Sprite.GetCurAnim().GetCurPosition() != 0)
			{
				yield return null;
			}
			Sprite.PlayAnim("Coast");
			yield return new WaitForSeconds(Random.Range(1f, 3f));
		}
	}
}
