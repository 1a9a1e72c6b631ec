// Stand-in for the Unity engine (UnityEngine.Time): advanced by Host.Tick.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        // Sum of the real frame times given to Host.Tick (audio runs on it).
        internal static float unscaledTime { get; private set; }

        internal static void Advance(float fRealDelta)
        {
            unscaledTime += fRealDelta;
            deltaTime = fRealDelta * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
