// Stand-in for the Unity engine: Animator, StateMachineBehaviour and Animation, without controllers
// or clips (the art is missing): parameters, state timing, declared clip events and state behaviours are kept, nothing moves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  /// <summary>
  /// An Animator without a controller asset: it keeps the parameters and layer weights it is
  /// given and sits in one empty state, which Unity times at one second a cycle. The state starts
  /// over when the animator is enabled or rebound. There are no transitions; the state machine
  /// behaviours of the missing controller are those its StateBehaviours (states a trigger leads to)
  /// and Behaviours (its default state) declare.
  /// </summary>
  public class Animator : Behaviour
  {
    // An empty state (no motion) lasts one second.
    private const float EmptyStateLength = 1f;

    [NonSerialized] private Dictionary<string, object> m_Parameters;
    [NonSerialized] private Dictionary<int, float> m_LayerWeights;
    [NonSerialized] private float m_StateEnterTime;
    [NonSerialized] private List<KeyValuePair<float, string>> m_PendingEvents;
    [NonSerialized] private List<KeyValuePair<float, string>> m_PendingStates;
    [NonSerialized] private StateMachineBehaviour[] m_Behaviours;

    /// <summary>
    /// Stand-in API, not Unity's: the animation events of the missing controller's clips, as
    /// "Trigger:Method@Seconds;..." (e.g. "Die:TriggerDeath@0.5;Die:FinishDeath@1"). Setting a
    /// trigger plays its clip: at each event's time the method is sent to this object's components,
    /// as Unity sends a clip's animation events. An event "Child/Path/Component.member=value" is a
    /// key of the clip's curves instead: at its time that member of the component on the object at
    /// the path below this one is set (e.g. "Open:Panel/CanvasGroup.alpha=1@0.2"). Those with no
    /// trigger (":CanvasGroup.alpha=0@1") are the default state's clip, played when the animator is
    /// enabled.
    /// </summary>
    public string ClipEvents = "";

    /// <summary>
    /// Stand-in API, not Unity's: the state machine behaviours of the missing controller's states,
    /// as "Trigger:Type/Field:Value/...@Seconds;..." (e.g. "Close:GoToScreen/Screen:MainMenu@0.5").
    /// Setting a trigger leads to its state, played for that many seconds: then a new behaviour of
    /// the type, with those fields, gets OnStateEnter, OnStateUpdate at the state's end and
    /// OnStateExit, as Unity calls a state's behaviours.
    /// </summary>
    public string StateBehaviours = "";

    /// <summary>
    /// Stand-in API, not Unity's: the state machine behaviours of the missing controller's default
    /// state, declared in a view's line after its Animator. Each animator has its own copies, as
    /// Unity gives each Animator its own instances of its controller's behaviours; each is told when
    /// the state is entered (the animator enabled) and updated each frame, as Unity tells a state's
    /// behaviours.
    /// </summary>
    public StateMachineBehaviour[] Behaviours = new StateMachineBehaviour[0];

    private Dictionary<string, object> parameters
    {
      get { return m_Parameters ?? (m_Parameters = new Dictionary<string, object>()); }
    }

    private StateMachineBehaviour[] behaviours
    {
      get { return m_Behaviours ?? (m_Behaviours = Behaviours.Select(b => Instantiate(b)).ToArray()); }
    }

    private void OnEnable()
    {
      m_StateEnterTime = Time.time;
      Play("");
      foreach (var behaviour in behaviours)
        behaviour.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
    }

    /// <summary>True once the animator runs: enabled on an active object.</summary>
    public bool isInitialized
    {
      get { return isActiveAndEnabled; }
    }

    /// <summary>A trigger stays set until ResetTrigger: no transition consumes it here.</summary>
    public void SetTrigger(string name)
    {
      parameters[name] = true;
      Play(name);
      foreach (var state in (StateBehaviours ?? "").Split(';'))
      {
        if (!state.StartsWith(name + ":")) continue;
        var at = state.Substring(name.Length + 1).Split('@');
        if (m_PendingStates == null) m_PendingStates = new List<KeyValuePair<float, string>>();
        m_PendingStates.Add(new KeyValuePair<float, string>(Time.time + float.Parse(at[1], System.Globalization.CultureInfo.InvariantCulture), at[0]));
      }
    }

    // The clip of the trigger's state (the default state's for ""): its events and keys fall due.
    private void Play(string name)
    {
      foreach (var clipEvent in (ClipEvents ?? "").Split(';'))
      {
        if (!clipEvent.StartsWith(name + ":")) continue;
        var at = clipEvent.Substring(name.Length + 1).Split('@');
        if (m_PendingEvents == null) m_PendingEvents = new List<KeyValuePair<float, string>>();
        m_PendingEvents.Add(new KeyValuePair<float, string>(Time.time + float.Parse(at[1], System.Globalization.CultureInfo.InvariantCulture), at[0]));
      }
    }

    private void Update()
    {
      foreach (var behaviour in behaviours)
        behaviour.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
      if (m_PendingEvents != null)
        foreach (var due in m_PendingEvents.FindAll(e => e.Key <= Time.time))
        {
          m_PendingEvents.Remove(due);
          if (due.Value.Contains("="))
            SetCurveKey(due.Value);
          else
            gameObject.SendMessage(due.Value, null, SendMessageOptions.DontRequireReceiver);
        }
      if (m_PendingStates != null)
        foreach (var due in m_PendingStates.FindAll(e => e.Key <= Time.time))
        {
          m_PendingStates.Remove(due);
          var behaviour = MakeBehaviour(due.Value);
          var info = new AnimatorStateInfo(1f, EmptyStateLength, false);
          behaviour.OnStateEnter(this, info, 0);
          behaviour.OnStateUpdate(this, info, 0);
          behaviour.OnStateExit(this, info, 0);
        }
    }

    private void SetCurveKey(string key)
    {
      var parts = key.Split('=');
      var path = parts[0].Substring(0, parts[0].LastIndexOf('.'));
      var slash = path.LastIndexOf('/');
      var target = slash < 0 ? transform : transform.Find(path.Substring(0, slash));
      var component = target.GetComponent(path.Substring(slash + 1));
      var name = parts[0].Substring(path.Length + 1);
      var field = component.GetType().GetField(name);
      var property = field == null ? component.GetType().GetProperty(name) : null;
      var type = field != null ? field.FieldType : property.PropertyType;
      var value = Convert.ChangeType(parts[1], type, System.Globalization.CultureInfo.InvariantCulture);
      if (field != null) field.SetValue(component, value);
      else property.SetValue(component, value);
    }

    // "Type/Field:Value/...": the behaviour as the controller asset holds it (arrays not given are empty).
    private static StateMachineBehaviour MakeBehaviour(string spec)
    {
      var parts = spec.Split('/');
      var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
        .First(t => t.Name == parts[0] && typeof(StateMachineBehaviour).IsAssignableFrom(t));
      var behaviour = (StateMachineBehaviour)Activator.CreateInstance(type, true);
      foreach (var field in behaviour.GetType().GetFields())
        if (field.FieldType.IsArray && field.GetValue(behaviour) == null)
          field.SetValue(behaviour, Array.CreateInstance(field.FieldType.GetElementType(), 0));
      for (int i = 1; i < parts.Length; i++)
      {
        var pair = parts[i].Split(':');
        var field = behaviour.GetType().GetField(pair[0]);
        field.SetValue(behaviour, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1]) : Convert.ChangeType(pair[1], field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
      }
      return behaviour;
    }

    public void ResetTrigger(string name)
    {
      parameters[name] = false;
    }

    public void SetBool(string name, bool value)
    {
      parameters[name] = value;
    }

    public void SetInteger(string name, int value)
    {
      parameters[name] = value;
    }

    public void SetLayerWeight(int layerIndex, float weight)
    {
      if (m_LayerWeights == null)
        m_LayerWeights = new Dictionary<int, float>();
      m_LayerWeights[layerIndex] = weight;
    }

    /// <summary>Back to the defaults: parameters and weights cleared, the state started over.</summary>
    public void Rebind()
    {
      m_Parameters = null;
      m_LayerWeights = null;
      m_StateEnterTime = Time.time;
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
      return new AnimatorStateInfo((Time.time - m_StateEnterTime) / EmptyStateLength, EmptyStateLength, false);
    }

    /// <summary>There are no transitions without a controller.</summary>
    public bool IsInTransition(int layerIndex)
    {
      return false;
    }
  }

  public struct AnimatorStateInfo
  {
    private readonly float m_NormalizedTime;
    private readonly float m_Length;
    private readonly bool m_Loop;

    internal AnimatorStateInfo(float normalizedTime, float length, bool loop)
    {
      m_NormalizedTime = normalizedTime;
      m_Length = length;
      m_Loop = loop;
    }

    /// <summary>Cycles played: the whole part counts the loops, the fraction the progress in this one.</summary>
    public float normalizedTime { get { return m_NormalizedTime; } }

    /// <summary>Seconds of one cycle.</summary>
    public float length { get { return m_Length; } }

    public bool loop { get { return m_Loop; } }
  }

  /// <summary>A script on a controller's state, told when the state is entered, updated and left.</summary>
  public abstract class StateMachineBehaviour : ScriptableObject
  {
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
  }

  /// <summary>
  /// The legacy Animation component. Its clips are art, which is not here, so it holds none: as in
  /// Unity for a clip it does not have, Play plays nothing and returns false.
  /// </summary>
  public class Animation : Behaviour
  {
    public bool isPlaying
    {
      get { return false; }
    }

    public bool Play()
    {
      return false;
    }

    public bool Play(string animation)
    {
      return false;
    }
  }
}
