/*
 * Draws a crystal cage as four layered meshes. Each layer gets its mask texture's vertical scale
 * set from a fill ratio, and three of them are tinted with the faction colour at fixed alphas.
 * SetFactionColor must come before building, or the colour stays at its zero default. The
 * two-argument build tweens the ratio elastically over two seconds, and iTween calls
 * ScaleWoblinCage, which rebuilds with the one-argument form each update. CloseWoblinCage turns
 * back on the layers that the build hides.
 */
using UnityEngine;
using System.Collections;

public class WoblinCageController : MonoBehaviour {
	public GameObject CageLayer0;
	public GameObject CageLayer1;
	public GameObject CageLayer2;
	public GameObject CageLayer3;
	public GameObject CageLayer4;
	
	private Color _factionColor;
		
	public void Start () {
	}
	
	public void SetFactionColor(Color factionColor)
	{
		_factionColor = factionColor;
	}
			
	public void BuildWoblinCage(float crystalScaleRatio)
	{
		// Nothing is applied while this object is inactive.
		if(!this.gameObject.activeSelf == true)
		{
			return;
		}
		
		// Ratios below 1 are clamped, so the material only ever gets a mask scale of 1 or more.
		if(crystalScaleRatio < 1.0f)
		{
			crystalScaleRatio = 1.0f;
		}

		// When layer 0 is off, each build hides layers 2 and 4 and shows layer 3; only
		// CloseWoblinCage turns 2 and 4 back on.
		if(!CageLayer0.activeSelf == true)
		{
			CageLayer2.SetActive(false);
			CageLayer3.SetActive(true);
			CageLayer4.SetActive(false);
		}

		MeshRenderer meshRendererForCrystal = (MeshRenderer)CageLayer1.gameObject.GetComponent(typeof(MeshRenderer));
		// Reading .material gives this renderer its own material instance, so the tint affects
		// only this cage.
		Material materialForCrystal = meshRendererForCrystal.material;	
		materialForCrystal.SetTextureScale("_Mask", new Vector2(1.0f, crystalScaleRatio));//fill bottom to top
		Color newMatColorForCrystal = new Color(_factionColor.r, _factionColor.g, _factionColor.b, 0.4f);
		materialForCrystal.SetColor("_Color", newMatColorForCrystal);
		
		meshRendererForCrystal = (MeshRenderer)CageLayer2.gameObject.GetComponent(typeof(MeshRenderer));
		materialForCrystal = meshRendererForCrystal.material;	
		materialForCrystal.SetTextureScale("_Mask", new Vector2(1.0f, crystalScaleRatio));//fill bottom to top
		// Alphas are 0.4, 0.3 and 1.0 for layers 1, 2 and 3; layer 4 gets only the mask scale, and
		// its colour is left as it was.
		newMatColorForCrystal = new Color(_factionColor.r, _factionColor.g, _factionColor.b, 0.3f);
		materialForCrystal.SetColor("_Color", newMatColorForCrystal);

		meshRendererForCrystal = (MeshRenderer)CageLayer3.gameObject.GetComponent(typeof(MeshRenderer));
		materialForCrystal = meshRendererForCrystal.material;	
		materialForCrystal.SetTextureScale("_Mask", new Vector2(1.0f, crystalScaleRatio));//fill bottom to top
		newMatColorForCrystal = new Color(_factionColor.r, _factionColor.g, _factionColor.b, 1.0f);
		materialForCrystal.SetColor("_Color", newMatColorForCrystal);
		
		meshRendererForCrystal = (MeshRenderer)CageLayer4.gameObject.GetComponent(typeof(MeshRenderer));
		materialForCrystal = meshRendererForCrystal.material;	
		materialForCrystal.SetTextureScale("_Mask", new Vector2(1.0f, crystalScaleRatio));//fill bottom to top		
	}
	
	public void BuildWoblinCage(float prevScaleRatio, float crystalScaleRatio)
	{
		if(!this.gameObject.activeSelf == true)
		{
			return;
		}
		
		
		// iTween finds the update and complete handlers by name on this object, so renaming them
		// breaks the tween silently.
		StartCoroutine(iTween.ValueTo(this.gameObject, iTween.Hash(	"from", prevScaleRatio,
			"to", crystalScaleRatio,
			"time", 2.0f,
			"delay", 0.0f,
			"easetype", iTween.EaseType.easeOutElastic,
			"onUpdateTarget",  this.gameObject,
			"onCompleteTarget",  this.gameObject,
			"onupdate","ScaleWoblinCage",
			"oncomplete","OnScaleCageComplete")));
	}
	
	public IEnumerator CloseWoblinCage()
	{
		// This must be run as a coroutine; the layers switch on only after the yield.
		yield return new WaitForSeconds(0.0f);	
		CageLayer2.SetActive(true);
		CageLayer4.SetActive(true);
	}
	
	private void OnScaleCageStart()
	{
	}
	
	private void ScaleWoblinCage(float tweenScaleRatio)
	{
		BuildWoblinCage(tweenScaleRatio);			
	}
	
	private void OnScaleCageComplete()
	{
	}
	
}
