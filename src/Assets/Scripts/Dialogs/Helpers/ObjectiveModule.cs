/*
 * Fills a dialog section with text and an optional image loaded from Resources by path. If the
 * load fails, the image holder is hidden, and the text is widened to 800 and moved to x -120, 8
 * units higher. SetImageScale only acts on an image that Init created.
 */
using UnityEngine;

public class ObjectiveModule : MonoBehaviour
{
	public SpriteText 	DialogText;
	
	public GameObject 	ImageHolder;
	
	private GameObject _imagePrefab;
	
	public void Init(string imagePrefabPath, string dialogText)
	{
		GameObject imagePrefab = Resources.Load(imagePrefabPath) as GameObject;
		
		if (imagePrefab != null) 
		{
			_imagePrefab = Object.Instantiate (imagePrefab) as GameObject;
			// The PackedSprite check looks at the loaded asset, not the clone. When it is present,
			// the image is doubled and the text moved to x 120.
			PackedSprite sr = imagePrefab.GetComponent<PackedSprite> ();
			
			_imagePrefab.transform.parent = ImageHolder.transform;
			_imagePrefab.transform.localPosition = new Vector3 (0.0f, 27.0f, -10.0f);
			
			if (sr != null)
			{
				_imagePrefab.transform.localScale = new Vector3 (2.0f, 2.0f, 1.0f);
				DialogText.transform.localPosition = new Vector3 (120.0f, DialogText.transform.localPosition.y, DialogText.transform.localPosition.z);
			}
			
			SceneUtils.SetLayerRecursively(ImageHolder.transform, "Dialogs");
		}
		else
		{
			ImageHolder.SetActive(false);
			DialogText.maxWidth = 800;
			DialogText.transform.localPosition = new Vector3 (-120.0f, DialogText.transform.localPosition.y + 8f, DialogText.transform.localPosition.z);
		}

		DialogText.Text = dialogText;  
	}
	
	public void SetImageScale(float imageScale)
	{
		if(_imagePrefab != null)
		{
			_imagePrefab.transform.localScale = new Vector3(imageScale, imageScale, imageScale);
		}
	}
}
