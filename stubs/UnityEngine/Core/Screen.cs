// Stand-in for UnityEngine.Screen, Cursor and Resolution: display and pointer settings kept as state (1920x1080).
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct Resolution
    {
        public int width;
        public int height;
        public double refreshRateValue;
        public int refreshRate => (int)Math.Round(refreshRateValue);
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int _iWidth, int _iHeight, bool _bFullScreen)
        {
            width = _iWidth;
            height = _iHeight;
            fullScreen = _bFullScreen;
        }

    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D _oTexture, Vector2 _vHotspot, CursorMode _eMode)
        {
            texture = _oTexture;
            hotspot = _vHotspot;
        }
    }
}
