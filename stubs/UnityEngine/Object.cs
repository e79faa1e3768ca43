// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform). Shells to be completed from the callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Object
  {
    public string name { get; set; }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
  }

  public class Behaviour : Component
  {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour
  {
  }

  public class GameObject : Object
  {
    public Transform transform { get; internal set; }
  }

  public class Transform : Component
  {
  }

  public class RectTransform : Transform
  {
  }
}
