/*
 * Scriptable asset that holds a string-keyed dictionary of Unity object references in objectRefs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelviTor.Client {

    [System.Serializable]
    public class ObjectRefContainer : BaseScriptable {

        public Dictionary<string, Object> objectRefs = new Dictionary<string, Object>();

        protected override string defaultName {
            get { return "ObjectCacheData"; }
        }
    }
}
