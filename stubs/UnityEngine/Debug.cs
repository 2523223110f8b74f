// Stand-in for Unity's Debug (engine not available here): the log goes to the console.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }

        // The stack trace without the reflection frames through which the player called the script.
        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + Regex.Replace(exception.ToString(), @"\n\s*at (System\.Reflection\.|InvokeStub_)[^\n]*", ""));
        }
    }
}
