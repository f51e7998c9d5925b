using UnityEngine;

/// <summary>
/// Object helpers.
/// </summary>
public static class ObjUtils
{
    /// <summary>
    /// Clones a prefab under a parent, keeping the prefab's local position, rotation and scale, and answers the clone's
    /// component of type T.
    /// </summary>
    public static T Instantiate<T>(GameObject prefab, Transform parent) where T : Component
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = prefab.transform.localPosition;
        go.transform.localRotation = prefab.transform.localRotation;
        go.transform.localScale = prefab.transform.localScale;
        return go.GetComponent<T>();
    }
}
