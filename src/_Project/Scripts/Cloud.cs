using UnityEngine;

public class Cloud : MonoBehaviour {
	public int Speed;
	public int Bound;
	private float pos;

	// Use this for initialization
	public void Start () {
		pos = transform.localPosition.x;
	}
	
	// Update is called once per frame
	public void Update () {
		float seconds = Time.deltaTime * Speed;
		// The position wraps within twice the Bound and is then shifted by Bound. For example,
		// with Bound 100 a position of 210 wraps to 10 and x becomes -90. Bound must not be zero.
		pos = (pos + seconds) % (2 * Bound);
		transform.localPosition = new Vector3(pos - Bound, transform.localPosition.y, transform.localPosition.z);
	}
}
