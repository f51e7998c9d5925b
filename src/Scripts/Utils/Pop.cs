/*
 * Starts both assigned particle systems when the object starts.
 */
using UnityEngine;

public class Pop : MonoBehaviour
{
    public ParticleSystem Particle1;
    public ParticleSystem Particle2;

    public void Start()
    {
        Particle1.Play();
        Particle2.Play();
    }
}
