/*
 * Per-hero marker whose count is 1 when its HeroId is set and the metagame still flags that hero
 * as new, and 0 otherwise, including when there is no metagame.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class HeroMarker : CollectableMarker
    {
        public HeroId HeroId = HeroId.Empty;

        /// <summary>
        /// Only forwards to Marker.OnEnable, which refreshes this marker alone or its whole Id
        /// group, depending on RefreshAll.
        /// </summary>
        public override void OnEnable()
        {
 	        base.OnEnable();
        }

        public override int Count
        {
            get
            {
                if (metagame == null)
                    return 0;

                if (!HeroId.IsEmpty() 
                    && metagame.HeroIsNew(HeroId))
                    return 1;

                return 0;
            }
        }
    }
}
