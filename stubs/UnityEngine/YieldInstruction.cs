// Stand-in for the Unity engine: what a coroutine may yield.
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
}
