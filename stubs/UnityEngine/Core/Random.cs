// Stand-in for UnityEngine.Random: one seedable generator (System.Random) shared by the game; its State is the seed and the count of numbers drawn.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int m_iSeed;
            [SerializeField] internal int m_iCount;
        }

        static State ms_oState;
        static System.Random ms_oRandom;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int _iSeed)
        {
            ms_oState = new State { m_iSeed = _iSeed };
            ms_oRandom = new System.Random(_iSeed);
        }

        static double draw()
        {
            ms_oState.m_iCount++;
            return ms_oRandom.NextDouble();
        }

        public static float value => (float)draw();

        public static float Range(float _fMin, float _fMax) => _fMin + (_fMax - _fMin) * value;

        // max is excluded; with max below min the result lies in (max, min].
        public static int Range(int _iMin, int _iMax) => _iMin + (int)((_iMax - (long)_iMin) * draw());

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

    }
}
