using UnityEngine;

/// <summary>
/// The standard screen shapes and which one the screen is nearest to.
/// </summary>
public static class AspectRatios
{
   public enum AspectRatio { RATIO_4x3, RATIO_3x2, RATIO_16x10, RATIO_16x9 }

   private static readonly float[] Ratios = { 4f / 3f, 3f / 2f, 16f / 10f, 16f / 9f };

   /// <summary>
   /// The standard ratio nearest to the screen's long side over its short side, whatever the orientation.
   /// </summary>
   public static AspectRatio GetAspectRatio()
   {
      float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
      int nearest = 0;
      for (int i = 1; i < Ratios.Length; i++)
      {
         if (Mathf.Abs(Ratios[i] - ratio) < Mathf.Abs(Ratios[nearest] - ratio))
         {
            nearest = i;
         }
      }
      return (AspectRatio)nearest;
   }
}
