/*
 * Adds a Zip extension that lazily pairs items from two sequences through f, stopping as soon as
 * either sequence runs out.
 */
using System;
using System.Collections.Generic;

namespace TorvaRio.DataSheets.Util {
  public static class DOT40
  {
    public static IEnumerable<TR> Zip<T1, T2, TR>(this IEnumerable<T1> a1, IEnumerable<T2> a2, Func<T1, T2, TR> f)
    {
      using (var e1 = a1.GetEnumerator()) {
        using (var e2 = a2.GetEnumerator()) {
          while (e1.MoveNext() && e2.MoveNext()) {
            yield return f(e1.Current, e2.Current);
          }
        }
      }
    }
  }
}
