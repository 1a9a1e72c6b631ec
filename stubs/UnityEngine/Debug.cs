// Stand-in for the Unity engine (UnityEngine.Debug): log lines go to the console and to the Logged event.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // (message, kind): kind is "log", "warning" or "error" (exceptions are errors).
        public static event Action<string, string> Logged;

        public static void Log(object kMessage) { Write(kMessage, "log"); }

        public static void LogWarning(object kMessage) { Write(kMessage, "warning"); }

        public static void LogError(object kMessage) { Write(kMessage, "error"); }

        public static void LogException(Exception ex) { Write(ex, "error"); }

        private static void Write(object kMessage, string strKind)
        {
            string strText = kMessage == null ? "Null" : kMessage.ToString();
            Console.Out.WriteLine("[" + strKind + "] " + strText);
            Logged?.Invoke(strText, strKind);
        }
    }
}
