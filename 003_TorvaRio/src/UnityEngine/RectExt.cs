namespace UnityEngine
{
public static class RectExt
{
    /// <summary>
    /// Returns a new Rect object that has width and height increased by the specified amount.
    /// Center of the Rect doesn't change.
    /// Can expand by negative value but never shrinks below 0.
    /// </summary>
    public static Rect ExpandSize(this Rect r, Vector2 amount)
    {
        float x = amount.x;
        float y = amount.y;

        // Clamps shrinking at half the width per side. Width 10 with amount -8 gives x = -5 and
        // width 0.
        if (-x * 2 > r.width)
            x = -r.width * 0.5f;
        
        if (-y * 2 > r.height)
            y = -r.height * 0.5f;

        // Each side moves by the amount, so the total size changes by twice it.
        return new Rect(r.xMin - x, r.yMin - y, r.width + x * 2, r.height + y * 2);
    }
}
}
