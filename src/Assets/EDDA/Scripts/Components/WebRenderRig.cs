/*
 * Keeps this rig alive across scene loads, builds a 2048x2048 mipmapped render texture for
 * RenderMaterial, and each frame points both the main camera and TheCamera at it.
 */
using UnityEngine;

public class WebRenderRig : MonoBehaviour
{
	public Material RenderMaterial;
	public Camera TheCamera;
	private RenderTexture _texture;
	
	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization
	public void Start ()
	{
		_texture = new RenderTexture(2048, 2048, 0, RenderTextureFormat.ARGB32);
		_texture.filterMode = FilterMode.Trilinear;
		_texture.useMipMap = true;
		
		RenderMaterial.mainTexture = _texture;
	}
	
	// Update is called once per frame
	public void Update ()
	{
		Camera.main.targetTexture = _texture;
		TheCamera.targetTexture = _texture;
	}
}
