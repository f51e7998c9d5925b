/*
 * Moves an object endlessly to random local points, chaining each iTween move to the next through
 * its oncomplete callback.
 */
using UnityEngine;
using System.Collections;

public class MoveAround : MonoBehaviour 
{
	public GameObject ObjectToMove;
	
	public float Distance;
	public float Speed;
	public float StartDelay;
	public float MoveDelay;
	
	public bool ClampX;
	public bool ClampY;
	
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
		Vector3 position = UnityEngine.Random.onUnitSphere;
		// z is always zeroed, so the target lies in the local x/y plane within Distance of the
		// origin, and a clamped axis stays at 0.
		position.Scale(new Vector3(ClampX ? 0 : Distance, ClampY ? 0 : Distance, 0));
		
		StartCoroutine(iTween.MoveTo(ObjectToMove, iTween.Hash(		"position", position,
				"speed", Speed,
				"oncomplete", "Animate",
				"oncompletetarget", gameObject,
				"easetype", iTween.EaseType.easeInOutSine,
				"islocal", true,
				"delay", MoveDelay
				)));
	}
}
