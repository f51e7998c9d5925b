using UnityEngine;

/// <summary>
/// Prefabs set in the inspector, made by name.
/// </summary>
public class PrefabRegistry : MonoBehaviour {

	public GameObject[] Prefabs;

	/// <summary>
	/// Makes an instance of the named prefab under parent; null if no prefab has that name.
	/// </summary>
	public GameObject CreateInstance(string prefabName, Transform parent) {
		foreach (GameObject prefab in Prefabs) {
			if (prefab != null && prefab.name == prefabName) {
				GameObject go = (GameObject)Instantiate(prefab);
				go.name = prefab.name;
				go.transform.parent = parent;
				go.transform.localPosition = Vector3.zero;
				return go;
			}
		}
		Debug.LogError("PrefabRegistry: no prefab named " + prefabName);
		return null;
	}
}
