/*
 * Null-tolerant equality and hashing for generic items, used by the tuples.
 */
namespace System
{
  public static class ObjExts
  {

    public static bool Equals<T>(T o1, T o2)
    {
      // The default(T) != null test holds only for value types, which cannot be null.
      return default(T) != null ? (o1.Equals(o2)) : System.Object.Equals(o1, o2);
    }

    public static int GetHashCode<T>(T o)
    {
      return o != null ? o.GetHashCode() : 0;
    }
  }
}
