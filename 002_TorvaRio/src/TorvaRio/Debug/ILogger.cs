/*
 * Logging by level; ErrorImpl takes an exception instead of a message text.
 */
using System;

namespace TorvaRio.Debug
{
  public interface ILogger
  {
    void Info(string message);
    void Debug(string message);
    void Warning(string message);
    void Error(string message);
    void ErrorImpl(Exception exception);
  }
}
