/*
 * PooledInstance records which pool a spawned object belongs to and which nested instances depend
 * on it. Despawn first despawns the nested instances. It then strips any BattleActor component and
 * hides that object's "ManaEffect" descendant. Finally it returns the object to the named
 * PoolManager pool, or destroys it when no such pool is registered.
 */
using SelviTor.Client;
using SelviTor.Client.Battle;
using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;

namespace SelviTor.Utility
{
    public class PoolManagerUtilities
    {
    }

    public class PooledInstance : MonoBehaviour
    {
        public string PoolName;

        public PooledInstance ParentInstance;
        protected List<PooledInstance> nestedInstances = new List<PooledInstance>();

        /// <summary>
        /// Belongs to no pool, so Despawn destroys the object.
        /// </summary>
        public void Init()
        {
            Init(string.Empty);
        }

        /// <summary>
        /// Clears the nested list but leaves ParentInstance as it was.
        /// </summary>
        public void Init(string poolName)
        {
            PoolName = poolName;
            nestedInstances.Clear();
        }

        /// <summary>
        /// Registers with the parent, so the parent's Despawn also despawns this instance.
        /// </summary>
        public void Init(string poolName, PooledInstance parentInstance)
        {
            Init(poolName);
            ParentInstance = parentInstance;
            ParentInstance.AddNestedInstance(this);
        }

        public void AddNestedInstance(PooledInstance instance)
        {
            nestedInstances.Add(instance);
        }

        /// <summary>
        /// Nested instances are despawned before the list is cleared and before this object itself
        /// is returned or destroyed.
        /// </summary>
        public void Despawn()
        {
            foreach (PooledInstance instance in nestedInstances)
            {
                instance.Despawn();
            }

            nestedInstances.Clear();

            RemoveComponents();

            if (PoolManager.Pools.ContainsKey(PoolName))
            {
                PoolManager.Pools[PoolName].Despawn(transform);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        protected void RemoveComponents()
        {
            Component component = gameObject.GetComponent<BattleActor>();
            if (component != null)
            {
                // Requires a descendant named "ManaEffect" whenever a BattleActor is present.
                ExtensionUtils.FindRecursiveBreadthFirst(component.transform, "ManaEffect").gameObject.SetActive(false);
                Destroy(component);
            }
        }
    }
}
