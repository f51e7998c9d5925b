/*
 * Sets the progress label and moves a caller-supplied image under the holder, placing it at the
 * holder's origin pulled forward to z -20.
 */
using UnityEngine;

public class ObjectiveProgressInfo : MonoBehaviour 
{
	public GameObject[]	TileSpritePrefabs;
	public GameObject[]	GridCellSpritePrefabs;
	public SpriteText ObjectiveProgressText;
	public GameObject ObjectiveImageHolder;
	
	public void Init(GameObject image, string progressText)
	{
		ObjectiveProgressText.Text = progressText;
		image.transform.parent = ObjectiveImageHolder.transform;
		image.transform.localPosition = new Vector3(0.0f, 0.0f, -20.0f);
	}
}
