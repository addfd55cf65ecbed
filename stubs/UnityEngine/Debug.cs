// Stand-in for UnityEngine.Debug: log lines are printed through the engine's output (engine not available here).
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
    }
}
