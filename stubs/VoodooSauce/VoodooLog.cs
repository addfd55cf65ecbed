// Stand-in for the VoodooSauce SDK's logger (not available here): one printed line per message.
using UnityEngine;

namespace Voodoo.Sauce.Internal.Utils
{
    public static class VoodooLog
    {
        public static void Log(string tag, string message) => Engine.Print("[" + tag + "] " + message);
        public static void LogW(string tag, string message) => Engine.Print("[" + tag + "] warning: " + message);
    }
}
