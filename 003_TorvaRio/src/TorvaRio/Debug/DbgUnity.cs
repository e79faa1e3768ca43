/*
 * Hooks Unity-backed implementations into the debug layer, one call registering the logger factory
 * and the other the profiler factory.
 */
using TorvaRio.Debug.Internal;

namespace TorvaRio.Debug
{
public static class DbgUnity
{
	public static void InitUnityLogger()
	{
		InternalFactories.RegisterLoggerFactory(new UnityLoggerFactory());
	}
	
	public static void InitUnityProfiler()
	{
		InternalFactories.RegisterProfilerDisposerFactory(new UnityProfilerDisposerFactory());
	}
}
}
