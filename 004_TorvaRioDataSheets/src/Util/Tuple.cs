/*
 * Immutable tuples of one to five items with value equality, plus a non-generic Tuple class whose
 * Create overloads infer the type arguments. Items are fixed at construction and exposed
 * read-only. Equality compares items pairwise through ObjExts.Equals, so null items compare equal
 * to each other. Hashing combines item hashes through ObjExts.GetHashCode, which maps null to 0.
 * Because Equals and GetHashCode are overridden together, these tuples can serve as dictionary or
 * set keys.
 */
using System;

namespace TorvaRio.DataSheets.Util {
  /// <summary>
  /// Create only forwards to the matching constructor; for example Tuple.Create(1, "a") yields a
  /// Tuple&lt;int, string&gt; without spelling out the type arguments.
  /// </summary>
  public class Tuple
  {
    public static Tuple<T1> Create<T1>(T1 p1)
    {
      return new Tuple<T1>(p1);
    }

    public static Tuple<T1, T2> Create<T1, T2>(T1 p1, T2 p2)
    {
      return new Tuple<T1, T2>(p1, p2);
    }

    public static Tuple<T1, T2, T3> Create<T1, T2, T3>(T1 p1, T2 p2, T3 p3)
    {
      return new Tuple<T1, T2, T3>(p1, p2, p3);
    }

    public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 p1, T2 p2, T3 p3, T4 p4)
    {
      return new Tuple<T1, T2, T3, T4>(p1, p2, p3, p4);
    }

    public static Tuple<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5)
    {
      return new Tuple<T1, T2, T3, T4, T5>(p1, p2, p3, p4, p5);
    }
  }

  public class Tuple<T1> : IEquatable<Tuple<T1>>
  {
    private readonly T1 item1;
    public T1 Item1 { get { return item1; } }
    public Tuple(T1 i1)
    {
      this.item1 = i1;
    }

    /// <summary>
    /// A null argument gives false; otherwise the single item decides.
    /// </summary>
    public bool Equals(Tuple<T1> o) =>
      (o != null) &&
      (ObjExts.Equals(Item1, o.Item1));

    /// <summary>
    /// The as cast turns any object that is not a Tuple&lt;T1&gt;, including a tuple with other
    /// type arguments, into null, so the result is false.
    /// </summary>
    public override bool Equals(object o) => this.Equals(o as Tuple<T1>);

    public override int GetHashCode() => ObjExts.GetHashCode(this.Item1);
  }

  public class Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
  {
    private readonly T1 item1;
    private readonly T2 item2;
    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public Tuple(T1 i1, T2 i2)
    {
      this.item1 = i1;
      this.item2 = i2;
    }
    /// <summary>
    /// Short-circuits, so Item2 is compared only when Item1 already matches.
    /// </summary>
    public bool Equals(Tuple<T1, T2> o) =>
      (o != null) &&
      (ObjExts.Equals(Item1, o.Item1)) &&
      (ObjExts.Equals(Item2, o.Item2));
    public override bool Equals(object o) => this.Equals(o as Tuple<T1, T2>);
    /// <summary>
    /// Multiplying the first hash by 397 before adding makes order count: with item hashes 1 and 2,
    /// (1, 2) gives 399 while (2, 1) gives 795; in an unchecked context large values wrap around
    /// instead of throwing.
    /// </summary>
    public override int GetHashCode() => ObjExts.GetHashCode(this.Item1) * 397 + ObjExts.GetHashCode(this.Item2);
  }
  public class Tuple<T1, T2, T3> : IEquatable<Tuple<T1, T2, T3>>
  {
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;
    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public T3 Item3 { get { return item3; } }
    public Tuple(T1 i1, T2 i2, T3 i3)
    {
      this.item1 = i1;
      this.item2 = i2;
      this.item3 = i3;
    }
    public bool Equals(Tuple<T1, T2, T3> o) =>
      (o != null) &&
      (ObjExts.Equals(Item1, o.Item1)) &&
      (ObjExts.Equals(Item2, o.Item2)) &&
      (ObjExts.Equals(Item3, o.Item3));
    public override bool Equals(object o) => this.Equals(o as Tuple<T1, T2, T3>);
    /// <summary>
    /// Each further item multiplies the running hash by 397 again: item hashes 1, 2, 3 give
    /// (1*397+2)*397+3 = 158406.
    /// </summary>
    public override int GetHashCode() => (ObjExts.GetHashCode(this.Item1) * 397 + ObjExts.GetHashCode(this.Item2)) * 397 + ObjExts.GetHashCode(this.Item3);
  }
  public class Tuple<T1, T2, T3, T4> : IEquatable<Tuple<T1, T2, T3, T4>>
  {
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;
    private readonly T4 item4;
    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public T3 Item3 { get { return item3; } }
    public T4 Item4 { get { return item4; } }
    public Tuple(T1 i1, T2 i2, T3 i3, T4 i4)
    {
      this.item1 = i1;
      this.item2 = i2;
      this.item3 = i3;
      this.item4 = i4;
    }
    public bool Equals(Tuple<T1, T2, T3, T4> o) =>
      (o != null) &&
      (ObjExts.Equals(Item1, o.Item1)) &&
      (ObjExts.Equals(Item2, o.Item2)) &&
      (ObjExts.Equals(Item3, o.Item3)) &&
      (ObjExts.Equals(Item4, o.Item4));
    public override bool Equals(object o) => this.Equals(o as Tuple<T1, T2, T3, T4>);
    public override int GetHashCode() => ((ObjExts.GetHashCode(this.Item1) * 397 + ObjExts.GetHashCode(this.Item2)) * 397 + ObjExts.GetHashCode(this.Item3)) * 397 + ObjExts.GetHashCode(this.Item4);
  }

  public class Tuple<T1, T2, T3, T4, T5> : IEquatable<Tuple<T1, T2, T3, T4, T5>>
  {
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;
    private readonly T4 item4;
    private readonly T5 item5;
    public T1 Item1 { get { return item1; } }
    public T2 Item2 { get { return item2; } }
    public T3 Item3 { get { return item3; } }
    public T4 Item4 { get { return item4; } }
    public T5 Item5 { get { return item5; } }
    public Tuple(T1 i1, T2 i2, T3 i3, T4 i4, T5 i5)
    {
      this.item1 = i1;
      this.item2 = i2;
      this.item3 = i3;
      this.item4 = i4;
      this.item5 = i5;
    }
    public bool Equals(Tuple<T1, T2, T3, T4, T5> o) =>
      (o != null) &&
      (ObjExts.Equals(Item1, o.Item1)) &&
      (ObjExts.Equals(Item2, o.Item2)) &&
      (ObjExts.Equals(Item3, o.Item3)) &&
      (ObjExts.Equals(Item4, o.Item4)) &&
      (ObjExts.Equals(Item5, o.Item5));
    public override bool Equals(object o) => this.Equals(o as Tuple<T1, T2, T3, T4, T5>);
    public override int GetHashCode() =>
      ((ObjExts.GetHashCode(this.Item1) * 397 + ObjExts.GetHashCode(this.Item2)) * 397 + ObjExts.GetHashCode(this.Item3)) * 397 + ObjExts.GetHashCode(this.Item4) * 397 + ObjExts.GetHashCode(this.Item5);
  }
}
