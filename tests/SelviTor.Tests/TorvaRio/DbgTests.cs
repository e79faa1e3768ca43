/*
 * Checks Dbg's assertion, its console logger and its internal profiler. Console.Out is restored in
 * finally, so a failing log call cannot leave later tests writing into the buffer.
 */
using System;
using System.IO;
using TorvaRio.Debug;
using Xunit;

namespace SelviTor.Tests.TorvaRio
{
  public class DbgTests
  {
    [Fact]
    public void AssertThrowsOnlyOnFalse()
    {
      Dbg.Assert(true, "fine");
      var e = Assert.Throws<AssertionFailureException>(() => Dbg.Assert(false, "broken"));
      Assert.Equal("broken", e.Message);
    }

    [Fact]
    public void ConsoleLoggerWritesThroughRegisteredFactory()
    {
      Dbg.InitConsoleOutputLogger();
      var output = new StringWriter();
      var old = Console.Out;
      Console.SetOut(output);
      try
      {
        Dbg.GetLogger("combat").Info("hit for 5");
      }
      finally
      {
        Console.SetOut(old);
      }
      Assert.Contains("combat", output.ToString());
      Assert.Contains("hit for 5", output.ToString());

      Dbg.InitInternalProfiler();
      // The empty profile scope only has to open and dispose without throwing.
      using (Dbg.Profile("scope")) { }
    }
  }
}
