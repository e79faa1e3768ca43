using System;
using System.IO;
using System.Threading;
using TorvaRio.Debug;
using Xunit;

namespace SelviTor.Tests.TorvaRioUnity
{
  public class DbgUnityTests
  {
    // The factory takes the thread of the first GetLogger as the main thread for the whole run,
    // so every logger of this class is made in this one test.
    [Fact]
    public void OtherThreadsAreQueuedAndWrittenFirstOnTheMainThread()
    {
      DbgUnity.InitUnityProfiler();
      DbgUnity.InitUnityLogger();
      var log = Dbg.GetLogger("net");
      var output = new StringWriter();
      var errors = new StringWriter();
      var (oldOut, oldErr) = (Console.Out, Console.Error);
      Console.SetOut(output);
      Console.SetError(errors);
      try
      {
        Run(new Thread(() => log.Warning("slow reply")) { Name = "worker" });
        Run(new Thread(() => log.Debug("unnamed")));
        Run(new Thread(() => log.ErrorImpl(new InvalidOperationException("lost"))));
        Assert.Equal("", output.ToString() + errors.ToString());

        log.Info("frame");
      }
      finally
      {
        Console.SetOut(oldOut);
        Console.SetError(oldErr);
      }
      var err = errors.ToString();
      Assert.Contains("Warning: [net(worker)] slow reply", err);
      // An exception from an unnamed thread has no thread part; a message gets its hash code.
      Assert.Contains("Error: [net] System.InvalidOperationException: lost", err);
      Assert.Contains("[net(<thread", output.ToString());
      // The queued messages come before the main thread's own.
      Assert.True(output.ToString().IndexOf("unnamed") < output.ToString().IndexOf("[net] frame"));
    }

    static void Run(Thread thread)
    {
      thread.Start();
      thread.Join();
    }

    [Fact]
    public void UnityProfilerGivesDisposableScopes()
    {
      DbgUnity.InitUnityProfiler();
      using (var scope = Dbg.Profile("frame"))
        Assert.NotNull(scope);
    }
  }
}
