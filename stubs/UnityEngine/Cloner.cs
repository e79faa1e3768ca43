// Stand-in for the Unity engine: what Object.Instantiate does inside (not Unity API): copies a
// hierarchy as Unity's serialiser would. Game classes copy their public and [SerializeField] fields
// of serialisable types; the engine's own classes copy all their fields but [NonSerialized] ones.
// References to objects inside the copied hierarchy point at their copies; others are shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  internal static class Cloner
  {
    private static readonly Assembly Engine = typeof(Object).Assembly;
    private static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new Dictionary<Type, FieldInfo[]>();
    private static readonly Dictionary<Type, bool> plainTypes = new Dictionary<Type, bool>();

    internal static Object Clone(Object original)
    {
      if (original == null)
        throw new ArgumentException("The Object you want to instantiate is null.");
      var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      var go = original as GameObject;
      var component = original as Component;
      if (go != null || component != null)
      {
        var pairs = new List<KeyValuePair<Component, Component>>();
        var clone = CloneStructure(go ?? component.gameObject, null, map, pairs);
        clone.name = clone.name + "(Clone)";
        foreach (var pair in pairs)
          CopyFields(pair.Key, pair.Value, map);
        Runtime.ActivateHierarchy(clone.transform);
        return go != null ? clone : (Object)map[component];
      }
      var copy = (Object)NewInstance(original.GetType());
      map[original] = copy;
      CopyFields(original, copy, map);
      copy.name = original.name + "(Clone)";
      return copy;
    }

    private static GameObject CloneStructure(GameObject original, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
    {
      var clone = new GameObject(original.name, original.transform is RectTransform);
      clone.m_ActiveSelf = original.m_ActiveSelf;
      clone.layer = original.layer;
      clone.hideFlags = original.hideFlags;
      map[original] = clone;
      var t = clone.transform;
      map[original.transform] = t;
      pairs.Add(new KeyValuePair<Component, Component>(original.transform, t));
      if (parent != null)
      {
        t.m_Parent = parent;
        parent.m_Children.Add(t);
      }
      foreach (var c in original.m_Components)
      {
        if (c is Transform) continue;
        var cc = (Component)NewInstance(c.GetType());
        cc.m_GameObject = clone;
        clone.m_Components.Add(cc);
        map[c] = cc;
        pairs.Add(new KeyValuePair<Component, Component>(c, cc));
      }
      foreach (var child in original.transform.m_Children)
        CloneStructure(child.gameObject, t, map, pairs);
      return clone;
    }

    private static object NewInstance(Type type)
    {
      var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
    }

    private static void CopyFields(object source, object target, Dictionary<object, object> map)
    {
      for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
        foreach (var field in FieldsOf(type))
          field.SetValue(target, CopyValue(field.GetValue(source), map));
    }

    /// <summary>The instance fields declared by type that a copy carries over.</summary>
    private static FieldInfo[] FieldsOf(Type type)
    {
      FieldInfo[] fields;
      if (fieldsByType.TryGetValue(type, out fields)) return fields;
      var list = new List<FieldInfo>();
      bool engine = type.Assembly == Engine;
      foreach (var f in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
      {
        if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
        if (!engine && !type.IsValueType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType))) continue;
        list.Add(f);
      }
      fields = list.ToArray();
      fieldsByType[type] = fields;
      return fields;
    }

    /// <summary>Unity's rule for a game class's field.</summary>
    private static bool IsSerializable(Type t)
    {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
      if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
      if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
      if (t.Assembly == Engine) return !typeof(YieldInstruction).IsAssignableFrom(t);
      if (t.Assembly == typeof(object).Assembly || t.IsAbstract) return false;
      return (t.Attributes & TypeAttributes.Serializable) != 0;
    }

    private static object CopyValue(object value, Dictionary<object, object> map)
    {
      // A null value stays null here; when Unity copies a null field of a plain [Serializable]
      // class, it fills that field with a new instance.
      if (value == null) return null;
      var o = value as Object;
      object copy;
      if (o != null) return map.TryGetValue(o, out copy) ? copy : o;
      var type = value.GetType();
      if (type.IsPrimitive || type.IsEnum || value is string || value is Type || value is MemberInfo) return value;
      if (type.IsValueType)
      {
        if (IsPlain(type)) return value;
        copy = RuntimeHelpers.GetUninitializedObject(type);
        CopyFields(value, copy, map);
        return copy;
      }
      // A value reached twice through the hierarchy gives one shared copy here, and cycles are
      // followed through the map. Unity's serializer copies a plain [Serializable] class inline at
      // each field, so shared references become separate copies.
      if (map.TryGetValue(value, out copy)) return copy;
      var array = value as Array;
      if (array != null)
      {
        if (array.Rank != 1) return value;
        var newArray = Array.CreateInstance(type.GetElementType(), array.Length);
        map[value] = newArray;
        for (int i = 0; i < array.Length; i++)
          newArray.SetValue(CopyValue(array.GetValue(i), map), i);
        return newArray;
      }
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
      {
        var list = (IList)Activator.CreateInstance(type);
        map[value] = list;
        foreach (var item in (IList)value)
          list.Add(CopyValue(item, map));
        return list;
      }
      var dictionary = value as IDictionary;
      if (dictionary != null && type.GetConstructor(Type.EmptyTypes) != null)
      {
        var newDictionary = (IDictionary)Activator.CreateInstance(type);
        map[value] = newDictionary;
        foreach (DictionaryEntry entry in dictionary)
          newDictionary[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
        return newDictionary;
      }
      if (type.Assembly == Engine || (type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly)
      {
        // The copy has the value's runtime type, so a subclass keeps its type and fields. Unity
        // serializes a plain class field as its declared type, so a subclass's extra fields are
        // dropped.
        copy = NewInstance(type);
        map[value] = copy;
        CopyFields(value, copy, map);
        return copy;
      }
      return value;
    }

    /// <summary>A struct holding no references, copied by assignment.</summary>
    private static bool IsPlain(Type type)
    {
      bool plain;
      if (plainTypes.TryGetValue(type, out plain)) return plain;
      plain = true;
      foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
      {
        var ft = f.FieldType;
        if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != type && IsPlain(ft))))
        {
          plain = false;
          break;
        }
      }
      plainTypes[type] = plain;
      return plain;
    }
  }
}
