/*
 * Plays a short splash effect: over Lifetime seconds the sprite widens from 1 to 1.2 on x, takes
 * its color from LifetimeColor, and drifts down 20 units in total, and then the object is
 * destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EventInfo = System.Tuple<System.Collections.Generic.Dictionary<string, object>, System.Array>;

public class WaterBreak : MonoBehaviour
{
    #region Fields
    private float _start;
    #endregion

    #region Unity Fields
    public SpriteBase Sprite;
    public float Lifetime;
    public Gradient LifetimeColor;
    #endregion

    #region Unity Methods
    public void Start()
    {
        _start = Time.time;
        Destroy(gameObject, Lifetime);
    }

    public void Update()
    {
        // Fraction of the lifetime that has passed, going from 0 at Start to 1 at destruction;
        // halfway through, the sprite is 1.1 wide.
        float t = (Time.time - _start) / this.Lifetime;
        this.Sprite.transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(1.2f, 1f, 1f), t);
        this.Sprite.Color = this.LifetimeColor.Evaluate(t);
        this.Sprite.transform.localPosition += new Vector3(0.0f, -20, 0.0f) * (Time.deltaTime / Lifetime);
    }
    #endregion
}
