/*
 * Provides a lazy Zip extension and immutable tuple classes with value equality, along with a
 * static Tuple.Create factory that infers the type arguments. Each tuple compares its items one at
 * a time through ObjExts.Equals, so null items are handled. Its hash folds the item hashes
 * together with the multiplier 397.
 */
namespace System
{
  using System.Collections.Generic;
  using UnityEngine;

  public static class DOT40
  {
    /// <summary>
    /// Advances both enumerators in step and stops as soon as either runs out, so inputs of lengths
    /// 3 and 5 yield 3 results. The first sequence is always advanced first. Both enumerators are
    /// disposed when enumeration ends or is abandoned.
    /// </summary>
    public static IEnumerable<TR> Zip<T1, T2, TR>(this IEnumerable<T1> a1, IEnumerable<T2> a2, Func<T1, T2, TR> f)
    {
      using (var en1 = a1.GetEnumerator())
      using (var en2 = a2.GetEnumerator())
        while (en1.MoveNext() && en2.MoveNext())
        {
          yield return f(en1.Current, en2.Current);
        }
    }
  }

	public class Tuple
  {
    public static Tuple<T1> Create<T1>(T1 p1) { return new Tuple<T1>(p1); }
    public static Tuple<T1, T2> Create<T1, T2>(T1 p1, T2 p2) { return new Tuple<T1, T2>(p1, p2); }
    public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 p1, T2 p2, T3 p3) { return new Tuple<T1, T2, T3>(p1, p2, p3); }
    public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 p1, T2 p2, T3 p3, T4 p4) { return new Tuple<T1, T2, T3, T4>(p1, p2, p3, p4); }
    public static Tuple<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5) { return new Tuple<T1, T2, T3, T4, T5>(p1, p2, p3, p4, p5); }
  }

  // Immutable tuple class with value semantics
  public class Tuple<T1> : IEquatable<Tuple<T1>>
  {
    private readonly T1 item1;

    public T1 Item1 { get { return item1; } }
    public Tuple(T1 i1) { item1 = i1; }

    /// <summary>
    /// A null argument gives false. The object overload passes null for any other type, since the
    /// `as` cast fails.
    /// </summary>
    public bool Equals(Tuple<T1> o)
    {
      return o != null && ObjExts.Equals(Item1, o.Item1);
    }

    public override bool Equals(object o) { return Equals(o as Tuple<T1>); }
    public override int GetHashCode() { return ObjExts.GetHashCode(Item1); }
  }

  // Immutable tuple class with value semantics
  public class Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
  {
    private readonly T1 item1;
    private readonly T2 item2;

    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public Tuple(T1 i1, T2 i2) { item1 = i1; item2 = i2; }

    public bool Equals(Tuple<T1, T2> o)
    {
      return o != null
          && ObjExts.Equals(Item1, o.Item1)
          && ObjExts.Equals(Item2, o.Item2);
    }

    public override bool Equals(object o) { return Equals(o as Tuple<T1, T2>); }

    public override int GetHashCode()
    {
      // The items' order matters: hashes 2 and 5 give 2*397+5 = 799, while 5 and 2 give 2,002.
      // Null items add 0.
      return ObjExts.GetHashCode(Item1) * 397 + ObjExts.GetHashCode(Item2);
    }
  }

  // Immutable tuple class with value semantics
  public class Tuple<T1, T2, T3> : IEquatable<Tuple<T1, T2, T3>>
  {
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;

    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public T3 Item3 { get { return item3; } }
    public Tuple(T1 i1, T2 i2, T3 i3) { item1 = i1; item2 = i2; item3 = i3; }

    public bool Equals(Tuple<T1, T2, T3> o)
    {
      return o != null
          && ObjExts.Equals(Item1, o.Item1)
          && ObjExts.Equals(Item2, o.Item2)
          && ObjExts.Equals(Item3, o.Item3);
    }

    public override bool Equals(object o) { return Equals(o as Tuple<T1, T2, T3>); }

    public override int GetHashCode()
    {
      // Items hashing to 1, 2 and 3 give (397+2)*397+3 = 158406.
      return (ObjExts.GetHashCode(Item1) * 397 + ObjExts.GetHashCode(Item2)) * 397 + ObjExts.GetHashCode(Item3);
    }
  }
}
