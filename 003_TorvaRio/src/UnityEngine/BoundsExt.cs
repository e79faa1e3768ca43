namespace UnityEngine
{
public static class BoundsExt
{
    /// <summary>
    /// Lower bounds are inclusive but upper bounds are strict, so a box whose max equals another's
    /// max on any axis does not fit.
    /// </summary>
    public static bool FitsIn(this Bounds b, Bounds another)
    {
        return b.min.x >= another.min.x  &&  b.max.x < another.max.x  &&
               b.min.y >= another.min.y  &&  b.max.y < another.max.y  &&
               b.min.z >= another.min.z  &&  b.max.z < another.max.z;
    }
    
    /// <summary>
    /// Returns a new Bounds object that has size increased by the specified amount in each axis.
    /// Center of the Bounds doesn't change.
    /// </summary>
    public static Bounds ExpandSize(this Bounds b, Vector3 amount)
    {
        return new Bounds(b.center, b.size + amount);
    }
    
    /// <summary>
    /// Projects onto the XY plane, dropping z; x and y become the rect's origin and size.
    /// </summary>
    public static Rect ToRectXY(this Bounds b)
    {
        return new Rect(b.center.x - b.size.x * 0.5f, b.center.y - b.size.y * 0.5f, b.size.x, b.size.y);
    }
    
    /// <summary>
    /// Drops y; the bounds' z becomes the rect's y coordinate.
    /// </summary>
    public static Rect ToRectXZ(this Bounds b)
    {
        return new Rect(b.center.x - b.size.x * 0.5f, b.center.z - b.size.z * 0.5f, b.size.x, b.size.z);
    }
    
    /// <summary>
    /// Drops x; the bounds' y maps to rect x and z maps to rect y.
    /// </summary>
    public static Rect ToRectYZ(this Bounds b)
    {
        return new Rect(b.center.y - b.size.y * 0.5f, b.center.z - b.size.z * 0.5f, b.size.y, b.size.z);
    }
}
}
