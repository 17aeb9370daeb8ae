// Stand-in for the Unity engine: Time, advanced by EngineLoop with a fixed step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble, unscaledTimeAsDouble;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Here this sums the steps given to Advance, not wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeAsDouble;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaledTimeAsDouble += step;
            timeAsDouble += deltaTime;
        }
        internal static void Reset()
        {
            timeAsDouble = unscaledTimeAsDouble = 0; timeScale = 1f; deltaTime = unscaledDeltaTime = 0; frameCount = 0;
        }
    }
}
