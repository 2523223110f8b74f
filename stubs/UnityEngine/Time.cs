// Stand-in for Unity's Time (engine not available here): a virtual clock; each frame is 1/30 s, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        static float now, delta, unscaledDelta, realtime, scale = 1f;
        static int frames;
        internal static bool inFixedStep;

        public static float time { get { return now; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : delta; } }
        /// <summary>
        /// This is a fixed 0.02 with no setter, while in Unity 0.02 is only the default and can be
        /// changed.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float realtimeSinceStartup { get { return realtime; } }
        public static int frameCount { get { return frames; } }

        public static float timeScale
        {
            get { return scale; }
            set { if (value < 0f) Debug.LogError("Time::timeScale - time scale can't be negative"); else scale = value; }
        }

        internal static void Advance(float step)
        {
            frames++;
            unscaledDelta = step;
            realtime += step;
            delta = step * scale;
            now += delta;
        }

        internal static void Reset()
        {
            now = delta = unscaledDelta = realtime = 0f;
            scale = 1f;
            frames = 0;
            inFixedStep = false;
        }
    }
}
