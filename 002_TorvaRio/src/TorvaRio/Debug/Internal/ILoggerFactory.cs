namespace TorvaRio.Debug.Internal
{
  /// <summary>
  /// Returns object, so Dbg.GetLogger casts the result to ILogger.
  /// </summary>
  public interface ILoggerFactory
  {
    object CreateLogger(string name);
  }

  /// <summary>
  /// Returns object, so Dbg.Profile casts the result to IDisposable.
  /// </summary>
  public interface IProfilerDisposerFactory
  {
    object GetDisposer(string name);
  }
}
