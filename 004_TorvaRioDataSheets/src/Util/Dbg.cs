/*
 * Assert throws DataSheetsAssertionFailureException carrying the message when the condition is
 * false.
 */
namespace TorvaRio.DataSheets.Util {
  class Dbg
  {
    public static void Assert(bool condition, string message)
    {
      if (!condition) {
        throw new DataSheetsAssertionFailureException(message);
      }
    }
  }
}
