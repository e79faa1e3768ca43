// Stand-in for the Pool Manager plug-in (PathologicalGames.PrefabPool): the spawned and despawned instances of one prefab in a SpawnPool.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
  public class PrefabPool
  {
    public Transform prefab;

    /// <summary>How many instances are made (despawned) when the pool is created.</summary>
    public int preloadAmount = 1;

    /// <summary>Kept as set: the plug-in spreads preloading over frames only when asked to, which the game never does, so all are made at once.</summary>
    public int preloadFrames = 2;

    public readonly List<Transform> spawned = new List<Transform>();
    public readonly List<Transform> despawned = new List<Transform>();

    internal SpawnPool spawnPool;

    public PrefabPool(Transform prefab)
    {
      this.prefab = prefab;
    }

    private int totalCount
    {
      get { return spawned.Count + despawned.Count; }
    }

    /// <summary>Destroys one despawned instance and forgets it.</summary>
    public void DestroyDespawned(Transform instance)
    {
      if (despawned.Remove(instance))
      {
        Object.Destroy(instance.gameObject);
      }
    }

    internal void PreloadInstances()
    {
      while (totalCount < preloadAmount)
      {
        var instance = NewInstance();
        despawned.Add(instance);
        instance.gameObject.SetActive(false);
      }
    }

    /// <summary>Reuses the oldest despawned instance, or makes a new one when none waits.</summary>
    internal Transform SpawnInstance(Vector3 position, Quaternion rotation)
    {
      Transform instance;
      if (despawned.Count == 0)
      {
        instance = NewInstance();
      }
      else
      {
        instance = despawned[0];
        despawned.RemoveAt(0);
      }
      spawned.Add(instance);
      instance.SetParent(spawnPool.group);
      instance.position = position;
      instance.rotation = rotation;
      instance.gameObject.SetActive(true);
      return instance;
    }

    internal void DespawnInstance(Transform instance)
    {
      spawned.Remove(instance);
      despawned.Add(instance);
      instance.gameObject.SetActive(false);
      instance.SetParent(spawnPool.group);
    }

    /// <summary>A clone of the prefab under the pool's object, named after the prefab and its number ("Effect001").</summary>
    private Transform NewInstance()
    {
      var instance = ((GameObject)Object.Instantiate(prefab.gameObject)).transform;
      instance.gameObject.name = prefab.name + (totalCount + 1).ToString("#000");
      instance.SetParent(spawnPool.group);
      return instance;
    }
  }
}
