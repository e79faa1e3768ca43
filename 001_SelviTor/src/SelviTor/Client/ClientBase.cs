/*
 * Holds a client's object cache and picks which one to use: the serialized cache in the editor
 * outside play mode, and the runtime cache otherwise. Init creates the runtime cache. PostInit
 * then runs the refresh coroutine to completion before it adds button and event listeners, which
 * subclasses supply by overriding the empty hooks. DeserializeCache copies the serialized
 * key/object pairs and group pairs into the runtime cache, so Init must have run first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelviTor.Client
{
    public abstract class ClientBase : BaseBehaviour
    {
        protected ObjectCache objectCache;
        internal SerializedObjectCache serializedCache;

        protected CacheBase cache
        {
            get
            {
                // Holds only when the editor is not playing; the serialized cache stays null until
                // its setter is called.
                if (!Application.isPlaying && Application.isEditor)
                    return SerializedCache;
                return objectCache;
            }
        }

        internal ObjectCache ObjectCache
        {
            get { return objectCache; }
        }

        public SerializedObjectCache SerializedCache
        {
            get { return serializedCache; }
            set { serializedCache = value; }
        }

        public virtual IEnumerator Init()
        {
            objectCache = new ObjectCache();
            yield return null;
        }

        protected virtual IEnumerator PostInit()
        {
            // Waiting on the refresh means listeners are attached only after the cache has been
            // reset.
            yield return Coroutines.Start(RefreshObjectCache());

            AddButtonListeners();
            AddEventListeners();
        }

        protected virtual IEnumerator RefreshObjectCache()
        {
            objectCache.Reset();
            yield return null;
        }

        protected virtual void AddButtonListeners()
        {
        }

        protected virtual void AddEventListeners()
        {
        }

        /// <summary>
        /// objectCache is null until Init runs, so calling this earlier fails on the first pair.
        /// </summary>
        public void DeserializeCache(SerializedObjectCache serializedCache)
        {
            for (int index = 0; index < serializedCache.CachePairs.Count; ++index)
            {
                SerializedObjectCache.CachePair serializedCachePair = serializedCache.CachePairs[index];
                objectCache.Cache.Add(serializedCachePair.Key, serializedCachePair.GameObject);
            }
            for (int index = 0; index < serializedCache.GroupCachePairs.Count; ++index)
            {
                SerializedObjectCache.GroupCachePair serializedGroupCachePair = serializedCache.GroupCachePairs[index];
                objectCache.GroupCache.Add(serializedGroupCachePair.Key, serializedGroupCachePair.GameObjects);
            }
        }
    }
}
