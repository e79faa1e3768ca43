/*
 * Counts runes in the player's inventory that are flagged new, plus collected heroes still flagged
 * new, under several marker ids. For example, two new runes and one new hero give 3. When there is
 * no metagame the count is zero.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class RuneHeroCombinedMarker : CombinedMarker
    {
        public override int Count
        {
            get
            {
                int count = 0;
                if (metagame == null)
                    return count;
                foreach (IRune r in metagame.Player.Runes)
                {
                    if (r.IsNew)
                        count++;
                }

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
