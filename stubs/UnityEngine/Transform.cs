// Stand-in for the Unity engine: Transform, a node of the object hierarchy with a local
// translation, rotation and scale; world values go through the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    [NonSerialized] internal Transform m_Parent;
    [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();

    private Vector3 m_LocalPosition = Vector3.zero;
    private Quaternion m_LocalRotation = Quaternion.identity;
    private Vector3 m_LocalScale = Vector3.one;

    // Hierarchy

    public Transform parent
    {
      get { return m_Parent; }
      set { SetParent(value); }
    }

    public void SetParent(Transform parent)
    {
      SetParent(parent, true);
    }

    /// <summary>
    /// Moves this transform under parent (null: to the root), last among its children. With
    /// worldPositionStays the world position, rotation and scale are kept, else the local values.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays)
    {
      if (parent == m_Parent) return;
      Vector3 worldPosition = position, worldScale = lossyScale;
      Quaternion worldRotation = rotation;
      var oldParent = m_Parent;
      Runtime.ChangeHierarchy(this, () =>
      {
        if (m_Parent != null) m_Parent.m_Children.Remove(this);
        m_Parent = parent;
        if (parent != null)
        {
          parent.m_Children.Add(this);
          if (parent.gameObject.m_IsAsset) Runtime.MarkAsset(gameObject);
        }
        if (worldPositionStays)
        {
          var parentScale = parent != null ? parent.lossyScale : Vector3.one;
          localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
          localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * worldRotation : worldRotation;
          position = worldPosition;
        }
      });
      if (oldParent != null) Runtime.ChildrenChanged(oldParent);
      if (parent != null) Runtime.ChildrenChanged(parent);
    }

    private static float Divide(float a, float b)
    {
      return b == 0f ? a : a / b;
    }

    public int childCount { get { return m_Children.Count; } }

    public Transform GetChild(int index)
    {
      return m_Children[index];
    }

    /// <summary>The child of that name; a name with '/' walks down a path of children.</summary>
    public Transform Find(string name)
    {
      Transform current = this;
      foreach (var part in name.Split('/'))
      {
        Transform next = null;
        foreach (var child in current.m_Children)
        {
          if (child.name == part)
          {
            next = child;
            break;
          }
        }
        if (next == null) return null;
        current = next;
      }
      return current;
    }

    /// <summary>Old name of Find.</summary>
    public Transform FindChild(string name)
    {
      return Find(name);
    }

    public Transform root
    {
      get
      {
        var t = this;
        while (t.m_Parent != null) t = t.m_Parent;
        return t;
      }
    }

    private List<Transform> Siblings
    {
      get { return m_Parent != null ? m_Parent.m_Children : Runtime.Roots(); }
    }

    public int GetSiblingIndex()
    {
      return Siblings.IndexOf(this);
    }

    public void SetSiblingIndex(int index)
    {
      if (m_Parent == null) return;
      var siblings = m_Parent.m_Children;
      siblings.Remove(this);
      siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
      Runtime.ChildrenChanged(m_Parent);
    }

    public void SetAsLastSibling()
    {
      SetSiblingIndex(int.MaxValue);
    }

    /// <summary>Moves every child to the root, keeping its world position.</summary>
    public void DetachChildren()
    {
      foreach (var child in m_Children.ToArray())
        child.SetParent(null);
    }

    /// <summary>Enumerates the children by index, as they are at each step.</summary>
    public IEnumerator GetEnumerator()
    {
      for (int i = 0; i < m_Children.Count; i++)
        yield return m_Children[i];
    }

    // Local values

    public virtual Vector3 localPosition
    {
      get { return m_LocalPosition; }
      set { m_LocalPosition = value; }
    }

    public Quaternion localRotation
    {
      get { return m_LocalRotation; }
      set { m_LocalRotation = value; }
    }

    public Vector3 localScale
    {
      get { return m_LocalScale; }
      set { m_LocalScale = value; }
    }

    public Vector3 localEulerAngles
    {
      get { return m_LocalRotation.eulerAngles; }
      set { m_LocalRotation = Quaternion.Euler(value); }
    }

    // World values

    public Vector3 position
    {
      get { return m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition; }
      set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
    }

    public Quaternion rotation
    {
      get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
      set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
    }

    public Vector3 eulerAngles
    {
      get { return rotation.eulerAngles; }
      set { rotation = Quaternion.Euler(value); }
    }

    /// <summary>The product of the scales up the chain (exact without rotated, non-uniform parents).</summary>
    internal Vector3 lossyScale
    {
      get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; }
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } }

    /// <summary>From this transform's space to world space: scale, rotate, translate, then the parent's.</summary>
    public Vector3 TransformPoint(Vector3 point)
    {
      var p = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
      return m_Parent != null ? m_Parent.TransformPoint(p) : p;
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
      var p = m_Parent != null ? m_Parent.InverseTransformPoint(point) : point;
      p = Quaternion.Inverse(m_LocalRotation) * (p - localPosition);
      return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
    }

    /// <summary>Rotates by Euler angles (degrees) about the local axes.</summary>
    public void Rotate(Vector3 eulers)
    {
      m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
    }

    /// <summary>Points forward at the world position, with the world's up as up.</summary>
    public void LookAt(Vector3 worldPosition)
    {
      rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
    }
  }
}
