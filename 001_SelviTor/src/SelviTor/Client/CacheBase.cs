/*
 * Maps string keys to Unity GameObjects, and separately maps keys to arrays of GameObjects. Each
 * key is formed from a prefix followed by a name. CacheBase routes its convenience overloads down
 * to the abstract five-argument TryAddToCache, which stores an object only when the transform's
 * name equals the requested name. ObjectCache keeps lookup dictionaries that are created on first
 * use. SerializedObjectCache keeps plain lists of key/object pairs that Unity can serialize, and
 * converts them to dictionaries on demand. ObjectCacheInstance is a component that forwards every
 * add to its SerializedObjectCache.
 */
using System;
using System.Collections.Generic;
using SelviTor.Engine;
using SelviTor.Utility;
using UnityEngine;

namespace SelviTor.Client
{
    [Serializable]
    public abstract class CacheBase
    {
        public abstract void Reset();
        /// <summary>
        /// Stores the transform's GameObject under the key prefix+name with no name check.
        /// </summary>
        public abstract void AddToCache(Transform transform, string name, string prefix);
        /// <summary>
        /// The two-argument overloads use no prefix, so the key is the name alone.
        /// </summary>
        public void AddToCache(Transform transform, string name)
        {
            AddToCache(transform, name, string.Empty);
        }
        public void TryAddToCache(Transform transform, string name)
        {
            TryAddToCache(transform, name, string.Empty);
        }
        /// <summary>
        /// Reads the transform's own name and GameObject, so scanning every child of a hierarchy
        /// with the same name argument caches only the child whose name matches.
        /// </summary>
        public virtual void TryAddToCache(Transform transform, string name, string prefix)
        {
            TryAddToCache(transform.name, transform.gameObject, name, prefix);
        }
        /// <summary>
        /// The name doubles as the key. For example, name "Gold" with prefix "PlayerInfo." is
        /// stored as "PlayerInfo.Gold", and only when the transform is named "Gold".
        /// </summary>
        public virtual void TryAddToCache(string transformName, GameObject gameObject, string name, string prefix)
        {
            TryAddToCache(transformName, gameObject, name, name, prefix);
        }
        /// <summary>
        /// transformName is compared with name, but the stored key is prefix+key, so a match can be
        /// cached under a key that differs from the object's name.
        /// </summary>
        public abstract void TryAddToCache(string transformName, GameObject gameObject, string name, string key, string prefix);
        public abstract void AddCacheGroup(string key, GameObject[] cacheGroup);
    }

    [Serializable]
    public class ObjectCache : CacheBase
    {
        [SerializeField]
        private Dictionary<string, GameObject> _cache;
        [SerializeField]
        private Dictionary<string, GameObject[]> _groupCache;

        /// <summary>
        /// Creates an empty dictionary whenever the field is null, so callers going through this
        /// property never see null, even after the setter assigns null.
        /// </summary>
        internal Dictionary<string, GameObject> Cache
        {
            get
            {
                if (_cache == null)
                {
                    _cache = new Dictionary<string, GameObject>();
                }

                return _cache;
            }
            set { _cache = value; }
        }
        internal Dictionary<string, GameObject[]> GroupCache
        {
            get
            {
                if (_groupCache == null)
                {
                    _groupCache = new Dictionary<string, GameObject[]>();
                }

                return _groupCache;
            }
            set { _groupCache = value; }
        }

        public override void Reset()
        {
            // Empties both maps but keeps the same dictionary instances.
            Cache.Clear();
            GroupCache.Clear();
        }
        public override void AddToCache(Transform transform, string name, string prefix)
        {
            // Dictionary.Add throws ArgumentException if prefix+name is already present, so adding
            // the same key twice fails.
            Cache.Add(Str.Format("{0}{1}", prefix, name), transform.gameObject);
        }
        public override void TryAddToCache(string transformName, GameObject gameObject, string name, string key, string prefix)
        {
            // Nothing is stored when the names differ. If two matching transforms share a name,
            // the second Add throws on the duplicate key.
            if (string.Equals(transformName, name))
            {
                Cache.Add(Str.Format("{0}{1}", prefix, key), gameObject);
            }
        }
        public override void AddCacheGroup(string key, GameObject[] cacheGroup)
        {
            GroupCache.Add(key, cacheGroup);
        }

        /// <summary>
        /// A miss is logged through ClientHandler.LogException instead of thrown, and the method
        /// returns null.
        /// </summary>
        public GameObject GetCachedObject(string key)
        {
            GameObject objectToReturn;

            if (Cache.TryGetValue(key, out objectToReturn))
            {
                return objectToReturn;
            }
            else
            {
                ArgumentException ex = new ArgumentException(Str.Format("Couldn't find a cached object with key {0}", key));
                ClientHandler.LogException(ex);
                return null;
            }
        }
        public bool TryGetCachedObject(string key, out GameObject cachedObject)
        {
            return Cache.TryGetValue(key, out cachedObject);
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown key, unlike the logging
        /// single-object lookup.
        /// </summary>
        public GameObject[] GetGroupCache(string key)
        {
            return GroupCache[key];
        }
        /// <summary>
        /// Shares its name with the single-object TryGetCachedObject. The GameObject[] out
        /// parameter selects this overload, which searches the group map.
        /// </summary>
        public bool TryGetCachedObject(string key, out GameObject[] cachedGroup)
        {
            return GroupCache.TryGetValue(key, out cachedGroup);
        }
    }

    public class ObjectCacheInstance : MonoBehaviour
    {
        public SerializedObjectCache SerializedCache = new SerializedObjectCache();

        public void AddToCache(Transform transform, string name, string prefix)
        {
            SerializedCache.AddToCache(transform, name, prefix);
        }
        public void TryAddToCache(Transform transform, string name, string prefix)
        {
            TryAddToCache(transform.name, transform.gameObject, name, prefix);
        }
        public void TryAddToCache(string transformName, GameObject gameObject, string name, string prefix)
        {
            TryAddToCache(transformName, gameObject, name, name, prefix);
        }
        /// <summary>
        /// Checks the name here and then again inside SerializedCache. Both checks compare the same
        /// strings, so the result matches the one-check path.
        /// </summary>
        public void TryAddToCache(string transformName, GameObject gameObject, string name, string key, string prefix)
        {
            if (string.Equals(transformName, name))
            {
                SerializedCache.TryAddToCache(transformName, gameObject, name, key, prefix);
            }
        }
        public void AddCacheGroup(string key, GameObject[] cacheGroup)
        {
            SerializedCache.AddCacheGroup(key, cacheGroup);
        }

        /// <summary>
        /// True only when both the single-object list and the group list are empty.
        /// </summary>
        public bool IsCacheEmpty { get { return SerializedCache.CachePairs.Count == 0 && SerializedCache.GroupCachePairs.Count == 0; } }
    }

    [Serializable]
    public class SerializedObjectCache : CacheBase
    {
        [Serializable]
        public class CachePair
        {
            public string Key;
            public GameObject GameObject;

            public CachePair(string key, GameObject gameObject)
            {
                Key = key;
                GameObject = gameObject;
            }
        }
        [Serializable]
        public class GroupCachePair
        {
            public string Key;
            public GameObject[] GameObjects;

            public GroupCachePair(string key, GameObject[] gameObjects)
            {
                Key = key;
                GameObjects = gameObjects;
            }
        }

        /// <summary>
        /// Lists keep pairs in insertion order and accept duplicate keys. Duplicates only cause a
        /// failure later, when the pairs are converted to a dictionary.
        /// </summary>
        public List<CachePair> CachePairs = new List<CachePair>();
        public List<GroupCachePair> GroupCachePairs = new List<GroupCachePair>();

        public override void Reset()
        {
            CachePairs.Clear();
            GroupCachePairs.Clear();
        }
        public override void AddToCache(Transform transform, string name, string prefix)
        {
            CachePair pair = new CachePair(Str.Format("{0}{1}", prefix, name), transform.gameObject);
            CachePairs.Add(pair);
        }
        public override void TryAddToCache(string transformName, GameObject gameObject, string name, string key, string prefix)
        {
            if(string.Equals(transformName, name))
            {
                CachePair pair = new CachePair(Str.Format("{0}{1}", prefix, key), gameObject);
                CachePairs.Add(pair);
            }
        }
        public override void AddCacheGroup(string key, GameObject[] cacheGroup)
        {
            GroupCachePair pair = new GroupCachePair(key, cacheGroup);
            GroupCachePairs.Add(pair);
        }

        /// <summary>
        /// Builds a new dictionary on every call, and an empty list gives an empty dictionary. A
        /// key that appears twice in CachePairs makes Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, GameObject> PairsToDictionary()
        {
            Dictionary<string, GameObject> dictionary = new Dictionary<string, GameObject>();

            for(int i = 0; i < CachePairs.Count; i++)
            {
                CachePair pair = CachePairs[i];
                dictionary.Add(pair.Key, pair.GameObject);
            }
            return dictionary;
        }
        public Dictionary<string, GameObject[]> GroupsToDictionary()
        {
            Dictionary<string, GameObject[]> dictionary = new Dictionary<string, GameObject[]>();

            for (int i = 0; i < GroupCachePairs.Count; i++)
            {
                GroupCachePair pair = GroupCachePairs[i];
                dictionary.Add(pair.Key, pair.GameObjects);
            }
            return dictionary;
        }
    }

}
