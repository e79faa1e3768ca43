// Stand-in only, not Unity's API: the host's part of the engine stand-in (what the Unity player
// does around the game's code): runs frames, builds scenes, makes prefabs, resets between tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public static class Host
  {
    public const float DefaultDeltaTime = 1f / 60f;

    /// <summary>
    /// One frame: Time advances; scene loads; Start for components not started yet;
    /// FixedUpdate (0.02 s steps); Update; coroutines waiting for a frame, for seconds or on an
    /// operation; LateUpdate; coroutines waiting for the end of the frame. Destroyed objects go
    /// after each step.
    /// </summary>
    public static void RunFrame(float deltaTime = DefaultDeltaTime)
    {
      Runtime.RunFrame(deltaTime);
    }

    public static void RunFrames(int count, float deltaTime = DefaultDeltaTime)
    {
      for (int i = 0; i < count; i++)
        Runtime.RunFrame(deltaTime);
    }

    /// <summary>Runs frames until condition holds (checked before each frame); false if maxFrames ran without.</summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime = DefaultDeltaTime)
    {
      for (int i = 0; i < maxFrames; i++)
      {
        if (condition()) return true;
        Runtime.RunFrame(deltaTime);
      }
      return condition();
    }

    /// <summary>Destroys every object and clears the time, scenes, registered assets and records.</summary>
    public static void Reset()
    {
      Runtime.Reset();
    }

    /// <summary>
    /// While true, new GameObjects are prefabs: out of the scene, no messages (the way to build
    /// what Resources.Register or a component's prefab field gets).
    /// </summary>
    public static bool CreatingAssets
    {
      get { return Runtime.creatingAssets; }
      set { Runtime.creatingAssets = value; }
    }

    /// <summary>What builds the scene of that name when SceneManager/Application load it.</summary>
    public static void RegisterScene(string name, Action build)
    {
      Runtime.scenes[name] = build;
    }

    /// <summary>The URLs Application.OpenURL was given.</summary>
    public static IList<string> OpenedUrls { get { return Runtime.openedUrls; } }

    /// <summary>Whether Application.Quit was called.</summary>
    public static bool QuitRequested { get { return Runtime.quitRequested; } }

    /// <summary>What the game's messages and coroutines threw (Unity logs these and goes on).</summary>
    public static IList<Exception> Exceptions { get { return Runtime.exceptions; } }

    /// <summary>
    /// A finger put down on target, as the input module sends it through the current EventSystem:
    /// the raycasters hit target (see GraphicRaycaster), pointer down goes to its handler. Null when
    /// nothing was hit (no EventSystem, target hidden, blocked or on no raycaster's canvas).
    /// </summary>
    public static UnityEngine.EventSystems.PointerEventData PointerDown(GameObject target)
    {
      var eventSystem = UnityEngine.EventSystems.EventSystem.current;
      return eventSystem != null ? eventSystem.PointerDown(target) : null;
    }

    /// <summary>The pressed finger moved onto target: the press's drag handler is dragged there.</summary>
    public static void Drag(UnityEngine.EventSystems.PointerEventData press, GameObject target)
    {
      UnityEngine.EventSystems.EventSystem.current.Drag(press, target);
    }

    /// <summary>The finger lifted: pointer up, and the click when it is still on what it pressed.</summary>
    public static void PointerUp(UnityEngine.EventSystems.PointerEventData press)
    {
      UnityEngine.EventSystems.EventSystem.current.PointerUp(press);
    }

    /// <summary>OnApplicationPause(paused) to every active component.</summary>
    public static void Pause(bool paused)
    {
      Runtime.SendApplicationMessage("OnApplicationPause", paused);
    }

    /// <summary>OnApplicationQuit to every active component.</summary>
    public static void Quit()
    {
      Runtime.SendApplicationMessage("OnApplicationQuit");
    }
  }
}
