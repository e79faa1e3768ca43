// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines; the frame
// loop in Runtime.cs sends Awake, OnEnable, Start, Update, ... to them by reflection).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Component : Object
  {
    [NonSerialized] internal GameObject m_GameObject;
    // Lifecycle, kept by Runtime.
    [NonSerialized] internal bool m_Awoken;
    [NonSerialized] internal bool m_Started;
    [NonSerialized] internal bool m_EnabledState;

    public GameObject gameObject { get { return m_GameObject; } }

    public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }

    internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
    internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
    public Component GetComponent(string type) { return gameObject.GetComponent(type); }
    public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
    public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
    public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    public Component GetComponentInParent(Type type) { return gameObject.GetComponentInParent(type); }
  }

  public class Behaviour : Component
  {
    private bool m_Enabled = true;

    /// <summary>Enabling calls OnEnable, disabling OnDisable, when the object is active.</summary>
    public bool enabled
    {
      get { return m_Enabled; }
      set
      {
        if (m_Enabled == value) return;
        m_Enabled = value;
        if (value) Runtime.Activate(this);
        else Runtime.Deactivate(this);
      }
    }

    public bool isActiveAndEnabled
    {
      get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
    }
  }

  public class MonoBehaviour : Behaviour
  {
    [NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

    /// <summary>
    /// Runs the routine now up to its first yield, then on from the frame loop: null waits a
    /// frame, WaitForSeconds scaled time, WaitForEndOfFrame the frame's end, a Coroutine or an
    /// IEnumerator until it ends, an object with isDone (AsyncOperation, WWW) until that is true.
    /// Stops when the object is deactivated or destroyed.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
      if (gameObject == null || !gameObject.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
      }
      return Runtime.StartCoroutine(this, routine);
    }

    public void StopAllCoroutines()
    {
      Runtime.StopCoroutines(this);
    }
  }
}
