// Stand-in for UnityEngine.Random: seedable xorshift128 generator with a serializable State.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        static State ms_oState;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static State state
        {
            get { return ms_oState; }
            set { ms_oState = value; }
        }

        public static void InitState(int _iSeed)
        {
            ms_oState.s0 = _iSeed;
            ms_oState.s1 = unchecked(ms_oState.s0 * 1812433253 + 1);
            ms_oState.s2 = unchecked(ms_oState.s1 * 1812433253 + 1);
            ms_oState.s3 = unchecked(ms_oState.s2 * 1812433253 + 1);
        }

        static uint next()
        {
            uint l_uT = (uint)ms_oState.s0;
            uint l_uS = (uint)ms_oState.s3;
            ms_oState.s0 = ms_oState.s1;
            ms_oState.s1 = ms_oState.s2;
            ms_oState.s2 = (int)l_uS;
            l_uT ^= l_uT << 11;
            l_uT ^= l_uT >> 8;
            ms_oState.s3 = (int)(l_uT ^ l_uS ^ (l_uS >> 19));
            return (uint)ms_oState.s3;
        }

        public static float value => (next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float _fMin, float _fMax) => _fMin + (_fMax - _fMin) * value;

        public static int Range(int _iMin, int _iMax)
        {
            if (_iMin == _iMax)
            {
                return _iMin;
            }
            long l_lSpan = (long)_iMax - _iMin;
            long l_lOffset = (long)(next() % (ulong)Math.Abs(l_lSpan));
            return (int)(l_lSpan > 0 ? _iMin + l_lOffset : _iMin - l_lOffset);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float l_fAngle = value * 2f * Mathf.PI;
                float l_fRadius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(l_fAngle) * l_fRadius, Mathf.Sin(l_fAngle) * l_fRadius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float l_fZ = Range(-1f, 1f);
                float l_fAngle = value * 2f * Mathf.PI;
                float l_fR = Mathf.Sqrt(1f - l_fZ * l_fZ);
                return new Vector3(Mathf.Cos(l_fAngle) * l_fR, Mathf.Sin(l_fAngle) * l_fR, l_fZ);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);

        public static Quaternion rotation => Quaternion.AngleAxis(Range(0f, 360f), onUnitSphere);
        public static Quaternion rotationUniform => rotation;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float _fHueMin, float _fHueMax, float _fSatMin, float _fSatMax, float _fValMin, float _fValMax, float _fAlphaMin = 1f, float _fAlphaMax = 1f)
        {
            Color l_oColor = Color.HSVToRGB(Mathf.Lerp(_fHueMin, _fHueMax, value), Mathf.Lerp(_fSatMin, _fSatMax, value), Mathf.Lerp(_fValMin, _fValMax, value));
            l_oColor.a = Mathf.Lerp(_fAlphaMin, _fAlphaMax, value);
            return l_oColor;
        }
    }
}
