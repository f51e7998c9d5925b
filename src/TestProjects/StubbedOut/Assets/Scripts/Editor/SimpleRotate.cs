/*
 * Spins the transform continuously by Rotation times Speed per second, with an optional random
 * sign.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
	public Vector3 Rotation;
	public float Speed;
	
	public bool RandomDirection;
	
	private int _direction = 1;
	
	
	public void Start()
	{
		if (RandomDirection) {
			_direction = Random.value > 0.5f ? 1 : -1;
		}
	}
	
	public void Update()
	{
        transform.Rotate( Rotation * Speed * Time.deltaTime * _direction );
		
	}

}
