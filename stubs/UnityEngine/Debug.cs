// Stand-in for UnityEngine.Debug (Unity engine): writes to the console, errors and exceptions to stderr.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Plays as a release player.
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            // A null message prints an empty line here, while Unity logs the text Null.
            Console.Out.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void AssertFormat(bool condition, string format, params object[] args)
        {
            if (!condition)
            {
                Console.Error.WriteLine("Assertion failed: " + string.Format(format, args));
            }
        }
    }
}
