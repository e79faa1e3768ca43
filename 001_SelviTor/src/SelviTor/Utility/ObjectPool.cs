using System;
using System.Collections.Generic;
using System.Collections;
using SelviTor.Client;
using UnityEngine;

namespace SelviTor.Utility
{
    /// <summary>
    /// Keeps inactive instances per string id under one root object. Tracks which prototype belongs
    /// to which id, and which live instance came from which pool, so it can be returned later.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        static ObjectPool _instance;

        /// <summary>
        /// The root object for the pool
        /// </summary>
        Transform pool;

        /// <summary>
        /// Stores all object pools that has been initialized
        /// </summary>
        Dictionary<string, List<GameObject>> poolLists = new Dictionary<string, List<GameObject>>();

        /// <summary>
        /// Indicates the size of each pool
        /// </summary>
        Dictionary<string, int> poolBufferSizes = new Dictionary<string, int>();

        /// <summary>
        /// Stores all assigned object IDs
        /// </summary>
        Dictionary<GameObject, string> objectIds = new Dictionary<GameObject, string>();

        /// <summary>
        /// Stores all instantiated objects from this class in order to retrieve asssigned object ids quickly when calling 'Destroy'.
        /// </summary>
        Dictionary<GameObject, string> instantiatedObjects = new Dictionary<GameObject, string>();

        #region Public properties
        public static ObjectPool Instance
        {
            get
            {
                // Found lazily with FindObjectOfType. Returns null if no ObjectPool is in the
                // scene.
                if (_instance == null)
                    _instance = FindObjectOfType<ObjectPool>();

                return _instance;
            }
        }
        #endregion

        #region Unity events
        void Awake()
        {
            pool = new GameObject("Object Pool").transform;
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Initializes an object pool for the specified object and object id.  
        /// </summary>
        public void InitializePool(GameObject original, string objectId, int poolSize = 5, int bufferSize = 2)
        {
            if (original == null)
            {
                ArgumentNullException e = new ArgumentNullException("original", "Failed to initialize pool, object is null!");
                ClientHandler.LogException(e);
                return;
            }

            if (string.IsNullOrEmpty(objectId))
            {
                ArgumentNullException e = new ArgumentNullException("objectId", "Failed to initialize pool for object " + original + ", " +
                    "'objectId' can't be null or empty!");
                ClientHandler.LogException(e);
                return;
            }

            if (poolLists.ContainsKey(objectId))
            {
                ClientHandler.LogWarning("Failed to initialize pool for object " + original + ", pool already exists for the Id '" + objectId + "'!");
                return;
            }

            if (poolSize <= 0)
            {
                ClientHandler.LogWarning("Can't initialize pool with size of " + poolSize + ", using default size instead.");
                poolSize = 5;
            }

            // Create the pool
            List<GameObject> objects = new List<GameObject>();

            for (int i = 0; i < poolSize; i++)
            {
                GameObject newObj = Instantiate(original);
                newObj.name = original.name;
                newObj.SetActive(false);
                newObj.transform.SetParent(pool);
                objects.Add(newObj);
            }

            // Add the pool to the dictionaries
            poolLists.Add(objectId, objects);

            // A buffer size of at least 1 makes InstantiateOP top up the pool before it runs
            // empty, so objectPool[0] below always has an element.
            poolBufferSizes.Add(objectId, Mathf.Max(1, bufferSize)); // Min buffer size of 1
            objectIds.Add(original, objectId);
        }

        /// <summary>
        /// Increases the pool size for the pool with the specified object id.
        /// </summary>
        public void IncreasePoolSize(string objectId, int amount = 5)
        {
            if (string.IsNullOrEmpty(objectId))
            {
                ClientHandler.LogWarning("Failed to increase pool size, objectId is null or empty!");
                return;
            }

            if (!poolLists.ContainsKey(objectId))
            {
                ClientHandler.LogWarning("Failed to increase pool size, no object pool exists for the Id '" + objectId + "'!");
                return;
            }

            // New copies are cloned from a pooled instance when one exists, otherwise from the
            // registered original.
            GameObject prefab = null;
            if (poolLists[objectId].Count > 0)
            {
                prefab = poolLists[objectId][0];
            }
            else
            {
                foreach (var pair in objectIds)
                {
                    if (pair.Value == objectId)
                    {
                        prefab = pair.Key;
                        break;
                    }
                }
            }
            for (int i = 0; i < amount; i++)
            {
                var newObj = GameObject.Instantiate(prefab);
                newObj.SetActive(false);
                newObj.transform.SetParent(pool);
                poolLists[objectId].Add(newObj);
            }
        }

        public GameObject InstantiateOP(string objectId)
        {
            return InstantiateOP(objectId, Vector3.zero, Quaternion.identity);
        }
        public GameObject InstantiateOP(string objectId, Vector3 position, Quaternion rotation)
        {
            // Merge 'none' hit effect with 'mellee' hit effect
            if (objectId == "AbilityNoneHitEffect")
            {
                objectId = "AbilityMeleeHitEffect";
            }

            GameObject objectInstance = null;
            List<GameObject> objectPool;
            if (poolLists.TryGetValue(objectId, out objectPool))
            {
                // Add object and remove from pool
                objectInstance = objectPool[0];

                objectInstance.SetActive(true);
                objectInstance.transform.position = position;
                objectInstance.transform.rotation = rotation;
                objectPool.RemoveAt(0);

                // Add throws if this instance is already registered, so every instance must be
                // returned through DestroyOP before it is handed out again.
                instantiatedObjects.Add(objectInstance, objectId);

                // If the pool size is below the buffer size,
                // try to auto increase the pool size to avoid having an empty pool
                if(objectPool.Count < poolBufferSizes[objectId])
                {
                    IncreasePoolSize(objectId, poolBufferSizes[objectId]);
                }
            }
            else
            {
                ClientHandler.LogError("Failed to instantiate gameObject, no object pool with id '" + objectId + " could be found!");
                return null;
            }

            // Return requested object instance
            return objectInstance;
        }
        public GameObject InstantiateOP(GameObject original)
        {
            return InstantiateOP(original, Vector3.zero, Quaternion.identity);
        }
        public GameObject InstantiateOP(GameObject original, Vector3 position, Quaternion rotation)
        {
            string objectId;
            if (objectIds.TryGetValue(original, out objectId))
            {
                return InstantiateOP(objectId, position, rotation);
            }
            else
            {
                ClientHandler.LogError("Failed to instantiate gameObject " + original + ", no pool id could be found. Make sure to initialize " +
                    "a pool for game objects before trying to instantiating from an object pool!");
            }
            return null;
        }

        public void DestroyOP(GameObject gameObject, float delay = 0.0f)
        {
            string id = string.Empty;
            if(instantiatedObjects.TryGetValue(gameObject, out id))
            {
                // Pooled instances are deactivated and put back into their list after the delay
                // instead of being destroyed. Objects that did not come from a pool are destroyed
                // normally.
                StartCoroutine(DestroyWDelay(gameObject, id, delay));
            }
            else
            {
                GameObject.Destroy(gameObject, delay);
            }
        }

        IEnumerator DestroyWDelay(GameObject gameObject, string id, float delay = 0.0f)
        {
            yield return new WaitForSeconds(delay);

            // The object may have been destroyed while the delay was running; then it stays in
            // instantiatedObjects.
            if (gameObject == null)
                yield break;

            // Remove from instantiated objects; if it was already returned, leave it alone
            if (!instantiatedObjects.Remove(gameObject))
                yield break;

            gameObject.SetActive(false);
            gameObject.transform.SetParent(pool);

            // Add object to the pool again
            poolLists[id].Add(gameObject);
        }

        public bool PoolExists(string objectId)
        {
           return poolLists.ContainsKey(objectId);
        }

        /// <summary>
        /// Returns all object in the pool with the specified Id
        /// </summary>
        public GameObject[] GetPoolObjects(string objectId)
        {
            // Returns a copy of the currently idle instances; items handed out are not in it.
            List<GameObject> pool;
            if (poolLists.TryGetValue(objectId, out pool))
            {
                return pool.ToArray();
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
