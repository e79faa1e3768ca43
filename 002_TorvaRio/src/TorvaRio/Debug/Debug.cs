/*
 * Assertion helpers that throw AssertionFailureException when a condition fails, plus entry points
 * to the logger and profiler factories stored in InternalFactories. InitConsoleOutputLogger must
 * run before GetLogger, which asserts that a factory is registered. InitInternalProfiler must run
 * before Profile, which uses the factory without checking it.
 */
using System;
using TorvaRio.Debug.Internal;

namespace TorvaRio.Debug
{
  public class AssertionFailureException : Exception
	{
		public AssertionFailureException() : base("Assertion failure in Rallevan") {}
		public AssertionFailureException(string message) : base(message) {}
	}

  public static class Dbg
  {
	    public static void Assert(bool condition)
	    {
		    if (!condition)
		    {
			    throw new AssertionFailureException();
		    }
	    }

	    public static void Assert(bool condition, string message)
	    {
		    if (!condition)
		    {
			    throw new AssertionFailureException(message);
		    }
	    }

      public static ILogger GetLogger(string name)
      {
        Assert(InternalFactories.RegisteredLoggerFactory != null, "You must initialize the logger first before requesting a logger.");
        // The factory returns object, so a non-ILogger result throws InvalidCastException here.
        return (ILogger)InternalFactories.RegisteredLoggerFactory.CreateLogger(name);
      }

      public static void InitConsoleOutputLogger()
      {
        InternalFactories.RegisterLoggerFactory(new ConsoleLoggerFactory());
      }

      public static IDisposable Profile(string name)
      {
        // Meant for a using block. The disposer from CruProfilerDisposerFactory does nothing on
        // Dispose.
        return (IDisposable) InternalFactories.ProfilerDisposerFactory.GetDisposer(name);
      }

      public static void InitInternalProfiler()
      {
        InternalFactories.RegisterProfilerDisposerFactory(new CruProfilerDisposerFactory());
      }
  }
}
