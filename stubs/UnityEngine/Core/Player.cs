// Stand-in for Unity's Time, Application, Debug, Cursor and Screen: state the host's frame loop and settings fill in.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        internal static void Restart()
        {
            time = deltaTime = fixedTime = 0;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static string dataPath { get; internal set; } = "Data";
        public static string persistentDataPath { get; internal set; } = "PersistentData";
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Host.Out.WriteLine(message); }
        public static void LogError(object message) { Host.Out.WriteLine(message); }
        public static void LogException(Exception e) { Host.Out.WriteLine(e); }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
