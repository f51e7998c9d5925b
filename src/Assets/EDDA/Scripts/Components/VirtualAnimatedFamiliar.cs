/*
 * Shows a familiar from AnimatedFamiliarManager on a renderer: Start or Create fetches it by name
 * and puts its render texture on this renderer's material, and OnDestroy releases it back to the
 * manager.
 */
using UnityEngine;

public class VirtualAnimatedFamiliar : MonoBehaviour
{
	public Renderer FamiliarRenderer;
	public string FamiliarName;
	public AnimatedFamiliar AnimatedFamiliar;
	public float MeshSize = 512f;
	
	// Use this for initialization
	public void Start ()
	{
		if(!string.IsNullOrEmpty(FamiliarName))
		{
			Create(FamiliarName);
		}
	}
	
	public void OnDestroy ()
	{
		if(AnimatedFamiliar != null)
		{
			AnimatedFamiliarManager.Instance.Release(AnimatedFamiliar);
		}
	}
	
	public void Create ( string name )
	{
		AnimatedFamiliar = AnimatedFamiliarManager.Instance.Create(name);
		if(AnimatedFamiliar != null)
		{
			var material = FamiliarRenderer.material;
			
			material.SetTexture("_MainTex", AnimatedFamiliar.RenderTexture);
			material.SetFloat("_LineWeight", 0);
		}
	}
	
	public void OffsetToGroundAnchor ()
	{
		// Needs a successful Create first. With the anchor at viewport (0.5, 0.25), MeshSize 512
		// and unit scale, this gives (0, -128), which is negated to (0, 128) and moves the anchor
		// onto the local origin; z always ends at 0.
		var newPosition = AnimatedFamiliar.RenderCamera.WorldToViewportPoint(AnimatedFamiliar.GroundAnchor.position);
		
		newPosition -= new Vector3(0.5f, 0.5f, 0);
		newPosition.Scale(new Vector3(MeshSize, MeshSize, 0));
		newPosition.Scale(transform.localScale);
		newPosition *= -1;
		transform.localPosition = newPosition;
	}
}
