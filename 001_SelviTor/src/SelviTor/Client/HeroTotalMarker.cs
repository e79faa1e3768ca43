using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    /// <summary>
    /// Total number of collected heroes still flagged new. Returns zero while there is no
    /// metagame.
    /// </summary>
    public class HeroTotalMarker : CollectableMarker
    {
        public override int Count
        {
            get
            {
                int count = 0;
                if (metagame == null)
                    return count;
                foreach (HeroId hId in metagame.CollectedHeroes)
                {
                    if (metagame.HeroIsNew(hId))
                        count++;
                }

                return count;
            }
        }
    }
}
