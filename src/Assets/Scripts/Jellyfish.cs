/*
 * Repeatedly floats a jellyfish sprite up through the camera view. Each pass measures the visible
 * area at the sprite's depth, hides the sprite for a random delay, and places it just below the
 * bottom edge at a random x. It then tweens the sprite linearly to just above the top edge and
 * waits for the tween to finish before the next pass.
 */
using UnityEngine;
using System.Collections;

public class Jellyfish : MonoBehaviour 
{
	public PackedSprite Jelly;

	public Vector3 MinScale;
	public Vector3 MaxScale;

	public float MinTime;
	public float MaxTime;

	public float MinDelay;
	public float MaxDelay;

	public void Start()
	{
		StartCoroutine(Animate());
	}

	public IEnumerator Animate()
	{
		while (true)
		{
			float zDist = Jelly.gameObject.transform.position.z - Camera.main.transform.position.z;
			Vector3 bl = Camera.main.ViewportToWorldPoint(new Vector3(0f, 0f, zDist));
			Vector3 tr = Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, zDist));

			// Width and height are the viewport's world size at the sprite's depth, centred on the
			// camera.
			Bounds bounds = new Bounds(Camera.main.transform.position, new Vector3(tr.x - bl.x, tr.y - bl.y, 0f));		

			Jelly.StopAnim();
			Jelly.Hide(true);
		
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinDelay, MaxDelay));


			float topY = bounds.center.y + bounds.extents.y;
			float x = UnityEngine.Random.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x);

			float frac = UnityEngine.Random.value;
			
			Jelly.transform.position = new Vector3(x, topY + Jelly.height, Jelly.transform.position.z);
			float time = MinTime + frac * (MaxTime - MinTime);

			// The above-top spot is captured first as the destination; offsetting by the sprite's
			// height at both ends lets it enter and leave fully off screen.
			Vector3 dest = Jelly.transform.position;
			Jelly.transform.position = new Vector3(x, bounds.center.y - bounds.extents.y - Jelly.height, Jelly.transform.position.z);

			Jelly.Hide(false);
			Jelly.PlayAnim(0);

			yield return StartCoroutine(iTween.MoveTo(Jelly.gameObject, iTween.Hash("time", time, "position", dest, "islocal", false, "easetype", iTween.EaseType.linear)));
		}
	}
}
