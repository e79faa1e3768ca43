/*
 * Supplies profiler disposers for named scopes; each disposer ignores its name and does nothing
 * when disposed.
 */
using System;
using TorvaRio.Debug.Internal;

namespace TorvaRio.Debug
{
internal class UnityProfilerDisposerFactory : IProfilerDisposerFactory
{
	public object GetDisposer(string name)
	{
        return new UnityProfilerDisposer(name);
	}
}

internal class UnityProfilerDisposer : IDisposable
{
	public UnityProfilerDisposer(string name)
	{
	}
	
	public void Dispose()
	{
	}
}
}
