/*
 * Spins the object about its forward axis at m_rotationScalar degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class Rotate : MonoBehaviour 
{
    public float m_rotationScalar = 200f;
    public void Update()
    {
        this.transform.Rotate(Vector3.forward, Time.deltaTime * m_rotationScalar);
    }
}
