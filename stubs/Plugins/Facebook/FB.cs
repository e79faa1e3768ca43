// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): a sign-in service that is never reached; Init completes at once and nobody is ever signed in.
// Init takes its callback as an Action: the SDK's InitDelegate (same shape) lives in the game's own fragment of the SDK.
using System;

namespace Facebook.Unity
{
  public static class FB
  {
    public static bool IsInitialized { get; private set; }

    /// <summary>How often the app was reported as activated.</summary>
    public static int ActivateAppCount { get; private set; }

    public static void Init(Action onInitComplete = null)
    {
      IsInitialized = true;
      if (onInitComplete != null)
      {
        onInitComplete();
      }
    }

    public static void ActivateApp()
    {
      ActivateAppCount++;
    }
  }
}
