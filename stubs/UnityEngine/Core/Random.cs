// Stand-in for UnityEngine.Random: one shared generator (System.Random).
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random ms_oRandom = new System.Random();

        public static float Range(float _fMin, float _fMax) => _fMin + (_fMax - _fMin) * (float)ms_oRandom.NextDouble();

        // max is excluded; with max below min the result lies in (max, min]
        public static int Range(int _iMin, int _iMax) => _iMin + (int)((_iMax - (long)_iMin) * ms_oRandom.NextDouble());

        public static Vector2 insideUnitCircle
        {
            get
            {
                float l_fAngle = Range(0f, 2f * Mathf.PI);
                float l_fRadius = Mathf.Sqrt(Range(0f, 1f));
                return new Vector2(Mathf.Cos(l_fAngle) * l_fRadius, Mathf.Sin(l_fAngle) * l_fRadius);
            }
        }
    }
}
