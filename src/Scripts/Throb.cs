/*
 * Starts an endless iTween ping-pong that scales x and y to ThrobScale, with z at 1, and back.
 * Each leg takes ThrobRate seconds with sine ease-in-out.
 */
using System.Collections;
using UnityEngine;

public class Throb : MonoBehaviour
{
    public float ThrobRate = 1.0f;
    public float ThrobScale = 0.75f;
	// Use this for initialization
	public void Start ()
    {
        Hashtable properties = iTween.Hash("time", ThrobRate, "scale", new Vector3(ThrobScale, ThrobScale, 1.0f),
            "looptype", "pingpong", "easetype", iTween.EaseType.easeInOutSine.ToString());
        StartCoroutine(iTween.ScaleTo(this.gameObject, properties));
	}
}
