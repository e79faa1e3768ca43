// Stand-in for the Pool Manager plug-in (PathologicalGames.SpawnPool): a pool of instances per prefab; despawned instances wait inactive under the pool's object and are reused.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
  public class SpawnPool : MonoBehaviour
  {
    /// <summary>The pool's name in PoolManager.Pools; left empty, the object's name without a trailing "Pool".</summary>
    public string poolName = "";

    /// <summary>The prefab pools set up with the scene, created when the pool wakes.</summary>
    public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();

    /// <summary>The prefab pools by prefab name.</summary>
    public Dictionary<string, PrefabPool> prefabPools = new Dictionary<string, PrefabPool>();

    /// <summary>The object the despawned instances wait under.</summary>
    public Transform group { get; private set; }

    private void Awake()
    {
      group = transform;
      if (poolName == "")
      {
        poolName = group.name.EndsWith("Pool") ? group.name.Substring(0, group.name.Length - "Pool".Length) : group.name;
      }
      foreach (var prefabPool in _perPrefabPoolOptions)
      {
        CreatePrefabPool(prefabPool);
      }
      PoolManager.Pools.Add(this);
    }

    private void OnDestroy()
    {
      PoolManager.Pools.Remove(this);
      prefabPools.Clear();
    }

    /// <summary>Adds the prefab's pool and preloads its instances; a prefab is in a pool once only.</summary>
    public void CreatePrefabPool(PrefabPool prefabPool)
    {
      if (prefabPools.ContainsKey(prefabPool.prefab.name))
      {
        throw new System.Exception("Prefab '" + prefabPool.prefab.name + "' is already in SpawnPool '" + poolName + "'.");
      }
      prefabPool.spawnPool = this;
      prefabPools.Add(prefabPool.prefab.name, prefabPool);
      prefabPool.PreloadInstances();
    }

    /// <summary>An instance of the named prefab, active, under the pool's object, at the origin.</summary>
    public Transform Spawn(string prefabName)
    {
      return prefabPools[prefabName].SpawnInstance(Vector3.zero, Quaternion.identity);
    }

    /// <summary>Sends a spawned instance back to its prefab pool (inactive, under the pool's object).</summary>
    public void Despawn(Transform instance)
    {
      foreach (var prefabPool in prefabPools.Values)
      {
        if (prefabPool.spawned.Contains(instance))
        {
          prefabPool.DespawnInstance(instance);
          return;
        }
      }
      Debug.LogError("SpawnPool " + poolName + ": " + instance.name + " not found in SpawnPool");
    }

    public bool IsSpawned(Transform instance)
    {
      foreach (var prefabPool in prefabPools.Values)
      {
        if (prefabPool.spawned.Contains(instance))
        {
          return true;
        }
      }
      return false;
    }
  }
}
