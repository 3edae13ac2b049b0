// Stand-in for UnityEngine.Screen and Cursor: display and pointer settings kept as state (1920x1080).
using System;

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 here; Unity reports the actual screen or window size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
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
