/*
 * Lays out a row of marker prefabs under a parent with a HorizontalLayoutGroup and moves a single
 * indicator between adjacent markers. Initialize destroys any previous markers and creates
 * markerCounts[i] copies of MarkerPrefabs[i], in order. It then sets symmetric horizontal padding,
 * creates the indicator once, and places it on the first marker. SetIndicatorPosition interpolates
 * linearly between two neighbouring markers' indicator points.
 */
using SelviTor.Engine;
using SelviTor.UI;
using SelviTor.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace SelviTor.Client.UI
{
    public class ProgressionMarker : MonoBehaviour
    {
        /// <summary>
        /// Horizontal shift added to the marker's anchored x to get the point the indicator moves
        /// to.
        /// </summary>
        public float IndicatorOffset;

        private RectTransform rectTransform;

        public RectTransform RectTransform { get { if (rectTransform == null) { rectTransform = GetComponent<RectTransform>(); } return rectTransform; } }

        public float Width { get { return RectTransform.rect.width; } }

        public Vector2 Position { get { return RectTransform.anchoredPosition; } set { RectTransform.anchoredPosition = value; } }
        public Vector2 IndicatorPosition { get { return new Vector2(Position.x + IndicatorOffset, Position.y); } }
    }

    public class ProgressionMeter : MonoBehaviour
    {
        public RectTransform Parent;
        public ProgressionMarker[] MarkerPrefabs;
        public RectTransform IndicatorPrefab;

        private ProgressionMarker[] progressionMarkers;
        private RectTransform progresssionIndicator;

        /// <summary>
        /// markerCounts must be no longer than MarkerPrefabs, and the total must be at least 2,
        /// because the final SetIndicatorPosition(0, 0f) reads marker index 1.
        /// </summary>
        public void Initialize(int[] markerCounts)
        {
            int count = 0;
            foreach (int markerCount in markerCounts)
            {
                count += markerCount;
            }

            float width = 0;

            // Old markers are destroyed before they are replaced, so calling Initialize again does
            // not pile up markers.
            if (progressionMarkers != null)
            {
                for (int i = 0; i < progressionMarkers.Length; i++)
                {
                    ProgressionMarker t = progressionMarkers[i];
                    Destroy(t.gameObject);
                }
            }

            progressionMarkers = new ProgressionMarker[count];

            int markerIndex = 0;
            for (int i = 0; i < markerCounts.Length; i++)
            {
                int markerCount = markerCounts[i];
                for (int j = 0; j < markerCount; j++)
                {
                    ProgressionMarker marker = InstantiateProgressionMarker(i);

                    width += marker.Width;

                    progressionMarkers[markerIndex] = marker;
                    markerIndex++;
                }
            }

            HorizontalLayoutGroup hlg = Parent.GetComponent<HorizontalLayoutGroup>();

            // Integer division: 5 markers give 75 + 75/3 = 100, 4 markers give 75 + 37 = 112, and
            // 2 or fewer give 75 + 75/1 = 150.
            int padding = 75 + (75 / Mathf.Max((count - 2), 1));
            hlg.padding = new RectOffset(padding, padding, 0, 0);

            // The indicator survives re-initialisation and is only repositioned.
            if(progresssionIndicator == null)
            {
                progresssionIndicator = InstantiateProgressionIndicator();
            }


            SetIndicatorPosition(0, 0f);
        }

        private ProgressionMarker InstantiateProgressionMarker(int index)
        {
            ProgressionMarker prefab = MarkerPrefabs[index];

            // The generic Instantiate already returns the clone's ProgressionMarker, which
            // GetComponent looks up again.
            ProgressionMarker progressionMarker = Instantiate<ProgressionMarker>(prefab).GetComponent<ProgressionMarker>();

            progressionMarker.RectTransform.SetParent(Parent, false);
            progressionMarker.RectTransform.localScale = Vector3.one;

            return progressionMarker;
        }
        private RectTransform InstantiateProgressionIndicator()
        {
            RectTransform progressionIndicator = Instantiate<RectTransform>(IndicatorPrefab).GetComponent<RectTransform>();
            progressionIndicator.SetParent(Parent, false);
            progressionIndicator.localScale = Vector3.one;
            return progressionIndicator;
        }

        /// <summary>
        /// Progress 0 gives the start marker and 1 gives the end marker. For example, start x 100,
        /// end x 200 and progress 0.25 give a delta of -100 and x = 125. startMarkerIndex must be
        /// below the marker count minus one, and progress outside 0 to 1 extrapolates.
        /// </summary>
        public void SetIndicatorPosition(int startMarkerIndex, float progress)
        {
            ProgressionMarker start = progressionMarkers[startMarkerIndex];
            ProgressionMarker end = progressionMarkers[startMarkerIndex + 1];

            Vector2 delta = start.IndicatorPosition - end.IndicatorPosition;
            Vector2 position = start.IndicatorPosition - (delta * progress);

            progresssionIndicator.anchoredPosition = position;
        }
    }
}
