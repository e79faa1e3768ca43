// Stand-in for Google's Play expansion-file downloader for Unity (GooglePlayDownloader): the expansion files are looked for in the folder named by GOOGLE_PLAY_OBB_PATH; nothing can be downloaded here.
// The files are named main.<version>.<package>.obb and patch.<version>.<package>.obb.
using System.IO;
using UnityEngine;

public class GooglePlayDownloader
{
  public const string PathVariable = "GOOGLE_PLAY_OBB_PATH";

  /// <summary>The folder of the expansion files, or null when the setting is not given (no storage).</summary>
  public static string GetExpansionFilePath()
  {
    var path = System.Environment.GetEnvironmentVariable(PathVariable);
    return string.IsNullOrEmpty(path) ? null : path;
  }

  /// <summary>The main expansion file in the folder, or null when it is not there.</summary>
  public static string GetMainOBBPath(string expansionFilePath)
  {
    return FindObb(expansionFilePath, "main");
  }

  /// <summary>The patch expansion file in the folder, or null when it is not there.</summary>
  public static string GetPatchOBBPath(string expansionFilePath)
  {
    return FindObb(expansionFilePath, "patch");
  }

  /// <summary>The store's download cannot be reached from here: this only logs.</summary>
  public static void FetchOBB()
  {
    Debug.Log("GooglePlayDownloader: the expansion files cannot be downloaded here; put them in the folder named by " + PathVariable + ".");
  }

  private static string FindObb(string expansionFilePath, string kind)
  {
    if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
    {
      return null;
    }
    var files = Directory.GetFiles(expansionFilePath, kind + ".*.obb");
    System.Array.Sort(files);
    return files.Length > 0 ? files[0] : null;
  }
}
