using UnityEngine;

/// <summary>
/// Fades materials: sets a material's alpha (or colour and alpha), or the alpha of every renderer under a transform.
/// </summary>
public static class ColorUtils
{
    public static void SetAlpha(Material material, float alpha)
    {
        Color color = material.color;
        color.a = alpha;
        material.color = color;
    }

    public static void SetColorWithAlpha(Material material, Color color, float alpha)
    {
        color.a = alpha;
        material.color = color;
    }

    public static void SetAlphaRecursively(Transform root, float alpha)
    {
        foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
        {
            SetAlpha(r.material, alpha);
        }
    }
}
