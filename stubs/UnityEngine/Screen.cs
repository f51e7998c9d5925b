// Stand-in for UnityEngine.Screen (Unity is not run here): the device's screen, 640x960 unless the host sets another
// size (the player's --screen) or turns it (width and height swapped).
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get { return 160f; } }
        public static ScreenOrientation orientation { get; set; }

        static Screen() { Reset(); }

        // The default screen, upright, for a new start.
        internal static void Reset()
        {
            width = 640;
            height = 960;
            orientation = ScreenOrientation.Portrait;
        }
    }
}
