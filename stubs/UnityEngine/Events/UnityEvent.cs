// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent and UnityEvent<T0>), listeners invoked in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
  public delegate void UnityAction();

  public delegate void UnityAction<T0>(T0 arg0);

  public abstract class UnityEventBase
  {
    internal readonly List<Delegate> listeners = new List<Delegate>();

    public void RemoveAllListeners()
    {
      listeners.Clear();
    }

    // The listeners as they are when the event is raised: one added or removed by a listener
    // counts from the next Invoke.
    internal Delegate[] Snapshot()
    {
      return listeners.ToArray();
    }
  }

  public class UnityEvent : UnityEventBase
  {
    public void AddListener(UnityAction call)
    {
      listeners.Add(call);
    }

    public void Invoke()
    {
      foreach (Delegate call in Snapshot())
        ((UnityAction)call)();
    }
  }

  public abstract class UnityEvent<T0> : UnityEventBase
  {
    public void AddListener(UnityAction<T0> call)
    {
      listeners.Add(call);
    }

    public void Invoke(T0 arg0)
    {
      foreach (Delegate call in Snapshot())
        ((UnityAction<T0>)call)(arg0);
    }
  }
}
