/*
 * Base for markers registered under every entry of Ids, so refreshing any one of those ids also
 * reaches this marker.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public abstract class CombinedMarker : Marker
    {
        public string[] Ids;

        public override void Awake()
        {
            markerManager.AddMarker(this);
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // This resolves to the RemoveMarker(Marker) overload, which scans every id list and so
            // removes the marker from all of them.
            markerManager.RemoveMarker(this);
        }
    }
}
