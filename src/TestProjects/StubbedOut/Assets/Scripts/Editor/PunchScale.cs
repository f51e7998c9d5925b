/*
 * Repeatedly punches a sprite's scale by a random amount after a random 2 to 4 second delay,
 * looping through iTween's oncomplete callback.
 */
using UnityEngine;

public class PunchScale : MonoBehaviour {
    public GameObject Sprite;

    public bool AnimateOnStart = true;
    public Vector2 MinScale = Vector2.zero;
    public Vector2 MaxScale = new Vector2(0.4f, 0.4f);

    public void Start()
    {
        if (AnimateOnStart)
        {
            Animate();
        }

    }
	
	public void Animate() 
	{
		// Cancels the running named tween first, so a call to Animate replaces the current punch
		// instead of adding a second one.
		Stop();
		float timeToStart = UnityEngine.Random.Range(2f, 4f);
        StartCoroutine(iTween.PunchScale(Sprite, iTween.Hash
				("name", "PunchScale",
				 "amount", new Vector3(UnityEngine.Random.Range(MinScale.x, MaxScale.x), UnityEngine.Random.Range(MinScale.y, MaxScale.y), 0),
				  "easetype", iTween.EaseType.easeInOutElastic,
				  "delay", timeToStart,
				  "oncomplete", "Animate",
				  "oncompletetarget", gameObject,
				  "time", 1f
                )));
	}
    public void Stop()
    {
        iTween.StopByName(Sprite, "PunchScale");
    }

}
