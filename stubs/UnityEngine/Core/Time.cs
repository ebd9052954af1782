// Stand-in for the Unity engine: Time, advanced by the engine loop once per frame.
namespace UnityEngine {
    public static class Time {
        static float scaledTime, unscaled;
        public static float time { get { return scaledTime; } }
        public static float unscaledTime { get { return unscaled; } }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Advance(float dt) {
            if (captureFramerate > 0) dt = 1f / captureFramerate;
            unscaledDeltaTime = dt;
            unscaled += dt;
            // deltaTime is not capped here, unlike Unity, which limits it by
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            scaledTime += deltaTime;
            frameCount++;
        }
        internal static void ResetClock() { scaledTime = unscaled = 0f; deltaTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
    }
}
