/*
 * Each frame moves toward MoveTarget at Speed units per second and turns to face it.
 */
using UnityEngine;

public class Flock : MonoBehaviour {
    public Transform MoveTarget;
    public float Speed = 100.0f;
	public void Update() {
        transform.position = Vector3.MoveTowards(
            transform.position, MoveTarget.position, Speed * Time.deltaTime
        );
		
		transform.LookAt(MoveTarget.transform,transform.up);
    }
}
