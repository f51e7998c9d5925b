/*
 * Spawns copies of WaterBreakPrefab as children in bursts of one to three, 0.1 to 0.2 seconds
 * apart, with a 0.5 to 1 second pause between bursts.
 */
using UnityEngine;
using System.Collections;

public class WaterBreakEmitter : MonoBehaviour
{
	public GameObject WaterBreakPrefab;
	
	public void Start()
	{
		StartCoroutine(Emit());
	}
	
	public IEnumerator Emit()
	{
		while (true) {
			int burst = Random.Range(1, 4);
			for (int i = 0; i < burst; i++) {
				GameObject obj = (GameObject)GameObject.Instantiate(WaterBreakPrefab, transform.position, transform.rotation);
				obj.transform.parent = transform;
				obj.transform.localScale = transform.localScale;
				
				yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));
			}
			yield return new WaitForSeconds(Random.Range(0.5f, 1f));
		}
	}
}
