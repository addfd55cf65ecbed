// Stand-in for UnityEngine.Time, advanced by the engine's frame loop (engine not available here).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static float delta, unscaledDelta;
        static float scale = 1;

        public static float deltaTime => delta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)timeD;
        public static int frameCount { get; internal set; }
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }

        /// <summary>
        /// Not part of Unity's Time: puts every value back to its starting state.
        /// </summary>
        internal static void Reset()
        {
            timeD = 0; delta = unscaledDelta = 0; scale = 1; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }
}
