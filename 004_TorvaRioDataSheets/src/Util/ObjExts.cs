/*
 * Null-tolerant equality and hashing for generic values, used by the Tuple classes.
 */
namespace TorvaRio.DataSheets.Util {
  public static class ObjExts
  {
    /// <summary>
    /// A non-null boxed default(T) marks a non-nullable value type, whose values cannot be null;
    /// otherwise two nulls are equal and a null o1 is unequal to anything else.
    /// </summary>
    public static bool Equals<T>(T o1, T o2) =>
      (object)default(T) != null
        ? o1.Equals(o2)
        : ((object)o1 == (object)o2 || (o1 != null && o1.Equals(o2)));

    public static int GetHashCode<T>(T o) => (object)o == null ? 0 : o.GetHashCode();
  }
}
