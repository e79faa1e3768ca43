// Stand-in for the Unity engine: Resources. The game has no assets here: the host registers its
// prefabs (Resources.Register, stand-in API), and art asked for (sprites, fonts, sounds, ...) is a
// blank object of the asked type.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  public static class Resources
  {
    private static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();
    private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

    /// <summary>
    /// Stand-in API, not Unity's: makes asset loadable at path (as under a Resources folder,
    /// without extension). A GameObject or component leaves the scene and becomes a prefab.
    /// </summary>
    public static void Register(string path, Object asset)
    {
      assets.Add(new KeyValuePair<string, Object>(path, asset));
      var go = asset as GameObject ?? (asset is Component ? ((Component)asset).gameObject : null);
      if (go != null)
        Runtime.MarkAsset(go);
    }

    /// <summary>The asset at path of that type (a prefab's component of that type), a blank art object, or null.</summary>
    public static Object Load(string path, Type systemTypeInstance)
    {
      foreach (var pair in assets)
      {
        if (pair.Key != path) continue;
        var match = Match(pair.Value, systemTypeInstance);
        if (match != null) return match;
      }
      return Placeholder(path, systemTypeInstance);
    }

    /// <summary>The assets of that type at path, or in the folder path and below.</summary>
    public static Object[] LoadAll(string path, Type systemTypeInstance)
    {
      var folder = path.TrimEnd('/');
      var result = new List<Object>();
      foreach (var pair in assets)
      {
        if (folder.Length > 0 && pair.Key != folder && !pair.Key.StartsWith(folder + "/")) continue;
        var match = Match(pair.Value, systemTypeInstance);
        if (match != null) result.Add(match);
      }
      return result.ToArray();
    }

    public static AsyncOperation UnloadUnusedAssets()
    {
      return new AsyncOperation { isDone = true, progress = 1f };
    }

    private static Object Match(Object asset, Type type)
    {
      if (asset == null) return null;
      if (type.IsInstanceOfType(asset)) return asset;
      var go = asset as GameObject;
      if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface))
        return go.GetComponent(type);
      return null;
    }

    /// <summary>Art: the same blank object for each path and type, named after the file.</summary>
    private static Object Placeholder(string path, Type type)
    {
      if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) || !typeof(Object).IsAssignableFrom(type))
        return null;
      var key = type.FullName + ":" + path;
      Object placeholder;
      if (!placeholders.TryGetValue(key, out placeholder))
      {
        var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        placeholder = (Object)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type));
        placeholder.name = path.Substring(path.LastIndexOf('/') + 1);
        placeholders[key] = placeholder;
      }
      return placeholder;
    }

    internal static void Clear()
    {
      assets.Clear();
      placeholders.Clear();
    }
  }
}
