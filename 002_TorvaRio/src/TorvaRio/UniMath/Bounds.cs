/*
 * A floating-point axis-aligned box stored as min and max corners and built from a center and
 * size, with inclusive containment and overlap tests and a 2D projection.
 */
using UnityEngine;

namespace TorvaRio.UniMath
{
  public struct Bounds
  {
    public Bounds(Vector3 center, Vector3 size)
    {
      // Center (1,1,1) with size (2,4,2) gives min (0,-1,0) and max (2,3,2).
      m_min = center - size * 0.5f;
      m_max = m_min + size;
    }
    
    public Vector3 max { get { return m_max; }}
    public Vector3 min { get { return m_min; }}
    public Vector3 size { get { return m_max - m_min; }}
    public Vector3 center { get { return (m_min + m_max) * 0.5f; }}
    public Vector3 extents { get { return (m_max - m_min) * 0.5f; }}
      
    public bool Intersects(Bounds bounds)
    {
      // Both faces are inclusive, so a zero-thickness box at another's min or max counts as
      // touching.
      return
        m_min.x <= bounds.m_max.x &&
        m_max.x >= bounds.m_min.x &&
        m_min.y <= bounds.m_max.y &&
        m_max.y >= bounds.m_min.y &&
        m_min.z <= bounds.m_max.z &&
        m_max.z >= bounds.m_min.z;
    }

    public bool Contains(Vector3 point)
    {
      // Points lying on any face count as inside.
      return
        m_min.x <= point.x &&
        m_max.x >= point.x &&
        m_min.y <= point.y &&
        m_max.y >= point.y &&
        m_min.z <= point.z &&
        m_max.z >= point.z;
    }

    public Rect ToRect()
    {
      // Drops z and returns x, y, width and height taken from the xy extent.
      return new Rect(m_min.x, m_min.y, m_max.x - m_min.x, m_max.y - m_min.y);
    }
    
    Vector3 m_min;
    Vector3 m_max;
  }
}
