// Stand-in for UnityEngine.Debug: log lines are printed through the engine's output (engine not available here).
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Print("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Engine.Print("Error: " + (message?.ToString() ?? "Null"));
    }
}
