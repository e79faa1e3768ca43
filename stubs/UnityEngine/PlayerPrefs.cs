// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, kept in a file: the path in
// UNITY_PLAYERPREFS_PATH, else unity-playerprefs.json in the temp folder. Written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    public const string PathVariable = "UNITY_PLAYERPREFS_PATH";

    // key -> [type ("int", "float" or "string"), value]
    private static Dictionary<string, string[]> values;
    private static string loadedPath;

    private static string FilePath
    {
      get
      {
        var path = Environment.GetEnvironmentVariable(PathVariable);
        return string.IsNullOrEmpty(path) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-playerprefs.json") : path;
      }
    }

    /// <summary>The values of the current file (read again when the path setting changes).</summary>
    private static Dictionary<string, string[]> Values
    {
      get
      {
        var path = FilePath;
        if (values == null || path != loadedPath)
        {
          values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path))
            : new Dictionary<string, string[]>();
          loadedPath = path;
        }
        return values;
      }
    }

    private static string Get(string key, string type)
    {
      string[] entry;
      return Values.TryGetValue(key, out entry) && entry[0] == type ? entry[1] : null;
    }

    private static void Set(string key, string type, string value)
    {
      Values[key] = new[] { type, value };
      Save();
    }

    public static bool HasKey(string key) { return Values.ContainsKey(key); }

    public static void DeleteKey(string key)
    {
      if (Values.Remove(key)) Save();
    }

    public static string GetString(string key) { return GetString(key, string.Empty); }
    public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
    public static void SetString(string key, string value) { Set(key, "string", value); }

    public static int GetInt(string key) { return GetInt(key, 0); }
    public static int GetInt(string key, int defaultValue)
    {
      var value = Get(key, "int");
      return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
    }
    public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }

    public static float GetFloat(string key) { return GetFloat(key, 0f); }
    public static float GetFloat(string key, float defaultValue)
    {
      var value = Get(key, "float");
      return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
    }
    public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }

    /// <summary>Writes the values to the file.</summary>
    public static void Save()
    {
      var values = Values;
      var dir = System.IO.Path.GetDirectoryName(loadedPath);
      if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
      File.WriteAllText(loadedPath, JsonSerializer.Serialize(values));
    }
  }
}
