/*
 * Snaps world x and y to whole units each LateUpdate, keeping z; halves round to even, so 2.5
 * becomes 2.
 */
using UnityEngine;

public class PositionRounder : MonoBehaviour  
{
 	public void LateUpdate () 
    {
        gameObject.transform.position = new Vector3(Mathf.Round (gameObject.transform.position.x),Mathf.Round (gameObject.transform.position.y), gameObject.transform.position.z); 
	}
}
