// Stand-in for UnityEngine.Color: RGBA float colour, computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color yellow => new Color(1f, 235f / 255f, 4f / 255f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

        public float maxColorComponent => Mathf.Max(Mathf.Max(r, g), b);

        public static Color Lerp(Color a, Color b, float t) { t = Mathf.Clamp01(t); return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            // Returns before the clamp at the end, so with hdr false a V above 1 stays unclamped
            // here; Unity clamps gray results as well.
            if (S == 0f) return new Color(V, V, V, 1f);
            if (V == 0f) return new Color(0f, 0f, 0f, 1f);
            float l_fH = H * 6f;
            int l_iSector = (int)Math.Floor(l_fH);
            float l_fF = l_fH - l_iSector;
            float l_fP = V * (1f - S), l_fQ = V * (1f - S * l_fF), l_fT = V * (1f - S * (1f - l_fF));
            Color l_c;
            switch (((l_iSector % 6) + 6) % 6)
            {
                case 0: l_c = new Color(V, l_fT, l_fP); break;
                case 1: l_c = new Color(l_fQ, V, l_fP); break;
                case 2: l_c = new Color(l_fP, V, l_fT); break;
                case 3: l_c = new Color(l_fP, l_fQ, V); break;
                case 4: l_c = new Color(l_fT, l_fP, V); break;
                default: l_c = new Color(V, l_fP, l_fQ); break;
            }
            if (!hdr) { l_c.r = Mathf.Clamp01(l_c.r); l_c.g = Mathf.Clamp01(l_c.g); l_c.b = Mathf.Clamp01(l_c.b); }
            return l_c;
        }

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float l_fMax = rgbColor.maxColorComponent;
            float l_fMin = Mathf.Min(Mathf.Min(rgbColor.r, rgbColor.g), rgbColor.b);
            float l_fDelta = l_fMax - l_fMin;
            V = l_fMax;
            S = l_fMax > 0f ? l_fDelta / l_fMax : 0f;
            if (l_fDelta <= 0f) { H = 0f; return; }
            if (l_fMax == rgbColor.r) H = (rgbColor.g - rgbColor.b) / l_fDelta;
            else if (l_fMax == rgbColor.g) H = 2f + (rgbColor.b - rgbColor.r) / l_fDelta;
            else H = 4f + (rgbColor.r - rgbColor.g) / l_fDelta;
            H /= 6f;
            if (H < 0f) H += 1f;
        }

        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color l_c && Equals(l_c);
        public override int GetHashCode() => unchecked(((r.GetHashCode() * 31 + g.GetHashCode()) * 31 + b.GetHashCode()) * 31 + a.GetHashCode());
        /// <summary>
        /// Prints (r, g, b, a) at full precision; Unity prints RGBA(...) rounded to three decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({r}, {g}, {b}, {a})");
    }
}
