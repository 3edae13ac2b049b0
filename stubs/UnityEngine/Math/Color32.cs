// Stand-in for UnityEngine.Color32: RGBA byte colour.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        private static byte toByte(float _f) => (byte)Math.Round(Mathf.Clamp01(_f) * 255f);

        public static implicit operator Color32(Color c) => new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
    }
}
