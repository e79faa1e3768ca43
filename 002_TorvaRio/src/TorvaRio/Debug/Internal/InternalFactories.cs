/*
 * Holds the process-wide logger and profiler factories that Dbg reads. Each is null until
 * registered, and each later Register call replaces the previous factory.
 */
namespace TorvaRio.Debug.Internal
{
  public static class InternalFactories
  {
    public static IProfilerDisposerFactory ProfilerDisposerFactory { get; private set; }
    public static ILoggerFactory RegisteredLoggerFactory { get; private set; }

    public static void RegisterLoggerFactory(ILoggerFactory factory)
    {
      RegisteredLoggerFactory = factory;
    }

    public static void RegisterProfilerDisposerFactory(IProfilerDisposerFactory disposer)
    {
      ProfilerDisposerFactory = disposer;
    }
  }

}
