// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object, with Unity's
// null (a destroyed object equals null), Instantiate, Destroy and the scene searches.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  public class Object
  {
    [NonSerialized] private string m_Name;
    [NonSerialized] internal bool m_Destroyed;

    public string name
    {
      get { return GetName(); }
      set { SetName(value); }
    }

    internal virtual string GetName() { return m_Name; }
    internal virtual void SetName(string value) { m_Name = value; }

    public HideFlags hideFlags { get; set; }

    // Unity's null: a destroyed object compares equal to null and converts to false.
    private static bool IsNull(Object o)
    {
      return ReferenceEquals(o, null) || o.m_Destroyed;
    }

    public static bool operator ==(Object a, Object b)
    {
      bool aNull = IsNull(a), bNull = IsNull(b);
      if (aNull || bNull)
        return aNull && bNull;
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b)
    {
      return !(a == b);
    }

    public static implicit operator bool(Object o)
    {
      return !IsNull(o);
    }

    public override bool Equals(object other)
    {
      if (other != null && !(other is Object))
        return false;
      return this == (Object)other;
    }

    public override int GetHashCode()
    {
      return RuntimeHelpers.GetHashCode(this);
    }

    public override string ToString()
    {
      return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
    }

    /// <summary>
    /// Clones a GameObject with its children and components (a component: its GameObject, and
    /// returns the clone's matching component). Serialised fields are copied; references to
    /// objects inside the cloned hierarchy point at their clones. The clone is a root object with
    /// the original's local position, rotation and scale; its active parts get Awake and OnEnable.
    /// </summary>
    public static Object Instantiate(Object original)
    {
      return Cloner.Clone(original);
    }

    public static T Instantiate<T>(T original) where T : Object
    {
      return (T)Cloner.Clone(original);
    }

    /// <summary>Destroys the object at the end of the current frame step, or after t seconds.</summary>
    public static void Destroy(Object obj)
    {
      Destroy(obj, 0f);
    }

    public static void Destroy(Object obj, float t)
    {
      if (IsNull(obj)) return;
      Runtime.ScheduleDestroy(obj, t);
    }

    public static void DestroyImmediate(Object obj)
    {
      if (IsNull(obj)) return;
      Runtime.DestroyNow(obj);
    }

    /// <summary>The object's root survives SceneManager.LoadScene.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
      if (go != null)
        go.transform.root.gameObject.m_DontDestroyOnLoad = true;
    }

    /// <summary>The first component of type T on an active object of the scene, or null.</summary>
    public static T FindObjectOfType<T>() where T : Object
    {
      foreach (var c in Runtime.FindComponents(typeof(T)))
        return (T)(Object)c;
      return null;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
      var result = new List<T>();
      foreach (var c in Runtime.FindComponents(typeof(T)))
        result.Add((T)(Object)c);
      return result.ToArray();
    }
  }

  /// <summary>A data asset (not in the scene).</summary>
  public class ScriptableObject : Object
  {
  }
}
