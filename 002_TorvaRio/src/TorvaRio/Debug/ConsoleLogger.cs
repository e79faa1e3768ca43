using System;

namespace TorvaRio.Debug
{
  /// <summary>
  /// Writes each message to the console as "[LEVEL name] message"; warnings and errors go to
  /// standard error.
  /// </summary>
  internal class ConsoleLogger : ILogger
  {
    readonly string name;

    public ConsoleLogger(string name)
    {
      this.name = name;
    }

    public void Info(string message) { Console.Out.WriteLine($"[INFO {name}] {message}"); }
    public void Debug(string message) { Console.Out.WriteLine($"[DEBUG {name}] {message}"); }
    public void Warning(string message) { Console.Error.WriteLine($"[WARN {name}] {message}"); }
    public void Error(string message) { Console.Error.WriteLine($"[ERROR {name}] {message}"); }
    public void ErrorImpl(Exception exception) { Console.Error.WriteLine($"[ERROR {name}] {exception}"); }
  }
}
