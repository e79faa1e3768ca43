/*
 * Base for markers that are keyed by a single Id. On Awake it registers with the MarkerManager
 * under that Id, and on destroy it unregisters. Refresh also redraws every other marker registered
 * under the same Id.
 */
using UnityEngine;

namespace SelviTor.Client
{
    public abstract class CollectableMarker : Marker
    {
        public string Id;

        public override void Awake()
        {
            // Registration comes before base.Awake, so the marker is already in the manager's list
            // when Marker.Awake runs its first RefreshSelf.
            if (ClientHandler.HasInstance && markerManager != null)
                markerManager.AddMarker(this);
 	        base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (ClientHandler.HasInstance)
                markerManager.RemoveMarker(this);
        }

        public override void Refresh()
        {
 	        base.Refresh();
            if (ClientHandler.HasInstance && markerManager != null)
                markerManager.RefreshAllMarkersOfSameType(this);
        }
    }
}
