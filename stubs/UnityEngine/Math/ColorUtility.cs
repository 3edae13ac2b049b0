// Stand-in for UnityEngine.ColorUtility: HTML colour strings.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 l_c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}", l_c.r, l_c.g, l_c.b);
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 l_c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", l_c.r, l_c.g, l_c.b, l_c.a);
        }

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string l_s = htmlString.Substring(1);
            if (l_s.Length == 3 || l_s.Length == 4)
            {
                string l_sLong = "";
                foreach (char l_c in l_s) l_sLong += new string(l_c, 2);
                l_s = l_sLong;
            }
            if (l_s.Length != 6 && l_s.Length != 8) return false;
            if (!uint.TryParse(l_s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint l_uValue)) return false;
            if (l_s.Length == 6) l_uValue = (l_uValue << 8) | 0xFF;
            color = new Color32((byte)(l_uValue >> 24), (byte)(l_uValue >> 16), (byte)(l_uValue >> 8), (byte)l_uValue);
            return true;
        }
    }
}
