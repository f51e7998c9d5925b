/*
 * Assigns one layer to a Transform's GameObject and then, depth first, to every descendant. The
 * string overload first converts the name with LayerMask.NameToLayer.
 */
using UnityEngine;

public class SceneUtils 
{
    public static void SetLayerRecursively(Transform trans, string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        SetLayerRecursively(trans, layer);
    }

    public static void SetLayerRecursively(Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans) 
        {
            SetLayerRecursively(child, layer);
        }
    }
}
