using UnityEngine;

public class DragonGlowEffect : MonoBehaviour
{
	public ParticleSystem glow;               // Reference to the glow child object.
	public ParticleSystem glowChild;
	float glowSize;               // Original start size of the glow object.
	float glowChildSize; 
	
	
	// Use this for initialization.
	public void Start()
	{
		// Initialise scale values.
		glowSize = glow.startSize;
		// These sizes are the base for SetSize, so calling SetSize before Start scales from zero.
		glowChildSize = glowChild.startSize;
	}
	
	
	public void Enable( bool tf )
	{
		glow.enableEmission = tf;
		glowChild.enableEmission = tf;
	}
	
	
	public void SetFullPower( bool tf )
	{
		if (glowChild) {
			// Only the child system is toggled; the main glow keeps emitting.
			glowChild.enableEmission = tf;
		}
	}
	
	
	public void SetSize(float size)
	{
		if (glow) {
			// size is a multiplier of the original size, so 2 doubles it.
			glow.startSize = glowSize * size;
		}
		if (glowChild) {
			glowChild.startSize = glowChildSize * size;
		}
	}
}
