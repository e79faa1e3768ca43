/*
 * Counts the player's runes that are still flagged new, giving a total badge for the rune
 * inventory. When there is no metagame the count is zero.
 */
using UnityEngine;
using SelviTor.Engine;

namespace SelviTor.Client
{
    public class RuneTotalMarker : CollectableMarker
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

                return count;
            }
        }
    }
}
