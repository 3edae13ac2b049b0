// Stand-in for UnityEngine.ColorUtility: HTML colour strings.
using System;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            return toHex(color.r) + toHex(color.g) + toHex(color.b) + toHex(color.a);
        }

        static string toHex(float _fChannel) => ((int)Math.Round(Mathf.Clamp01(_fChannel) * 255f)).ToString("X2");
    }
}
