// Stand-in for UnityEngine.ColorUtility: HTML colour strings.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 l_c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", l_c.r, l_c.g, l_c.b, l_c.a);
        }
    }
}
