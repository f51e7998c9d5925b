/*
 * Makes a SimpleSprite cover its material's whole main texture on Awake: a 256x128 texture gives
 * pixel dimensions (256,128) and lower-left pixel (0,127).
 */
using UnityEngine;

public class SimpleSpriteResizer : MonoBehaviour 
{
	public void Awake()
	{
		Texture2D tex = (Texture2D) renderer.sharedMaterial.mainTexture;
		SimpleSprite ss = GetComponent<SimpleSprite>();
		
		if(tex != null && ss != null) {
			ss.pixelDimensions = new Vector2(tex.width, tex.height);
			ss.lowerLeftPixel = new Vector2(0, tex.height - 1);
		}
	}

	public void OnEnable () 
	{
	
	}
}
