// Stand-in for the Pool Manager plug-in (PathologicalGames.PoolManager): the scene's spawn pools by name.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
  public static class PoolManager
  {
    public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
  }

  /// <summary>The spawn pools by pool name; a pool enters when it wakes and leaves when it is destroyed.</summary>
  public class SpawnPoolsDict
  {
    private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

    public SpawnPool this[string poolName]
    {
      get { return pools[poolName]; }
    }

    public bool ContainsKey(string poolName)
    {
      return pools.ContainsKey(poolName);
    }

    /// <summary>Makes a new object "(poolName)Pool" carrying a SpawnPool, which registers itself as poolName.</summary>
    public SpawnPool Create(string poolName)
    {
      var owner = new GameObject(poolName + "Pool");
      return owner.AddComponent<SpawnPool>();
    }

    internal void Add(SpawnPool spawnPool)
    {
      if (pools.ContainsKey(spawnPool.poolName))
      {
        Debug.LogError("A pool with the name '" + spawnPool.poolName + "' already exists.");
        return;
      }
      pools.Add(spawnPool.poolName, spawnPool);
    }

    internal void Remove(SpawnPool spawnPool)
    {
      SpawnPool registered;
      if (pools.TryGetValue(spawnPool.poolName, out registered) && registered == spawnPool)
      {
        pools.Remove(spawnPool.poolName);
      }
    }
  }
}
