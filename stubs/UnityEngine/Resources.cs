// Stand-in for the Unity engine: Resources. The game has no assets here: the host registers its
// prefabs (Resources.Register, stand-in API), and art asked for (sprites, fonts, sounds, ...) is a
// blank object of the asked type. Prefabs may also be plain-text files (.txt) in the folder named by
// the setting UNITY_RESOURCES_PATH: an indented tree of object names, each with its components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  public static class Resources
  {
    private static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();
    private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
    private static bool folderRead;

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
      ReadFolder();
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
      ReadFolder();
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

    /// <summary>
    /// Registers each .txt file under UNITY_RESOURCES_PATH as a prefab at its path. A line is
    /// "Name: Component Field=Value ..., Component ..."; two more spaces of indent make a child;
    /// a name starting with "-" is an inactive object. A value "@Name" refers to the prefab's
    /// object of that name (or its component of the field's type); "@A;@B" fills an array field,
    /// "A;B" an array of enum values; "X;Y" is a Vector2. A state machine behaviour named there goes to the object's Animator
    /// (Animator.Behaviours).
    /// </summary>
    private static void ReadFolder()
    {
      var root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
      if (folderRead || string.IsNullOrEmpty(root)) return;
      folderRead = true;
      var creating = Host.CreatingAssets;
      Host.CreatingAssets = true;
      foreach (var file in Directory.GetFiles(root, "*.txt", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
      {
        var path = Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/');
        var parents = new List<Transform>();
        GameObject prefab = null;
        references = new List<Action<GameObject>>();
        foreach (var line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0))
        {
          int depth = (line.Length - line.TrimStart().Length) / 2;
          var parts = line.Trim().Split(new[] { ':' }, 2);
          var name = parts[0].Trim();
          var go = new GameObject(name.TrimStart('-'), true);
          if (name.StartsWith("-")) go.m_ActiveSelf = false;
          if (depth > 0) go.transform.SetParent(parents[depth - 1], false);
          else prefab = go;
          parents.RemoveRange(depth, parents.Count - depth);
          parents.Add(go.transform);
          if (parts.Length > 1)
            foreach (var spec in parts[1].Split(',').Where(c => c.Trim().Length > 0))
              AddComponent(go, spec.Trim().Split(' '));
        }
        foreach (var reference in references) reference(prefab);
        Register(path, prefab);
      }
      Host.CreatingAssets = creating;
    }

    private static List<Action<GameObject>> references;

    private static void AddComponent(GameObject go, string[] spec)
    {
      var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
        .Where(t => (typeof(Component).IsAssignableFrom(t) || typeof(StateMachineBehaviour).IsAssignableFrom(t)) && (t.Name == spec[0] || t.FullName == spec[0])).ToList();
      if (types.Count != 1) throw new ArgumentException("no single component type " + spec[0] + " for " + go.name);
      object component;
      if (typeof(StateMachineBehaviour).IsAssignableFrom(types[0]))
      {
        var animator = go.GetComponent<Animator>();
        component = Activator.CreateInstance(types[0], true);
        animator.Behaviours = animator.Behaviours.Concat(new[] { (StateMachineBehaviour)component }).ToArray();
      }
      else component = go.GetComponent(types[0]) ?? go.AddComponent(types[0]);
      Deserialise(component, 0);
      foreach (var pair in spec.Skip(1).Select(f => f.Split(new[] { '=' }, 2)))
      {
        var field = types[0].GetField(pair[0]);
        var property = field == null ? types[0].GetProperty(pair[0]) : null;
        var type = field != null ? field.FieldType : property.PropertyType;
        if (pair[1].StartsWith("@"))
        {
          references.Add(prefab =>
          {
            Func<string, Type, object> refer = (name, t) =>
            {
              var target = prefab.GetComponentsInChildren<Transform>(true).First(c => c.name == name.Substring(1)).gameObject;
              return t.IsAssignableFrom(typeof(GameObject)) ? target : (object)target.GetComponent(t);
            };
            object referred;
            if (type.IsArray)
            {
              // An array of references: "@A;@B".
              var names = pair[1].Split(';');
              var array = Array.CreateInstance(type.GetElementType(), names.Length);
              for (int i = 0; i < names.Length; i++) array.SetValue(refer(names[i], type.GetElementType()), i);
              referred = array;
            }
            else referred = refer(pair[1], type);
            if (field != null) field.SetValue(component, referred);
            else property.SetValue(component, referred);
          });
          continue;
        }
        var xy = pair[1].Split(';');
        if (type.IsArray && type.GetElementType().IsEnum)
        {
          var values = Array.CreateInstance(type.GetElementType(), xy.Length);
          for (int i = 0; i < xy.Length; i++) values.SetValue(Enum.Parse(type.GetElementType(), xy[i]), i);
          field.SetValue(component, values);
          continue;
        }
        var value = type.IsEnum ? Enum.Parse(type, pair[1]) : type == typeof(Vector2) ? new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture)) : Convert.ChangeType(pair[1], type, System.Globalization.CultureInfo.InvariantCulture);
        if (field != null) field.SetValue(component, value);
        else property.SetValue(component, value);
      }
    }

    /// <summary>What Unity's deserialisation leaves in serialised fields not set: empty arrays, lists and strings, new serialisable objects.</summary>
    private static void Deserialise(object target, int depth)
    {
      foreach (var field in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
      {
        if (field.GetValue(target) != null || field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) || field.IsDefined(typeof(NonSerializedAttribute), true)) continue;
        var type = field.FieldType;
        if (type == typeof(string)) field.SetValue(target, "");
        else if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
        else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(target, Activator.CreateInstance(type));
        else if (type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && depth < 5 && type.GetConstructor(Type.EmptyTypes) != null)
        {
          var value = Activator.CreateInstance(type);
          Deserialise(value, depth + 1);
          field.SetValue(target, value);
        }
      }
    }

    internal static void Clear()
    {
      assets.Clear();
      placeholders.Clear();
      folderRead = false;
    }
  }
}
