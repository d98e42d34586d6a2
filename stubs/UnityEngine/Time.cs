// Stand-in for Unity's Time: a simulated clock that the frame driver advances by a fixed step, so a
// run repeats exactly.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDeltaTime; } }
        static float frameDeltaTime;
        static bool inFixedStep;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int captureFramerate { get; set; }

        static float levelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            frameDeltaTime = step * timeScale;
            time += frameDeltaTime;
        }

        /// <summary>
        /// Takes the next physics step if the clock has passed it; while one is taken, deltaTime is
        /// fixedDeltaTime, as in FixedUpdate.
        /// </summary>
        internal static bool NextFixedStep()
        {
            inFixedStep = fixedTime + fixedDeltaTime <= time;
            if (inFixedStep) fixedTime += fixedDeltaTime;
            return inFixedStep;
        }

        internal static void LevelLoaded() { levelLoadTime = time; }

        internal static void ResetClock()
        {
            frameDeltaTime = unscaledDeltaTime = time = unscaledTime = levelLoadTime = fixedTime = 0f;
            inFixedStep = false;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
