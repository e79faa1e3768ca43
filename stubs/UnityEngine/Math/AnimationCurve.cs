// Stand-in for the Unity engine: AnimationCurve and Keyframe (Hermite curves, clamped at both ends).
using System;

namespace UnityEngine
{
  [Serializable]
  public struct Keyframe
  {
    public float time, value, inTangent, outTangent;

    public Keyframe(float time, float value) : this(time, value, 0, 0) { }
    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  [Serializable]
  public class AnimationCurve
  {
    /// <summary>
    /// A public array that Evaluate reads directly, so changing its elements changes the curve; in
    /// Unity, keys is a property that returns a copy.
    /// </summary>
    public Keyframe[] keys;

    public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
      var slope = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
    }

    public float Evaluate(float time)
    {
      if (keys.Length == 0) return 0;
      if (time <= keys[0].time) return keys[0].value;
      for (int i = 1; i < keys.Length; i++)
      {
        var a = keys[i - 1];
        var b = keys[i];
        if (time > b.time) continue;
        var dt = b.time - a.time;
        var t = (time - a.time) / dt;
        float t2 = t * t, t3 = t2 * t;
        return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
             + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
      }
      return keys[keys.Length - 1].value;
    }
  }
}
