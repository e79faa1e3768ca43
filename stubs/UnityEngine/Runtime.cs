// Stand-in for the Unity engine: the player's inner workings (not Unity API): the objects of the
// scene, the messages sent to components by reflection (Awake, OnEnable, Start, Update, ...),
// coroutines, deferred destruction, scene loads, and the frame loop that Host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  internal static class Runtime
  {
    /// <summary>
    /// The fixed step is a constant 0.02 s in this stub. Unity's default is the same, but there it
    /// is Time.fixedDeltaTime and can be set.
    /// </summary>
    private const float FixedDeltaTime = 0.02f;

    // Every GameObject not yet destroyed (scene objects and assets), in creation order.
    private static readonly List<GameObject> objects = new List<GameObject>();
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static List<Coroutine> endOfFrame = new List<Coroutine>();
    private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
    private static readonly List<SceneLoad> sceneLoads = new List<SceneLoad>();
    internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    internal static readonly List<string> openedUrls = new List<string>();
    internal static readonly List<Exception> exceptions = new List<Exception>();
    internal static bool quitRequested;
    internal static bool creatingAssets;
    private static float fixedTime;

    private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
    private static readonly Dictionary<Type, PropertyInfo> isDoneProperties = new Dictionary<Type, PropertyInfo>();

    private class SceneLoad
    {
      public string name;
      public bool additive;
      public AsyncOperation operation;
    }

    // Objects

    internal static void Register(GameObject go)
    {
      go.m_IsAsset = creatingAssets;
      objects.Add(go);
    }

    internal static bool IsLive(GameObject go)
    {
      return !go.m_IsAsset && !go.m_Destroyed && go.activeInHierarchy;
    }

    /// <summary>Takes the object's hierarchy out of the scene: no more messages, not found by searches.</summary>
    internal static void MarkAsset(GameObject go)
    {
      foreach (var g in Walk(go.transform))
      {
        if (IsLive(g))
          SetLive(g, false);
        g.m_IsAsset = true;
      }
    }

    internal static IEnumerable<Component> FindComponents(Type type)
    {
      foreach (var go in objects.ToArray())
      {
        if (!IsLive(go)) continue;
        foreach (var c in go.m_Components)
          if (type.IsInstanceOfType(c) && !c.m_Destroyed)
            yield return c;
      }
    }

    internal static List<Transform> Roots()
    {
      var roots = new List<Transform>();
      foreach (var go in objects)
        if (!go.m_Destroyed && !go.m_IsAsset && go.transform.m_Parent == null)
          roots.Add(go.transform);
      return roots;
    }

    /// <summary>The object and its descendants, parents first.</summary>
    private static List<GameObject> Walk(Transform root)
    {
      var result = new List<GameObject>();
      var stack = new Stack<Transform>();
      stack.Push(root);
      while (stack.Count > 0)
      {
        var t = stack.Pop();
        result.Add(t.gameObject);
        for (int i = t.m_Children.Count - 1; i >= 0; i--)
          stack.Push(t.m_Children[i]);
      }
      return result;
    }

    // Lifecycle

    /// <summary>Awake (once) and OnEnable when the component is on a live object and enabled.</summary>
    internal static void Activate(Component c)
    {
      var go = c.m_GameObject;
      if (go == null || c.m_Destroyed || !IsLive(go)) return;
      if (!c.m_Awoken)
      {
        c.m_Awoken = true;
        Send(c, "Awake");
        if (c.m_Destroyed || !IsLive(go)) return;
      }
      var behaviour = c as Behaviour;
      if ((behaviour == null || behaviour.enabled) && !c.m_EnabledState)
      {
        c.m_EnabledState = true;
        Send(c, "OnEnable");
      }
    }

    internal static void Deactivate(Component c)
    {
      if (!c.m_EnabledState) return;
      c.m_EnabledState = false;
      Send(c, "OnDisable");
    }

    private static void SetLive(GameObject go, bool live)
    {
      if (live)
      {
        foreach (var c in go.m_Components.ToArray())
          Activate(c);
      }
      else
      {
        foreach (var c in go.m_Components.ToArray())
        {
          var mb = c as MonoBehaviour;
          if (mb != null) StopCoroutines(mb);
          Deactivate(c);
        }
      }
    }

    /// <summary>Makes a change of activation or parent, then sends the messages it causes below t.</summary>
    internal static void ChangeHierarchy(Transform t, Action change)
    {
      var before = new List<KeyValuePair<GameObject, bool>>();
      foreach (var go in Walk(t))
        before.Add(new KeyValuePair<GameObject, bool>(go, IsLive(go)));
      change();
      foreach (var pair in before)
      {
        bool live = IsLive(pair.Key);
        if (live != pair.Value)
          SetLive(pair.Key, live);
      }
    }

    /// <summary>Awake and OnEnable for a new hierarchy (Instantiate).</summary>
    internal static void ActivateHierarchy(Transform t)
    {
      foreach (var go in Walk(t))
        if (IsLive(go))
          SetLive(go, true);
    }

    internal static void ChildrenChanged(Transform t)
    {
      if (!IsLive(t.gameObject)) return;
      foreach (var c in t.gameObject.m_Components.ToArray())
        if (c.m_EnabledState)
          Send(c, "OnTransformChildrenChanged");
    }

    // Destruction

    internal static void ScheduleDestroy(Object obj, float delay)
    {
      pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
    }

    private static void FlushDestroys()
    {
      while (true)
      {
        var due = pendingDestroys.FindAll(p => p.Value <= Time.time);
        if (due.Count == 0) return;
        pendingDestroys.RemoveAll(p => p.Value <= Time.time);
        foreach (var p in due)
          DestroyNow(p.Key);
      }
    }

    internal static void DestroyNow(Object obj)
    {
      if (obj.m_Destroyed) return;
      if (obj is GameObject)
        DestroyGameObject((GameObject)obj);
      else if (obj is Transform)
        Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
      else if (obj is Component)
        DestroyComponent((Component)obj);
      else
        obj.m_Destroyed = true;
    }

    private static void DestroyGameObject(GameObject go)
    {
      var all = Walk(go.transform);
      foreach (var g in all)
        if (IsLive(g))
          SetLive(g, false);
      foreach (var g in all)
        foreach (var c in g.m_Components.ToArray())
          if (c.m_Awoken && !c.m_Destroyed)
            Send(c, "OnDestroy");
      var parent = go.transform.m_Parent;
      if (parent != null)
        parent.m_Children.Remove(go.transform);
      foreach (var g in all)
      {
        g.m_Destroyed = true;
        foreach (var c in g.m_Components)
        {
          c.m_Destroyed = true;
          var mb = c as MonoBehaviour;
          if (mb != null) StopCoroutines(mb);
        }
      }
      if (parent != null)
        ChildrenChanged(parent);
    }

    private static void DestroyComponent(Component c)
    {
      Deactivate(c);
      if (c.m_Awoken)
        Send(c, "OnDestroy");
      var mb = c as MonoBehaviour;
      if (mb != null) StopCoroutines(mb);
      c.m_GameObject.m_Components.Remove(c);
      c.m_Destroyed = true;
    }

    // Messages

    private static MethodInfo FindMethod(Type type, string name, int argCount)
    {
      var key = (type, name, argCount);
      MethodInfo found;
      if (methods.TryGetValue(key, out found)) return found;
      for (var t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
      {
        foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
          if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == argCount)
          {
            found = m;
            break;
          }
        }
      }
      methods[key] = found;
      return found;
    }

    /// <summary>Calls the component's method of that name, if it has one; what it throws is logged.</summary>
    internal static object Send(Component c, string name, params object[] args)
    {
      var m = FindMethod(c.GetType(), name, args.Length);
      if (m == null) return null;
      return Invoke(m, c, args);
    }

    private static object Invoke(MethodInfo m, object target, object[] args)
    {
      try
      {
        return m.Invoke(target, args);
      }
      catch (TargetInvocationException e)
      {
        Report(e.InnerException);
        return null;
      }
    }

    internal static void Report(Exception e)
    {
      exceptions.Add(e);
      Debug.LogException(e);
    }

    /// <summary>SendMessage: a method taking the value, or else one taking nothing.</summary>
    internal static bool SendMessage(Component c, string name, object value)
    {
      var m = FindMethod(c.GetType(), name, 1);
      if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
      {
        Invoke(m, c, new[] { value });
        return true;
      }
      m = FindMethod(c.GetType(), name, 0);
      if (m == null) return false;
      Invoke(m, c, new object[0]);
      return true;
    }

    /// <summary>Sends a message to every live, enabled component, as they are when the pass starts.</summary>
    private static void SendToAll(string name, bool startedOnly, params object[] args)
    {
      var targets = new List<Component>();
      foreach (var go in objects.ToArray())
      {
        if (go.m_Destroyed || go.m_IsAsset) continue;
        foreach (var c in go.m_Components)
          if (c.m_EnabledState && (c.m_Started || !startedOnly) && FindMethod(c.GetType(), name, args.Length) != null)
            targets.Add(c);
      }
      foreach (var c in targets)
        if (c.m_EnabledState && !c.m_Destroyed)
          Send(c, name, args);
    }

    private static void RunStarts()
    {
      while (true)
      {
        var pending = new List<Component>();
        foreach (var go in objects.ToArray())
        {
          if (go.m_Destroyed || go.m_IsAsset) continue;
          foreach (var c in go.m_Components)
            if (c.m_EnabledState && !c.m_Started)
              pending.Add(c);
        }
        if (pending.Count == 0) return;
        foreach (var c in pending)
        {
          if (!c.m_EnabledState || c.m_Started || c.m_Destroyed) continue;
          c.m_Started = true;
          var routine = Send(c, "Start") as IEnumerator;
          var mb = c as MonoBehaviour;
          if (routine != null && mb != null)
            StartCoroutine(mb, routine);
        }
      }
    }

    // Coroutines

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
      var co = new Coroutine(owner, routine);
      coroutines.Add(co);
      owner.m_Coroutines.Add(co);
      Step(co);
      return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
      foreach (var co in owner.m_Coroutines)
        co.m_Done = true;
      owner.m_Coroutines.Clear();
    }

    /// <summary>Runs the routine to its next wait; an IEnumerator yielded runs inside it at once.</summary>
    private static void Step(Coroutine co)
    {
      while (!co.m_Done)
      {
        if (co.m_Stack.Count == 0)
        {
          Finish(co);
          return;
        }
        var top = co.m_Stack.Peek();
        bool moved;
        try
        {
          moved = top.MoveNext();
        }
        catch (Exception e)
        {
          Report(e);
          Finish(co);
          return;
        }
        if (!moved)
        {
          co.m_Stack.Pop();
          continue;
        }
        var yielded = top.Current;
        if (yielded is IEnumerator)
        {
          co.m_Stack.Push((IEnumerator)yielded);
          continue;
        }
        var child = yielded as Coroutine;
        if (child != null && child.m_Done)
          continue;
        co.m_Wait = yielded;
        co.m_Frame = Time.frameCount;
        if (child != null)
          child.m_Waiters.Add(co);
        else if (yielded is WaitForSeconds)
          co.m_ResumeTime = Time.time + ((WaitForSeconds)yielded).seconds;
        else if (yielded is WaitForEndOfFrame)
          endOfFrame.Add(co);
        return;
      }
    }

    private static void Finish(Coroutine co)
    {
      co.m_Done = true;
      co.m_Owner.m_Coroutines.Remove(co);
      foreach (var waiter in co.m_Waiters.ToArray())
        if (!waiter.m_Done && waiter.m_Wait == co)
          Step(waiter);
    }

    private static bool IsDone(object yielded)
    {
      var type = yielded.GetType();
      PropertyInfo property;
      if (!isDoneProperties.TryGetValue(type, out property))
      {
        property = type.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.PropertyType != typeof(bool)) property = null;
        isDoneProperties[type] = property;
      }
      return property == null || (bool)property.GetValue(yielded);
    }

    private static void RunCoroutines()
    {
      foreach (var co in coroutines.ToArray())
      {
        if (co.m_Done || co.m_Frame >= Time.frameCount) continue;
        var wait = co.m_Wait;
        if (wait is Coroutine || wait is WaitForEndOfFrame) continue;
        if (wait is WaitForSeconds ? Time.time >= co.m_ResumeTime : wait == null || IsDone(wait))
          Step(co);
      }
      coroutines.RemoveAll(co => co.m_Done);
    }

    private static void RunEndOfFrame()
    {
      var waiting = endOfFrame;
      endOfFrame = new List<Coroutine>();
      foreach (var co in waiting)
        if (!co.m_Done && co.m_Wait is WaitForEndOfFrame)
          Step(co);
    }

    // Scenes

    internal static AsyncOperation LoadScene(string name, bool additive)
    {
      var load = new SceneLoad { name = name, additive = additive, operation = new AsyncOperation() };
      sceneLoads.Add(load);
      return load.operation;
    }

    /// <summary>
    /// Scene loads asked for: loaded (progress 0.9) in the next frame, activated once allowed: a
    /// single load first destroys the scene's roots but those kept by DontDestroyOnLoad, then
    /// the host's builder for that scene, if any, makes its objects.
    /// </summary>
    private static void RunSceneLoads()
    {
      foreach (var load in sceneLoads.ToArray())
      {
        var op = load.operation;
        op.progress = 0.9f;
        if (!op.allowSceneActivation) continue;
        sceneLoads.Remove(load);
        if (!load.additive)
        {
          foreach (var root in Roots())
            if (!root.gameObject.m_DontDestroyOnLoad)
              DestroyNow(root.gameObject);
        }
        Action build;
        // A scene name with no registered builder still completes here, and after a single load it
        // leaves an empty scene. Unity does not load a scene missing from the build settings and
        // logs an error instead.
        if (scenes.TryGetValue(load.name, out build))
        {
          try
          {
            build();
          }
          catch (Exception e)
          {
            Report(e);
          }
        }
        op.progress = 1f;
        op.isDone = true;
      }
    }

    // The frame

    internal static void RunFrame(float deltaTime)
    {
      Time.frameCount++;
      Time.unscaledDeltaTime = deltaTime;
      Time.unscaledTime += deltaTime;
      Time.deltaTime = deltaTime * Time.timeScale;
      Time.time += Time.deltaTime;
      objects.RemoveAll(go => go.m_Destroyed);

      RunSceneLoads();
      FlushDestroys();
      RunStarts();
      FlushDestroys();
      fixedTime += Time.deltaTime;
      // Each whole 0.02 s of scaled time gives one FixedUpdate pass, with no cap on how many
      // passes a long frame runs. Unity limits this catch-up through Time.maximumDeltaTime.
      while (fixedTime >= FixedDeltaTime)
      {
        fixedTime -= FixedDeltaTime;
        SendToAll("FixedUpdate", true);
        FlushDestroys();
      }
      SendToAll("Update", true);
      FlushDestroys();
      RunCoroutines();
      FlushDestroys();
      SendToAll("LateUpdate", true);
      FlushDestroys();
      RunEndOfFrame();
      FlushDestroys();
      Input.EndFrame();
    }

    internal static void SendApplicationMessage(string name, params object[] args)
    {
      SendToAll(name, false, args);
    }

    /// <summary>Destroys every object and forgets all state.</summary>
    internal static void Reset()
    {
      foreach (var go in objects.ToArray())
        if (!go.m_Destroyed && go.transform.m_Parent == null)
          DestroyNow(go);
      objects.Clear();
      coroutines.Clear();
      endOfFrame.Clear();
      pendingDestroys.Clear();
      sceneLoads.Clear();
      scenes.Clear();
      openedUrls.Clear();
      exceptions.Clear();
      quitRequested = false;
      creatingAssets = false;
      fixedTime = 0f;
      Resources.Clear();
      Time.Reset();
    }
  }
}
