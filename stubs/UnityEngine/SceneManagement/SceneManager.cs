// Stand-in for the Unity engine: UnityEngine.SceneManagement.SceneManager. Scenes are not written:
// the host registers what builds each one (Host.RegisterScene).
namespace UnityEngine.SceneManagement
{
  public static class SceneManager
  {
    /// <summary>
    /// In the next frame, destroys the open scene's objects (not those kept by
    /// DontDestroyOnLoad) and builds the named scene.
    /// </summary>
    public static void LoadScene(string sceneName)
    {
      Runtime.LoadScene(sceneName, false);
    }
  }
}
