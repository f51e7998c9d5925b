/*
 * Rocks an object back and forth around its local z axis, chaining random rotation tweens through
 * iTween's oncomplete callback.
 */
using UnityEngine;
using System.Collections;

public class Rock : MonoBehaviour 
{
	public GameObject ObjectToMove;
	
	public float Amount;
	public float Speed;
	public float StartDelay;
	public float MoveDelay;
	
	public bool AutoStart = true;
	
	public IEnumerator Start()
	{
		if (ObjectToMove == null) {
			ObjectToMove = gameObject;
		}
		
		if (AutoStart) {
			if (StartDelay > 0) {
				yield return new WaitForSeconds(StartDelay);
			}
			Animate();
		}
	}
	
	public void Animate()
	{		
		// Each tween targets a fresh random angle between -Amount and Amount, so the width of the
		// swing changes every time.
		StartCoroutine(iTween.RotateTo(ObjectToMove, iTween.Hash(
				"z", UnityEngine.Random.Range(-Amount, Amount),
				"speed", Speed,
				"oncomplete", "Animate",
				"oncompletetarget", gameObject,
				"easetype", iTween.EaseType.easeInOutSine,
				"islocal", true,
				"delay", MoveDelay
				)));
	}
}
