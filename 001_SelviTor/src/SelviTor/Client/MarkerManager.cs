/*
 * Registry that maps marker ids to the markers showing them. A collectable marker is stored under
 * its one Id and a combined marker under each of its Ids, so one marker can sit in several lists.
 * Refreshing an Id redraws every marker in that list except the caller, while RefreshAllMarkers
 * redraws every list.
 */
using UnityEngine;
using System.Collections.Generic;
using SelviTor.Engine;
using SelviTor.Utility;

namespace SelviTor.Client
{
    public class MarkerManager
    {
        /// <summary>
        /// Keyed by marker id. Each list holds every marker registered under that id.
        /// </summary>
        private Dictionary<string, List<Marker>> Markers = new Dictionary<string, List<Marker>>();

        public void AddMarker(CollectableMarker marker)
        {
            AddMarker(marker.Id, marker);
        }

        public void AddMarker(CombinedMarker marker)
        {
            foreach (string id in marker.Ids)
                AddMarker(id, marker);
        }

        /// <summary>
        /// A list is created the first time an id is used. Lists are never removed from the
        /// dictionary, even after they become empty.
        /// </summary>
        public void AddMarker(string id, Marker marker)
        {
            List<Marker> list;
            if (!Markers.TryGetValue(id, out list))
            {
                list = new List<Marker>();
                Markers.Add(id, list);
            }

            // No duplicates
            if (!list.Contains(marker))
                list.Add(marker);
        }

        /// <summary>
        /// Removes the marker only from the list under marker.Id. A CollectableMarker argument
        /// selects this overload instead of RemoveMarker(Marker).
        /// </summary>
        public void RemoveMarker(CollectableMarker marker)
        {
            List<Marker> list;
            if (Markers.TryGetValue(marker.Id, out list))
            {
                list.Remove(marker);
            }
        }

        /// <summary>
        /// Scans every list, because a combined marker is registered under several ids.
        /// </summary>
        public void RemoveMarker(Marker marker)
        {
            foreach (List<Marker> list in Markers.Values)
            {
                list.Remove(marker);
            }
        }

        public void RefreshAllMarkers()
        {
            foreach (List<Marker> list in Markers.Values)
            {
                foreach (Marker marker in list)
                {
                    // A marker registered under several ids is refreshed once for each list it
                    // appears in.
                    marker.RefreshSelf();
                }
            }
        }

        public void RefreshAllMarkersOfSameType(CollectableMarker marker)
        {
            List<Marker> list;
            if (Markers.TryGetValue(marker.Id, out list))
            {
                foreach (Marker m in list)
                {
                    // The caller is skipped because CollectableMarker.Refresh has already
                    // refreshed it through base.Refresh.
                    if (m == marker)
                        continue;

                    m.RefreshSelf();
                }
            }
        }
    }
}
