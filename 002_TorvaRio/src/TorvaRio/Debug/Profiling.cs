/*
 * Profiler factory whose disposers ignore their name and do nothing when disposed.
 */
using System;

namespace TorvaRio.Debug
{
  class ProfilerDisposer : IDisposable
  {
    public ProfilerDisposer(string name)
    {
    }

    public void Dispose()
    {
    }
  }

  class CruProfilerDisposerFactory : Internal.IProfilerDisposerFactory
  {
    public object GetDisposer(string name)
    {
      return new ProfilerDisposer(name);
    }
  }
}
