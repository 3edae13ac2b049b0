// Stand-in for UnityEngine.Time: simulated clock advanced by EngineLoop (1/60 s per frame, scaled by timeScale).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        /// <summary>
        /// Equals the simulated unscaledTime in this stub; in Unity it is real wall-clock time
        /// since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void advance(float _fDelta)
        {
            unscaledDeltaTime = _fDelta;
            unscaledTime += _fDelta;
            deltaTime = _fDelta * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
