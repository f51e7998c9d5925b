/*
 * Shows a cage filling up in steps of one third. The fill value stretches one object vertically
 * and each bubble horizontally, and the familiar's animation slows as the fill grows. When the
 * fill is exactly full, the familiar is frozen, then reparented under the mover and driven by the
 * mover and the rocker. Awake scatters up to ten bubbles on two depth layers and starts the cage
 * empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WoblinCage : MonoBehaviour
{
	public VirtualAnimatedFamiliar Woblin;

	public GameObject Jiggleable;
	public Transform Bubbles;
	public PunchScale Jiggler;

	public GameObject[] BubblePrefabs;

	public MoveAround WoblinMover;
	public Rock WoblinRocker;

	List<GameObject> _bubbles;

	public void Awake()
	{
		_bubbles = new List<GameObject>();

		CreateBubbles(5, -30);
		CreateBubbles(5, -5);

		// The cage starts at zero fill.
		SetScale(0);
	}

	public IEnumerator SetPercentComplete(float percent, bool animate)
	{
		// The fill is rounded down to thirds: 0.5 gives floor(1.5) = 1, so 1/3, and 0.99 gives
		// 2/3; only 1 up to just under 4/3 maps to exactly 1 and triggers the freeze and float.
		float scale = CalcScale(percent);
		if(scale == 1)
		{
			FreezeWoblin();
		}

		if(animate)
		{
			// The jiggle stops during the tween and restarts below only when the fill is above
			// zero.
			Jiggler.Stop();

			Hashtable args = new Hashtable();
			args.Add("from", Jiggleable.transform.localScale.y);
			args.Add("to", scale);
			args.Add("time", 1.0f);
			args.Add("easetype", iTween.EaseType.easeOutElastic);
			args.Add("onupdatetarget", this.gameObject);
			// iTween calls SetScale by name on this object each frame, going from the current
			// vertical scale to the target.
			args.Add("onupdate", "SetScale");

			yield return StartCoroutine(iTween.ValueTo(this.gameObject, args));
		}
		else
		{
			SetScale(scale);
		}

		if(scale > 0)
		{
			if(scale == 1)
			{
				FloatWoblin();
			}

			Jiggler.Animate();
		}

		if(Woblin != null)
		{
			foreach(AnimationState state in Woblin.AnimatedFamiliar.animation)
			{
				// Speed is 1 − fill: 1/3 gives 0.667, and a full cage gives 0.
				state.speed = 1.0f - scale;
			}
		}
	}

	/// <summary>
	/// Steps the fill through 1/3, 2/3 and 1, one second apart, with animation.
	/// </summary>
	IEnumerator TestGrowth()
	{
		for(int i = 1; i < 4; ++i)
		{
			yield return new WaitForSeconds(1.0f);
			yield return StartCoroutine(SetPercentComplete(i / 3.0f, true));
		}
	}

	void FreezeWoblin()
	{
		if(Woblin == null)
		{
			return;
		}

		Woblin.AnimatedFamiliar.StopAnimating();
	}

	void FloatWoblin()
	{
		if(Woblin == null)
		{
			return;
		}

		// Reparenting makes the familiar follow the mover's transform.
		Woblin.transform.parent = WoblinMover.transform;

		WoblinMover.ObjectToMove = Woblin.gameObject;
		WoblinMover.Animate();

		WoblinRocker.ObjectToMove = Woblin.gameObject;
		WoblinRocker.Animate();
	}

	void SetScale(float scale)
	{
		Jiggleable.transform.localScale = new Vector3(1, scale, 1);
		foreach(GameObject bubble in _bubbles)
		{
			bubble.transform.localScale = new Vector3(scale, 1, 1);
		}
	}

	void CreateBubbles(int count, float z)
	{
		for(int i = 0; i < count; ++i)
		{
			Vector3 pos = Vector3.zero;
			for(int j = 0; j < 5; ++j)
			{
				Vector2 pos2d = TryGetBubblePosition(z);
				// Vector2.zero marks a rejected spot. Each bubble gets up to five tries and is
				// skipped if all of them fail, and a spot that happens to be at the origin also
				// counts as rejected.
				if(pos2d != Vector2.zero)
				{
					pos = new Vector3(pos2d.x, pos2d.y, z);
					break;
				}
			}

			if(pos == Vector3.zero)
			{
				continue;
			}

			GameObject bubblePrefab = BubblePrefabs[Random.Range(0, BubblePrefabs.Length)];
			GameObject bubble = (GameObject)Instantiate(bubblePrefab);
			bubble.transform.parent = Bubbles;
			bubble.transform.localPosition = pos;
			_bubbles.Add(bubble);
		}
	}

	Vector2 TryGetBubblePosition(float z)
	{
		// Integer Random.Range excludes its maximum, so x and y fall in -50..49. Only bubbles on
		// the same z are compared, and 400 is a squared distance, so bubbles on one layer stay at
		// least 20 units apart.
		Vector2 pos = new Vector3(Random.Range(-50, 50), Random.Range(-50, 50));
		foreach(GameObject bubble in _bubbles)
		{
			if(bubble.transform.localPosition.z != z)
			{
				continue;
			}

			float distSqr = (pos - new Vector2(bubble.transform.localPosition.x, bubble.transform.localPosition.y)).sqrMagnitude;
			if(distSqr < 400)
			{
				pos = Vector2.zero;
				break;
			}
		}

		return pos;
	}

	float CalcScale(float percent)
	{
		return Mathf.FloorToInt(percent * 3) / 3.0f;
	}
}
