/*
 * Creates one ConsoleLogger per requested name, and is registered by Dbg.InitConsoleOutputLogger.
 */
using UnityEngine;

namespace TorvaRio.Debug
{
  internal class ConsoleLoggerFactory : Internal.ILoggerFactory
  {
    public object CreateLogger(string name)
    {
      return new ConsoleLogger(name);
    }
  }
}
