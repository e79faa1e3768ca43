// Stand-in for the Unity engine: Application (a player that is playing; URLs opened and Quit are
// recorded for the host, see Host).
using System.IO;

namespace UnityEngine
{
  public static class Application
  {
    public static bool isPlaying { get { return true; } }

    public static bool isEditor { get { return false; } }

    /// <summary>The data folder of an installed player: "&lt;temp&gt;/SelviTor/SelviTor.app/Data".</summary>
    public static string dataPath
    {
      get { return Path.Combine(Path.GetTempPath(), "SelviTor", "SelviTor.app", "Data").Replace('\\', '/'); }
    }

    public static void OpenURL(string url)
    {
      Runtime.openedUrls.Add(url);
    }

    public static void Quit()
    {
      Runtime.quitRequested = true;
    }

    /// <summary>Loads the scene beside the open one (see SceneManager.LoadScene).</summary>
    public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
    {
      return Runtime.LoadScene(levelName, true);
    }
  }
}
