/*
 * Stores a string-to-GameObject cache in a scriptable asset as two parallel arrays, because Unity
 * does not serialize dictionaries. Save flattens a dictionary so that keys[i] and gameObjects[i]
 * come from one entry. Load rebuilds a fresh dictionary from those arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviTor.Client {

    [System.Serializable]
    public class ObjectCacheData : BaseScriptable {

        public CacheKeyData[] KeyDatas = new CacheKeyData[0];
        public string[] keys = new string[0];
        public GameObject[] gameObjects = new GameObject[0];

        [System.Serializable]
        public class CacheKeyData {
            public string Name;
            public string Key;
            public string Prefix;
        }

        protected override string defaultName {
            get { return "ObjectCacheData"; }
        }

        /// <summary>
        /// Replaces both arrays with ones sized to the dictionary; an empty dictionary leaves both
        /// arrays empty.
        /// </summary>
        public void Save(Dictionary<string, GameObject> cache) {
            var size = cache.Count;
            keys = new string[size];
            gameObjects = new GameObject[size];

            int i = 0;
            foreach (var kvp in cache) {
                keys[i] = kvp.Key;
                gameObjects[i] = kvp.Value;
                i++;
            }
        }

        public Dictionary<string, GameObject> Load() {
            var cache = new Dictionary<string, GameObject>();

            for (var i = 0; i < keys.Length; i++) {
                // Add throws on a repeated key, and gameObjects must be at least as long as keys;
                // arrays written by Save always meet both rules.
                cache.Add(keys[i], gameObjects[i]);
            }

            return cache;
        }
    }
}
