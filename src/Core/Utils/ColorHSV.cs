/*
 * A colour held as hue, saturation, value and alpha, convertible to and from Unity colours. The
 * scalar product and the sum act on all four parts, so colours blend as weighted sums such as 0.5f
 * * a + 0.5f * b.
 */
using UnityEngine;

public struct ColorHSV
{
    public float h;
    public float s;
    public float v;
    public float a;

    public ColorHSV(float _fH, float _fS, float _fV, float _fA = 1f)
    {
        h = _fH;
        s = _fS;
        v = _fV;
        a = _fA;
    }

    public ColorHSV(Color _oColor)
    {
        Color.RGBToHSV(_oColor, out h, out s, out v);
        a = _oColor.a;
    }

    public Color toRGB()
    {
        // The HDR flag keeps values above 1 instead of clamping them, so a blend summing past 1
        // keeps that brightness.
        Color l_oColor = Color.HSVToRGB(h, s, v, true);
        l_oColor.a = a;
        return l_oColor;
    }

    public static ColorHSV operator *(float _fWeight, ColorHSV _oColor)
    {
        return new ColorHSV(_oColor.h * _fWeight, _oColor.s * _fWeight, _oColor.v * _fWeight, _oColor.a * _fWeight);
    }

    public static ColorHSV operator +(ColorHSV _oA, ColorHSV _oB)
    {
        // Hue is added as a plain number, so blending hues 0.9 and 0.1 at weight 0.5 each gives
        // 0.5.
        return new ColorHSV(_oA.h + _oB.h, _oA.s + _oB.s, _oA.v + _oB.v, _oA.a + _oB.a);
    }
}
