/*
 * Rotates in discrete ticks: with RotationTime 1 and Steps 4 it turns -90 degrees every 0.25
 * seconds.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
	public float RotationTime = 1;
	public int Steps = 4;
	
	float _time = 0.0f;
	float _stepTime = 0.0f;
	
	public void Start()
	{
		_stepTime = RotationTime / Steps;
	}
	
	public void Update()
	{
		_time += Time.deltaTime;
		if (_time >= _stepTime) {
			transform.Rotate(0, 0, -360f / Steps);
            
			_time -= _stepTime;
		}
	}
}
