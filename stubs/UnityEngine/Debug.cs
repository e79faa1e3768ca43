// Stand-in for the Unity engine: UnityEngine.Debug writes to the console.
using System;

namespace UnityEngine
{
  public static class Debug
  {
    /// <summary>
    /// Messages go to standard output, and warnings, errors and exceptions to standard error with a
    /// prefix, instead of Unity's log; every context argument is ignored.
    /// </summary>
    public static void Log(object message) { Console.Out.WriteLine(message); }
    public static void Log(object message, Object context) { Log(message); }
    public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
    public static void LogFormat(Object context, string format, params object[] args) { LogFormat(format, args); }
    public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
    public static void LogWarning(object message, Object context) { LogWarning(message); }
    public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
    public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
    public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    public static void LogError(object message, Object context) { LogError(message); }
    public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    public static void LogErrorFormat(Object context, string format, params object[] args) { LogErrorFormat(format, args); }
    public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    public static void LogException(Exception exception, Object context) { LogException(exception); }
  }
}
