/*
 * Sends log messages to the Unity console directly on the main thread and queues them when they
 * come from any other thread. The factory takes whichever thread first creates a logger as the
 * main thread and gives that thread to every logger it makes. Queued messages sit in one static
 * store keyed by logger name. They are printed when a logger next logs on the main thread, or when
 * DumpAsyncMessages is called.
 */
using System.Collections.Generic;
using System.Threading;
using TorvaRio.Debug.Internal;

namespace TorvaRio.Debug
{
internal class UnityLoggerFactory : ILoggerFactory
{
	/// <summary>
	/// Set by the first CreateLogger call and shared by every later logger; a later call from any
	/// other thread trips the assert.
	/// </summary>
	private static Thread MainThread;
	
	public object CreateLogger(string name)
    {
        // Gettting logger from different threads lead to race condition and is not tested.
		Dbg.Assert(MainThread == null || Thread.CurrentThread == MainThread,
			$"{nameof(Dbg)}.{nameof(Dbg.GetLogger)} is called from conflicting threads. You should call {nameof(Dbg)}.{nameof(Dbg.GetLogger)} only from Unity main thread.");
		if (MainThread == null)
		{
			MainThread = Thread.CurrentThread;
		}
		return new UnityLogger(name, MainThread);
	}
}

internal class UnityLogger : ILogger
{
	private string	name = "";
	private Thread	mainThread;

    internal enum LogLevel
    {
        DEBUG, INFO, WARN, ERROR
    }
	
    /// <summary>
    /// Messages from non-main threads, grouped by logger name and kept in insertion order within
    /// each logger; guarded by locking the dictionary itself.
    /// </summary>
    private static Dictionary<string, List<System.Tuple<LogLevel, string>>> logStorage =
        new Dictionary<string, List<System.Tuple<LogLevel, string>>>();

	public static int FrameCount = 0;
	
	public UnityLogger(string name, Thread mainThread)
	{
		this.name = name;
		this.mainThread = mainThread;
	}
	
	public void Info(string message)
	{ Log(Thread.CurrentThread, LogLevel.INFO, "Logger.Info", name, message); }
	
	public void Debug(string message)
	{ Log(Thread.CurrentThread, LogLevel.DEBUG, "Logger.Debug", name, message); }
	
	public void Warning(string message)
	{ Log(Thread.CurrentThread, LogLevel.WARN, "Logger.Warning", name, message); }
	
	public void Error(string message)
	{ Log(Thread.CurrentThread, LogLevel.ERROR, "Logger.Error", name, message); }
	
	public void ErrorImpl(System.Exception exception)
	{
		Thread thread = Thread.CurrentThread;
		if (thread == mainThread)
		{
			DumpAsyncMessages();
			using (Dbg.Profile("Logger.Debug")) {
				UnityEngine.Debug.LogException(exception);
			}
		}
		else
		{
			RegisterAsyncLogMessage(LogLevel.ERROR, name, FormatMessage(name, exception.ToString(), thread.Name));
		}
	}
	
	private void Log(Thread thread, LogLevel logLevel, string profileName, string name, string message)
	{
		if (thread == mainThread)
		{
			// Flushing first puts queued background messages ahead of this message in the console.
			DumpAsyncMessages();
			using (Dbg.Profile(profileName)) {
				switch (logLevel)
				{
                    case LogLevel.INFO: UnityEngine.Debug.Log(FormatMessage(name, message, null)); break;
					case LogLevel.DEBUG: UnityEngine.Debug.Log(FormatMessage(name, message, null)); break;
					case LogLevel.WARN: UnityEngine.Debug.LogWarning(FormatMessage(name, message, null)); break;
					case LogLevel.ERROR: UnityEngine.Debug.LogError(FormatMessage(name, message, null)); break;
				}
			}
		}
		else
		{
			// An unnamed thread is tagged by its hash code, e.g. "<thread42>"; off the main thread
			// the message is queued rather than written to the console.
			RegisterAsyncLogMessage(logLevel, name, FormatMessage(name, message, thread.Name ?? "<thread" + thread.GetHashCode() + ">"));
		}
	}
	
	public static void DumpAsyncMessages()
	{
		lock (logStorage)
		{
			foreach (var logItem in logStorage.Values)
			{
				foreach (var message in logItem)
				{
					switch (message.Item1)
					{
						case LogLevel.ERROR: UnityEngine.Debug.LogError(message.Item2); break;
						case LogLevel.WARN: UnityEngine.Debug.LogWarning(message.Item2); break;
						case LogLevel.DEBUG: UnityEngine.Debug.Log(message.Item2); break;
						case LogLevel.INFO: UnityEngine.Debug.Log(message.Item2); break;
					}
				}
			}
			// Enqueuing threads wait on the same lock, so no message added while the dump runs is
			// lost by this Clear.
			logStorage.Clear();
		}
	}
	
	private static void RegisterAsyncLogMessage(LogLevel logLevel, string loggerName, string message)
	{
		lock (logStorage)
		{
			if (!logStorage.ContainsKey(loggerName))
			{
				logStorage.Add(loggerName, new List<System.Tuple<LogLevel, string>>());
			}
            // Each queued entry stores the stack trace taken when it was queued, followed by a
            // separator, because the console write happens later on the main thread.
            logStorage[loggerName].Add(new System.Tuple<LogLevel, string>(logLevel, message + "\n" + FormatStackTrace(System.Environment.StackTrace) + "\n\n---\n\n"));
		}
	}
	
	/// <summary>
	/// E.g. logger "Net" and message "hi" give "[Net(Worker)] hi" for thread "Worker", and "[Net]
	/// hi" for a null thread.
	/// </summary>
	private static string FormatMessage(string loggerName, string message, string thread)
	{
		if (thread != null)
			return string.Format("[{1}({3})] {2}", FrameCount, loggerName, message, thread);
		else
			return string.Format("[{1}] {2}", FrameCount, loggerName, message);
	}
	
	private static string FormatStackTrace(string trace)
	{
		string[] splitted = trace.Split(new char[] { '\n' });
		string result = "";
		for (int i = 4; i < splitted.Length; i++)
		{
			result += splitted[i] + '\n';
		}
		return result;
	}
}
}
