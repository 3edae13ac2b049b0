// Stand-in for Unity.Mathematics: the namespace is only imported by src; math keeps the constants.
namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = 3.14159274f;
        public const float EPSILON = 1.1920929E-07f;
    }
}
