/*
 * Drives a particle burst made of the object's own particle system plus glow, glitter and trail,
 * tints them together, and zeroes or restores the trail length as the object is disabled or starts
 * rendering.
 */
using UnityEngine;

public class EggsplosionEffect : MonoBehaviour {

    ParticleSystem body;
	public ParticleSystem glow;
	public ParticleSystem glitter;
	public TrailRenderer trail;

    Color tintColor;




    protected void Awake()
    {
        body = gameObject.GetComponent<ParticleSystem>();        
        // The inspector trail time is saved here because OnDisable sets it to 0 and StartRendering
        // puts it back.
        _trailTime = trail.time;
    }

    public void SetTintColor(Color c)
    {
        tintColor = c;
        if (body)
        {
            body.startColor = tintColor;
        }
        if (glow){
        glow.startColor = tintColor;
		}
        if (glitter){
        // Glitter is not tinted because it has no discernable use.
		}
        if (trail){
        trail.GetComponent<TrailRenderer>().renderer.material.SetColor( "_TintColor", tintColor );
		}
    }

	private float _trailTime;

    public void StartRendering()
    {
        body.Play();
        glow.Play();
        glitter.Play();
		trail.time = _trailTime;
    }

    protected void OnDisable()
    {
        body.Clear();
        glow.Clear();
        glitter.Clear();
		trail.time = 0f;
    }

}
