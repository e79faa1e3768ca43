// Stand-in for the Unity engine: what a coroutine may yield (the frame loop in Runtime.cs waits on them).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class YieldInstruction
  {
  }

  public sealed class WaitForEndOfFrame : YieldInstruction
  {
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    public readonly float seconds;

    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  /// <summary>A running routine (StartCoroutine); yielding it waits until it ends.</summary>
  public sealed class Coroutine : YieldInstruction
  {
    internal readonly MonoBehaviour m_Owner;
    // The routine and the IEnumerators it yielded, innermost on top.
    internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
    internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
    internal bool m_Done;
    internal object m_Wait;
    internal int m_Frame;
    internal float m_ResumeTime;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      m_Owner = owner;
      m_Stack.Push(routine);
    }
  }

  /// <summary>A scene load in the background; yielding it waits until isDone.</summary>
  public class AsyncOperation : YieldInstruction
  {
    public bool isDone { get; internal set; }

    /// <summary>Stops at 0.9 while allowSceneActivation is false; 1 when done.</summary>
    public float progress { get; internal set; }

    public bool allowSceneActivation { get; set; } = true;
  }
}
