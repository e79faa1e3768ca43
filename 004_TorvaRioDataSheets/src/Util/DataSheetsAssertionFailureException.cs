/*
 * Exception type raised by Dbg.Assert when a checked condition is false.
 */
using System;

namespace TorvaRio.DataSheets.Util {
  public class DataSheetsAssertionFailureException : System.Exception
  {
    public DataSheetsAssertionFailureException(string message)
      : base(message)
    {
    }
  }
}
