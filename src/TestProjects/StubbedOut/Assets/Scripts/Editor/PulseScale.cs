/*
 * Pulses the object's scale with a random speed and amount.
 */
using UnityEngine;

public class PulseScale : MonoBehaviour 
{
	public float MinSpeed;
	public float MaxSpeed;
	public float MinAmount;
	public float MaxAmount;
	
	Transform _transform;
	
	float _speed;
	float _amount;


    public void Start()
	{
		_transform = transform;
		_speed = UnityEngine.Random.Range(MinSpeed, MaxSpeed);
		_amount = UnityEngine.Random.Range(MinAmount, MaxAmount);
	}

    private void Update() 
    {
		// val runs from 0 to 1, so with _amount 0.2 the scale swings between 1 and 1.2.
		float val = (Mathf.Sin(Time.time * _speed) + 1f) * 0.5f;
		_transform.localScale = Vector3.one + (Vector3.one * val * _amount);
	}
}
