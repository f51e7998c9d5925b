using UnityEngine;
using System.Collections;

public class BatFly : MonoBehaviour 
{
	private const float TRAVEL_WIDTH_FACTOR = 6;
	
	public PackedSprite Bat;
	
	public Vector3 MinScale;
	public Vector3 MaxScale;
	public float MinTime;
	public float MaxTime;
	public float VertRange;
	
	public float MinDelay;
	public float MaxDelay;
	
	public void Start()
	{
		StartCoroutine(Animate());
	}
	
	
	public IEnumerator Animate()
	{
		while (true) {
			// This is the depth from the camera to the bat, so the viewport corners are mapped
			// onto the bat's plane.
			float zDist = Bat.gameObject.transform.position.z - Camera.main.transform.position.z;
			Vector3 bl = Camera.main.ViewportToWorldPoint( new Vector3(0, 0, zDist) );
			Vector3 tr = Camera.main.ViewportToWorldPoint( new Vector3(1, 1, zDist) );
			
			Vector3 size = new Vector3(tr.x-bl.x, tr.y-bl.y, 0);
			Vector3 extents = size / 2;
			Bounds bounds = new Bounds(
				new Vector3(tr.x - extents.x, tr.y - extents.y, 0),
				size
				);
			
			Bat.StopAnim();
			Bat.Hide(true);
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinDelay, MaxDelay));
			
			
			// Left side is x is same for all, y is random, and this gives us whe fraction we have to lerp with
			float x = bounds.center.x - bounds.extents.x;
			float y = UnityEngine.Random.Range(bounds.center.y - bounds.extents.y, bounds.center.y + bounds.extents.y);
			// frac is 0 at the bottom edge and 1 at the top, so a y one quarter of the way up
			// gives 0.25.
			float frac = (y - (bounds.center.y - bounds.extents.y)) / bounds.size.y; // Remap to 0-1
			
			// Set scale, speed ( same trans distance * factor, will take longer time to cross at longer distances) and position 
			Vector3 s = Vector3.Lerp(MaxScale, MinScale, frac);
			Bat.transform.localScale = s;
			// The path ends 5000 units plus the sprite width past the left edge, so the bat
			// finishes fully off screen.
			Bat.transform.position = new Vector3(x - Bat.width - 5000, y,
			                                     Bat.transform.position.z);
			
			float time = MinTime + frac * (MaxTime-MinTime);
			
			
			// The left point becomes the destination and the bat starts on the right. It always
			// flies right to left, starting up to VertRange above or below the end height.
			Vector3 dest = Bat.transform.position;
			Bat.transform.position = new Vector3(bounds.center.x + bounds.extents.x + Bat.width + 5000,
			                                     y + UnityEngine.Random.Range(-VertRange, VertRange), Bat.transform.position.z);
			
			Bat.Hide(false);
			Bat.PlayAnim(0);
			// The tween lasts the remapped time multiplied by TRAVEL_WIDTH_FACTOR.
			yield return StartCoroutine(iTween.MoveTo(Bat.gameObject,
			                                          iTween.Hash("time", time * TRAVEL_WIDTH_FACTOR, "position", dest, "islocal", false, "easetype", iTween.EaseType.linear)));
		}
	}
}
