// Stand-in for UnityEngine.Screen (Unity is not run here): a fixed-size screen.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 960;
        public static float dpi { get { return 160f; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }
}
