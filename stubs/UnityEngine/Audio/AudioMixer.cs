// Stand-in for the Unity engine: UnityEngine.Audio.AudioMixer (no sound; exposed parameter values are kept).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
  public class AudioMixer : Object
  {
    private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

    internal AudioMixer()
    {
    }

    /// <summary>Sets an exposed parameter (a volume in dB, say) and returns true.</summary>
    public bool SetFloat(string name, float value)
    {
      m_Parameters[name] = value;
      return true;
    }
  }
}
