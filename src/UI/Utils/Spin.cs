/*
 * Rotates its object about its local up axis at speed degrees per second; a speed of 10 gives one
 * turn every 36 seconds.
 */
using UnityEngine;

public class Spin : MonoBehaviour 
{
	public float speed = 10.0f;
	
	private void Update()
	{
		transform.Rotate(Vector3.up, speed * Time.deltaTime);
	}
}
