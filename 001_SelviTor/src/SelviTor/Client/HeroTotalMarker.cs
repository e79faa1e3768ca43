using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    /// <summary>
    /// Total number of collected heroes still flagged new. This needs a metagame, because there is
    /// no null check.
    /// </summary>
    public class HeroTotalMarker : CollectableMarker
    {
        public override int Count
        {
            get
            {
                int count = 0;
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
