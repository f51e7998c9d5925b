/*
 * Recycles a finished particle effect. Each frame it checks the ParticleSystem on this object, and
 * once that system is no longer alive it hands the object back to the "BoardEffects" pool. The
 * object is destroyed only when the pool refuses it.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour 
{
	// Private
	ParticleSystem _particleSystem;
	private bool _awakeCalled = false;
	
	public void Awake()
	{
		_awakeCalled = true;
		_particleSystem = GetComponent<ParticleSystem>();
	}
	
	public void OnEnable()
	{
		if(!_awakeCalled)
		{
			foreach(ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
			{
				if(p.playOnAwake)
				{
					p.Play();
				}
			}
		}
	}
	
	public void Update()
	{
		if(!_particleSystem.IsAlive())
		{
			ObjectPool objectPool = ObjectPool.GetInstance("BoardEffects");
			if(!objectPool.ReturnToPool(this.gameObject))
				Destroy(this.gameObject);
		}
	}
}
