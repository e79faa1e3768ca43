// Stand-in for the Unity engine: GameObject, a named, activatable holder of components whose first
// component is its Transform (or RectTransform).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  public sealed class GameObject : Object
  {
    [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
    [NonSerialized] internal bool m_ActiveSelf = true;
    [NonSerialized] internal bool m_IsAsset;
    [NonSerialized] internal bool m_DontDestroyOnLoad;

    public GameObject(string name) : this(name, false)
    {
    }

    public GameObject(string name, params Type[] components) : this(name, ContainsRectTransform(components))
    {
      foreach (var type in components)
        if (type != typeof(Transform) && type != typeof(RectTransform))
          AddComponent(type);
    }

    internal GameObject(string name, bool rectTransform)
    {
      this.name = name;
      Transform t = rectTransform ? new RectTransform() : new Transform();
      t.m_GameObject = this;
      m_Components.Add(t);
      Runtime.Register(this);
    }

    private static bool ContainsRectTransform(Type[] components)
    {
      return Array.IndexOf(components, typeof(RectTransform)) >= 0;
    }

    public Transform transform { get { return (Transform)m_Components[0]; } }

    public GameObject gameObject { get { return this; } }

    /// <summary>
    /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for other
    /// values.
    /// </summary>
    public int layer { get; set; }

    public bool activeSelf { get { return m_ActiveSelf; } }

    public bool activeInHierarchy
    {
      get
      {
        var parent = transform.parent;
        return m_ActiveSelf && (parent == null || parent.gameObject.activeInHierarchy);
      }
    }

    /// <summary>Activating sends Awake (the first time) and OnEnable down the hierarchy, deactivating OnDisable.</summary>
    public void SetActive(bool value)
    {
      if (m_ActiveSelf == value) return;
      Runtime.ChangeHierarchy(transform, () => m_ActiveSelf = value);
    }

    public T AddComponent<T>() where T : Component
    {
      return (T)AddComponent(typeof(T));
    }

    /// <summary>
    /// Only the first type named by each RequireComponent is added here, whereas Unity also adds
    /// the second and third types that the attribute can name.
    /// </summary>
    internal Component AddComponent(Type type)
    {
      // RequireComponent adds what the type needs first.
      foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
        if (required.m_Type0 != null && GetComponent(required.m_Type0) == null)
          AddComponent(required.m_Type0);
      if (type == typeof(RectTransform))
        return ReplaceTransform();
      if (type == typeof(Transform))
        return transform;
      var component = (Component)Activator.CreateInstance(type, true);
      component.m_GameObject = this;
      m_Components.Add(component);
      Runtime.Activate(component);
      return component;
    }

    /// <summary>A RectTransform takes the place of the Transform, keeping parent, children and local values.</summary>
    private RectTransform ReplaceTransform()
    {
      var old = transform;
      if (old is RectTransform) return (RectTransform)old;
      var rt = new RectTransform();
      rt.m_GameObject = this;
      rt.m_Parent = old.m_Parent;
      if (old.m_Parent != null)
        old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
      foreach (var child in old.m_Children)
      {
        child.m_Parent = rt;
        rt.m_Children.Add(child);
      }
      rt.localRotation = old.localRotation;
      rt.localScale = old.localScale;
      rt.localPosition = old.localPosition;
      m_Components[0] = rt;
      old.m_Destroyed = true;
      return rt;
    }

    public T GetComponent<T>()
    {
      foreach (var c in m_Components)
        if (c is T) return (T)(object)c;
      return default(T);
    }

    public Component GetComponent(Type type)
    {
      foreach (var c in m_Components)
        if (type.IsInstanceOfType(c)) return c;
      return null;
    }

    /// <summary>The component whose class has this name.</summary>
    public Component GetComponent(string type)
    {
      foreach (var c in m_Components)
        if (c.GetType().Name == type) return c;
      return null;
    }

    public Component[] GetComponents(Type type)
    {
      return m_Components.FindAll(c => type.IsInstanceOfType(c)).ToArray();
    }

    /// <summary>Depth first, this object first; only active objects unless includeInactive.</summary>
    public T GetComponentInChildren<T>()
    {
      return GetComponentInChildren<T>(false);
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
      var all = GetComponentsInChildren<T>(includeInactive);
      return all.Length > 0 ? all[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>()
    {
      return GetComponentsInChildren<T>(false);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      var result = new List<T>();
      Collect(transform, includeInactive, result);
      return result.ToArray();
    }

    private static void Collect<T>(Transform t, bool includeInactive, List<T> result)
    {
      var go = t.gameObject;
      if (!includeInactive && !go.activeInHierarchy) return;
      foreach (var c in go.m_Components)
        if (c is T) result.Add((T)(object)c);
      foreach (var child in t.m_Children)
        Collect(child, includeInactive, result);
    }

    /// <summary>This object, then its parents; only active objects.</summary>
    public T GetComponentInParent<T>()
    {
      var c = GetComponentInParent(typeof(T));
      return c != null ? (T)(object)c : default(T);
    }

    public Component GetComponentInParent(Type type)
    {
      for (var t = transform; t != null; t = t.parent)
      {
        if (!t.gameObject.activeInHierarchy) continue;
        var c = t.gameObject.GetComponent(type);
        if (c != null) return c;
      }
      return null;
    }

    /// <summary>
    /// Calls the method of that name on every component of this active object, with the value
    /// when the method takes one argument.
    /// </summary>
    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
      bool received = false;
      if (activeInHierarchy)
      {
        foreach (var c in m_Components.ToArray())
          received |= Runtime.SendMessage(c, methodName, value);
      }
      if (!received && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
  }
}
