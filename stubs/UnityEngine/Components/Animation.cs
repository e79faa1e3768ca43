// Stand-in for the Unity engine: Animator, StateMachineBehaviour and Animation, without controllers
// or clips (the art is missing): parameters, state timing and declared clip events are kept, nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  /// <summary>
  /// An Animator without a controller asset: it keeps the parameters and layer weights it is
  /// given and sits in one empty state, which Unity times at one second a cycle. The state starts
  /// over when the animator is enabled or rebound. There are no transitions; the state machine
  /// behaviours that a view declares for it (Behaviours) are told of that state.
  /// </summary>
  public class Animator : Behaviour
  {
    // An empty state (no motion) lasts one second.
    private const float EmptyStateLength = 1f;

    [NonSerialized] private Dictionary<string, object> m_Parameters;
    [NonSerialized] private Dictionary<int, float> m_LayerWeights;
    [NonSerialized] private float m_StateEnterTime;
    [NonSerialized] private List<KeyValuePair<float, string>> m_PendingEvents;

    /// <summary>
    /// Stand-in API, not Unity's: the animation events of the missing controller's clips, as
    /// "Trigger:Method@Seconds;..." (e.g. "Die:TriggerDeath@0.5;Die:FinishDeath@1"). Setting a
    /// trigger plays its clip: at each event's time the method is sent to this object's components,
    /// as Unity sends a clip's animation events.
    /// </summary>
    public string ClipEvents = "";

    /// <summary>
    /// Stand-in API, not Unity's: the state machine behaviours of the missing controller's state,
    /// declared in a view's line after its Animator. Each is told when the state is entered (the
    /// animator enabled) and updated each frame, as Unity tells a state's behaviours.
    /// </summary>
    public StateMachineBehaviour[] Behaviours = new StateMachineBehaviour[0];

    private Dictionary<string, object> parameters
    {
      get { return m_Parameters ?? (m_Parameters = new Dictionary<string, object>()); }
    }

    private void OnEnable()
    {
      m_StateEnterTime = Time.time;
      foreach (var behaviour in Behaviours)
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
      foreach (var behaviour in Behaviours)
        behaviour.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
      if (m_PendingEvents == null) return;
      foreach (var due in m_PendingEvents.FindAll(e => e.Key <= Time.time))
      {
        m_PendingEvents.Remove(due);
        gameObject.SendMessage(due.Value, null, SendMessageOptions.DontRequireReceiver);
      }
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
