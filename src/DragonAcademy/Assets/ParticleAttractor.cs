/*
 * Each frame while enabled, pulls every particle of a named legacy ParticleEmitter toward this
 * object's position and writes the moved particles back to the emitter. The emitter is looked up
 * by GameObject name until one is found; after that, only its particle array is refreshed each
 * frame.
 */
using System;
using UnityEngine;

public class ParticleAttractor : MonoBehaviour
{
    public float _affectDistance;
    public string EmitterName = String.Empty;
    private ParticleEmitter _particleEmitter;
    private Particle[] _particles;
    private bool _emitterFound;
    private bool _enabled;

    public void Start()
    {
        FindEmitter();
    }

    public void Enable(bool enabled)
    {
        _enabled = enabled;
    }
    
    public void Update()
    {
        if (!_enabled)
        {
            return;
        }

        FindEmitter();

        if (_emitterFound)
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                // The Lerp factor is deltaTime * 2.5, so at 60 fps each particle closes about 4%
                // of its remaining distance per frame.
                _particles[i].position = Vector3.Lerp(_particles[i].position, transform.position, Time.deltaTime / 2 * 5f);
            }
            _particleEmitter.particles = _particles;
        }
    }

    private void FindEmitter()
    {
        if (!_emitterFound)
        {
            // This search repeats on every enabled Update until a GameObject named EmitterName
            // exists.
            GameObject emitterGO = GameObject.Find(EmitterName);
            if (emitterGO != null)
            {
                _emitterFound = true;
                _particleEmitter = (ParticleEmitter) emitterGO.GetComponent(typeof(ParticleEmitter));
            }
        }

        if (_emitterFound)
        {
            _particles = _particleEmitter.particles;
            _particleEmitter.particles = _particles;
        }
    }
}
